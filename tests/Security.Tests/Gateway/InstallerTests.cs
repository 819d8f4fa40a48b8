/*
 * Tests instance installation, removal and validation, plus a model-validation filter run in
 * isolation. The instance tests add IIS applications under "Default Web Site" and check them with
 * ServerManager and MdagRegistryManager. They work against the registry and IIS files that
 * GatewayFixture redirected to its temp folder. The validation tests call Validate directly with
 * values that pass under one flag and fail under the other. The filter test assembles a Web API
 * action context by hand, so no hosting is needed.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using Microsoft.Web.Administration;
using NortaVio.DSS.Common.Utils.Logging;
using NortaVio.DSS.Common.Utils.RegistryManagers.Exceptions;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Devices;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics;
using NortaVio.DSS.MyDss.ApiGateway.Diagnostics.EventSource;
using NortaVio.DSS.MyDss.ApiGateway.Infrastructure;
using NortaVio.DSS.MyDss.ApiGateway.Managers;
using Xunit;

namespace Security.Tests.Gateway
{
    /// <summary>
    /// Membership matters even where the fixture is unused: its static constructor points the
    /// registry and IIS configuration at the test folder.
    /// </summary>
    [Collection("gateway")]
    public class InstallerTests
    {
        private readonly GatewayFixture gateway;

        public InstallerTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void InstanceIsInstalledUpdatedAndRemoved()
        {
            // After AddInstance the "/second" IIS application must exist, the registry entry for
            // "Second" must report ApplicationName "second", and the configuration must load.
            var manager = new MdagInstanceManager("Default Web Site", "second", "Second");
            manager.AddInstance();

            using (var srvMgr = new ServerManager())
                Assert.NotNull(srvMgr.Sites["Default Web Site"].Applications["/second"]);
            var registry = new MdagRegistryManager();
            registry.Init("Second");
            Assert.Equal("second", registry.ApplicationName);
            var configuration = new MdagConfigurationManager("1", "second", true);
            Assert.True(configuration.LoadConfiguration());

            manager.UpdateInstance();
            // Update and removal report success as an empty ErrorMessage rather than by throwing,
            // so both check it explicitly.
            Assert.Equal(string.Empty, manager.ErrorMessage);

            var remover = new MdagInstanceManager(1, "second");
            remover.RemoveInstance();
            Assert.Equal(string.Empty, remover.ErrorMessage);
            using (var srvMgr = new ServerManager())
                Assert.Null(srvMgr.Sites["Default Web Site"].Applications["/second"]);
            // Once removed, reading the registry entry for the display name must throw
            // invalid-data.
            Assert.Throws<RegistryManagerInvalidDataException>(() => new MdagRegistryManager().Init("Second"));
        }

        [Fact]
        public void InstallIsRolledBackWhenTheRegistryStepFails()
        {
            // The name is taken by the fixture's instance, so the registry step fails after the
            // IIS application was made.
            var manager = new MdagInstanceManager("Default Web Site", "third", gateway.Settings["DisplayName"]);

            // The exception alone is not enough: "/third" must also be absent afterwards, showing
            // the IIS step was undone.
            Assert.Throws<NortaVio.DSS.Common.Utils.InstanceManagerException>(() => manager.AddInstance());
            using (var srvMgr = new ServerManager())
                Assert.Null(srvMgr.Sites["Default Web Site"].Applications["/third"]);
        }

        [Fact]
        public void RegistryAndConfigurationValuesAreValidated()
        {
            // Validate(false) accepts this value set. A Version of -1 is refused by
            // Validate(true). A null Configuration is accepted by Validate(true) but refused by
            // Validate(false).
            var registry = new MdagRegistryManager { Configuration = "<c/>", LastModifyDate = "now" };
            registry.Validate(false);
            registry.Version = -1;
            Assert.Throws<RegistryManagerInvalidDataException>(() => registry.Validate(true));
            registry.Version = 1;
            registry.Configuration = null;
            registry.Validate(true);
            Assert.Throws<RegistryManagerInvalidDataException>(() => registry.Validate(false));
            // Casting 5 to the enum yields a value the ApplicationType setter refuses.
            Assert.Throws<RegistryManagerInvalidDataException>(() => registry.ApplicationType = (NortaVio.DSS.Common.Utils.RegistryManagers.DssApplicationType)5);

            var configuration = new MdagConfiguration
            {
                IdpBaseAddress = "http://127.0.0.1/idp",
                SignServerBaseAddress = "not a uri",
                DocumentStoreBaseAddress = "http://127.0.0.1/documentstore",
                AnalyticsBaseAddress = "http://127.0.0.1/analytics"
            };
            // "not a uri" passes Validate(true) but Validate(false) throws, and its message must
            // name SignServerBaseAddress.
            configuration.Validate(true);
            Assert.Contains("SignServerBaseAddress", Assert.Throws<InvalidOperationException>(() => configuration.Validate(false)).Message);
        }

        [Fact]
        public void StartupRefusesAnInstanceWithoutServiceAddresses()
        {
            new MdagInstanceManager("Default Web Site", "bare", "Bare").AddInstance();
            // The fixture's settings are copied with App changed, so the shared Settings
            // dictionary stays untouched.
            var settings = new System.Collections.Generic.Dictionary<string, string>(gateway.Settings) { ["App"] = "bare" };

            Assert.Contains("IdpBaseAddress", Assert.Throws<InvalidOperationException>(() => MdagHost.Program.Build(settings)).Message);
            new MdagInstanceManager(1, "bare").RemoveInstance();
        }

        [Fact]
        public async Task InvalidModelIsAnswered400()
        {
            // Request, configuration, request context, controller and action descriptor for
            // Register are wired by hand. This makes the context complete enough for the filter to
            // build a response without a running host.
            var config = new HttpConfiguration();
            var controller = new HttpControllerDescriptor(config, "Device", typeof(DeviceController));
            var request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1/v1.0/devices");
            request.SetConfiguration(config);
            request.SetRequestContext(new HttpRequestContext());
            var context = new HttpActionContext(
                new HttpControllerContext { Request = request, Configuration = config, ControllerDescriptor = controller, Controller = new DeviceController(null) },
                new ReflectedHttpActionDescriptor(controller, typeof(DeviceController).GetMethod(nameof(DeviceController.Register))));
            // One model error is enough for the filter to answer with 400 and put the error text
            // in the response body.
            context.ModelState.AddModelError("input.OsType", "not a number");
            var filter = new ValidateModelAttribute
            {
                Logger = new Logger<ValidateModelAttribute>(new MdagEventSourceLoggerFactory(MdagEventSource.Log, "test"))
            };

            await filter.OnActionExecutingAsync(context, CancellationToken.None);

            Assert.Equal(System.Net.HttpStatusCode.BadRequest, context.Response.StatusCode);
            Assert.Contains("not a number", await context.Response.Content.ReadAsStringAsync());
        }
    }
}
