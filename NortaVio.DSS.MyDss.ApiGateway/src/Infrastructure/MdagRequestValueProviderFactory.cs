using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.ValueProviders;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    /// <summary>
    /// Фабрика провайдера значений для MDAG запроса
    /// </summary>
    public class MdagRequestValueProviderFactory : ValueProviderFactory
    {
        /// <summary>
        /// Returns a value provider for the specified context.
        /// </summary>
        /// <param name="actionContext">The action context.</param>
        /// <returns>A value provider for the specified context.</returns>
        public override IValueProvider GetValueProvider(HttpActionContext actionContext)
        {
            // The provider holds no state, so each action can get its own instance.
            return new MdagRequestValueProvider();
        }
    }
}
