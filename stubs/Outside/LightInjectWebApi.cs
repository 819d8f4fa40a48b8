// Stand-in for LightInject.WebApi (not served here): controllers resolved from the container, one
// scope a request, and the properties of filter attributes injected from the container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dependencies;
using System.Web.Http.Filters;

namespace LightInject
{
    public static class WebApiContainerExtensions
    {
        /// <summary>
        /// Makes the container Web API's dependency resolver and filter provider.
        /// </summary>
        public static void EnableWebApi(this IServiceContainer container, HttpConfiguration configuration)
        {
            configuration.DependencyResolver = new LightInjectWebApiDependencyResolver(container);
            var providers = configuration.Services.GetFilterProviders().ToList();
            foreach (var provider in providers)
                configuration.Services.Remove(typeof(IFilterProvider), provider);
            configuration.Services.Add(typeof(IFilterProvider), new LightInjectWebApiFilterProvider(container, providers));
        }
    }

    public class LightInjectWebApiDependencyResolver : IDependencyResolver
    {
        private readonly IServiceContainer container;
        private readonly Scope scope;

        public LightInjectWebApiDependencyResolver(IServiceContainer container, Scope scope = null)
        {
            this.container = container;
            this.scope = scope;
        }

        public IDependencyScope BeginScope() => new LightInjectWebApiDependencyResolver(container, container.BeginScope());

        public object GetService(Type serviceType) => container.TryGetInstance(serviceType);

        public IEnumerable<object> GetServices(Type serviceType) => container.GetAllInstances(serviceType);

        public void Dispose() => scope?.Dispose();
    }

    /// <summary>
    /// Hands on the filters of the wrapped providers with their properties injected.
    /// </summary>
    public class LightInjectWebApiFilterProvider : IFilterProvider
    {
        private readonly IServiceContainer container;
        private readonly IList<IFilterProvider> providers;

        public LightInjectWebApiFilterProvider(IServiceContainer container, IList<IFilterProvider> providers)
        {
            this.container = container;
            this.providers = providers;
        }

        public IEnumerable<FilterInfo> GetFilters(HttpConfiguration configuration, HttpActionDescriptor actionDescriptor)
        {
            var filters = providers.SelectMany(p => p.GetFilters(configuration, actionDescriptor)).ToList();
            foreach (var filter in filters)
                container.InjectProperties(filter.Instance);
            return filters;
        }
    }
}
