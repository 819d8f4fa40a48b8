using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;
using System.Web.Http.ValueProviders;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    /// <summary>
    /// MDAG request init attribute.
    /// </summary>
    /// <seealso cref="System.Web.Http.ModelBinding.ModelBinderAttribute" />
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Parameter)]
    public sealed class MdagRequestInitAttribute : ModelBinderAttribute
    {
        /// <summary>
        /// Returns a list of value providers to use with the associated model binder.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns>An enumeration of value provider factories.</returns>
        public override IEnumerable<ValueProviderFactory> GetValueProviderFactories(HttpConfiguration configuration)
        {
            // Because this method is an iterator, this check runs on first enumeration rather than
            // at the call.
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // Materialised so the check and the loop below enumerate the base factories once.
            var baseFactories = base.GetValueProviderFactories(configuration).ToList();
            if (!baseFactories.Any(f=>f is MdagRequestValueProviderFactory)) {
                // The custom factory is yielded ahead of the default ones so the binder consults
                // it first.
                yield return new MdagRequestValueProviderFactory();
            }
            foreach (var factory in baseFactories)
            {
                yield return factory;
            }
        }
    }
}
