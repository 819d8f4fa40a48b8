/*
 * Boots the gateway under OWIN: Configuration fills a LightInject container, sets up Web API
 * attribute routing with the apiVersion constraint, and installs the middleware pipeline.
 * ConfigureServices registers each feature's manager and controller, the request context accessor,
 * the configuration and the loggers. The application name must split on '/' into at least two
 * parts, and the first two are passed to both the configuration manager and the registry manager;
 * a bad name or a failed configuration load stops startup with an exception. Constants groups
 * error code strings.
 */
using NortaVio.DSS.MyDss.ApiGateway.Authentication;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.EventSource;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Interfaces;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Loggers;
using NortaVio.DSS.MyDss.ApiGateway.Extensions;
using NortaVio.DSS.MyDss.ApiGateway.Infrastructure;
using NortaVio.DSS.MyDss.ApiGateway.Managers;
using NortaVio.DSS.MyDss.ApiGateway.Properties;
using System;
using System.Web.Http;
using System.Web.Http.Routing;
using LightInject;
using Microsoft.Web.Http.Versioning;
using Owin;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.Common.Utils;
using NortaVio.DSS.Common.Utils.Logging;
using NortaVio.DSS.Common.Utils.Middleware;
using ILogger = NortaVio.DSS.Common.Utils.Logging.ILogger;

namespace NortaVio.DSS.MyDss.ApiGateway
{
  /// <summary>
  /// Error code strings grouped into infrastructure and authentication failures.
  /// </summary>
  public class Constants
  {
    public static class Errors
    {
      public static class InfrastructureErrors
      {
        public const string MaxRequestSizeExceeded = "max_request_length_exceeded";
      }

      public static class AuthenticationErrors
      {
        public const string CredentialsMissing = "credentials_missing";

        public const string InvalidAuthenticationScheme = "invalid_authentication_scheme";

        public const string InvalidCredentials = "invalid_credentials";

      }

    }
  }
  public class Startup
  {
    /// <summary>
    /// Called by the OWIN host: the container with the gateway's services, Web API with attribute
    /// routes (the `apiVersion` constraint) resolved through the container, and the pipeline:
    /// the request context first, then Web API.
    /// </summary>
    public void Configuration(IAppBuilder app)
    {
      var container = new ServiceContainer();
      // Runs first, so an invalid application name or configuration throws here before any Web API
      // setup.
      ConfigureServices(app, container);

      var config = new HttpConfiguration();
      var constraintResolver = new DefaultInlineConstraintResolver();
      // Without this mapping the {version:apiVersion} segment in the controllers' Route attributes
      // could not be resolved.
      constraintResolver.ConstraintMap.Add("apiVersion", typeof(ApiVersionRouteConstraint));
      config.MapHttpAttributeRoutes(constraintResolver);
      // Makes Web API create controllers through the container, so their constructor dependencies
      // come from the registrations.
      container.EnableWebApi(config);
      // Finishes the configuration, including building the attribute routes, before the pipeline
      // starts using it.
      config.EnsureInitialized();

      // Added ahead of UseWebApi so it runs first for each request, before anything reads
      // RequestContextMiddleware.CurrentRequest through the accessor.
      app.Use(typeof(RequestContextMiddleware));
      app.UseWebApi(config);
    }

    private void ConfigureServices(IAppBuilder app, IServiceContainer container)
    {
      // Scopes follow the logical call context, so a scope survives across await continuations.
      container.ScopeManagerProvider = new PerLogicalCallContextScopeManagerProvider();

      // One default InMemoryPolicyStore, with only self-registration on, is shared by all requests
      // for the app's lifetime.
      container.RegisterInstance(typeof(Policy.IPolicyStore), new Policy.InMemory.InMemoryPolicyStore());
      container.Register<Policy.PolicyManager>();
      container.Register<Policy.PolicyController>();

      // Likewise a single in-memory user store instance is shared by all requests.
      container.RegisterInstance(typeof(Devices.IUserStore), new Devices.InMemory.InMemoryUserStore());
      container.Register<Devices.DeviceManager>();
      container.Register<Devices.DeviceController>();

      container.Register<Certificates.CertificateManager>();
      container.Register<Certificates.CertificatesController>();

      container.Register<Operations.OperationsManager>();
      container.Register<Operations.OperationsController>();

      container.Register<Data.DataController>();
      container.Register<Data.DataManager>();

      container.Register<History.HistoryController>();
      container.Register<History.HistoryManager>();

      // One accessor per container; it stays usable across requests because the delegate reads
      // CurrentRequest at each call instead of capturing a request.
      container.Register<RequestContextAccessor>((factory) =>
          new RequestContextAccessor(() => RequestContextMiddleware.CurrentRequest), new PerContainerLifetime());

      var appName = app.GetApplicationName();

      // For example "a/b" gives names[0] "a" and names[1] "b"; extra parts as in "a/b/c" are
      // ignored, and a null name or one without '/' throws.
      var names = appName?.Split('/');
      if (names == null || names.Length < 2)
        throw new ArgumentException("Неверное имя приложения.");

      var configMgr = new MdagConfigurationManager(names[0], names[1], false);

      // A failed load throws with the collected error messages and stops startup.
      if (!configMgr.LoadConfiguration())
        throw new InvalidOperationException(configMgr.AggregatedErrorMessage);

      container.RegisterInstance(configMgr);

      var mgr = new MdagRegistryManager();

      // Uses the same two name parts; its InstanceUniqueId is passed to the logger factory below.
      mgr.Init(names[0], names[1], false);

      var loggerFactory = new MdagEventSourceLoggerFactory(MdagEventSource.Log, mgr.InstanceUniqueId);

      // The single factory built above is returned for every resolution.
      container.Register<ILoggerFactory>((factory) => loggerFactory, new PerContainerLifetime());

      // Open generic registration: ILogger<T> resolves to Logger<T> for any T, and the
      // authentication logger below follows the same pattern.
      container.Register(typeof(ILogger<>), typeof(Logger<>));

      container.Register(typeof(IMdagAuthenticationLogger<>), typeof(MdagAuthenticationLogger<>));
    }
  }
}
