/*
 * Checks error mapping without the gateway fixture. FaultController exposes the protected
 * CreateFaultResponse, so results can become Web API action results. Error codes are converted
 * between enum values and snake_case strings, and MdagRequestInitAttribute's provider list is
 * inspected. MdagClientUtils.ThrowIfError is fed canned responses. A local HttpListener on port
 * 8093 answers 503 to show MdagClient throws on status alone.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Results;
using System.Web.Http.ValueProviders;
using System.Web.Http.ValueProviders.Providers;
using NortaVio.DSS.Common.Clients.Rest;
using NortaVio.DSS.Identity.Services.UserManagement;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Common.Clients;
using NortaVio.DSS.MyDss.ApiGateway.Infrastructure;
using NortaVio.DSS.Tests.Rest.MDAG;
using Xunit;

namespace Security.Tests.Gateway
{
    public class ResultMappingTests
    {
        private class FaultController : MdagApiController
        {
            /// <summary>
            /// Request and Configuration are set so the results this controller creates can be
            /// executed.
            /// </summary>
            public FaultController()
            {
                Request = new HttpRequestMessage();
                Configuration = new HttpConfiguration();
            }

            public IHttpActionResult Fault(MdagResult result) => CreateFaultResponse(result);
        }

        [Fact]
        public async Task FaultResponsesFollowTheErrorCode()
        {
            var controller = new FaultController();

            // UserNotFound becomes NotFoundResult and AccessDenied a 403 StatusCodeResult.
            // InternalError throws InvalidOperationException instead of returning a result.
            // IvalidInput becomes a 400 whose body carries the code string.
            Assert.IsType<NotFoundResult>(controller.Fault(new MdagResult(MdagErrorCodes.UserNotFound, null)));
            Assert.Equal(HttpStatusCode.Forbidden, ((StatusCodeResult)controller.Fault(new MdagResult(MdagErrorCodes.AccessDenied, null))).StatusCode);
            Assert.Throws<InvalidOperationException>(() => controller.Fault(new MdagResult(MdagErrorCodes.InternalError, "boom")));

            var response = await controller.Fault(new MdagResult(MdagErrorCodes.IvalidInput, "details")).ExecuteAsync(CancellationToken.None);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("ivalid_input", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public void ErrorCodesConvertBothWays()
        {
            // Conversion goes to snake_case, and parsing accepts only that form: the enum name
            // "UserNotFound" and unknown strings both fail.
            Assert.Equal("user_not_found", MdagErrorCodes.UserNotFound.ToErrorCode());
            Assert.True(DssErrorCodes.TryParseErrorCode("user_not_found", out MdagErrorCodes parsed));
            Assert.Equal(MdagErrorCodes.UserNotFound, parsed);
            Assert.False(DssErrorCodes.TryParseErrorCode("UserNotFound", out parsed));
            Assert.False(DssErrorCodes.TryParseErrorCode("no_such_code", out parsed));

            // Of the two results built, only the InternalError code sets InternalError.
            var invalidCert = new MdagResult(MdagErrorCodes.InvalidCertId, null);
            Assert.Equal("invalid_cert_id", invalidCert.ErrorCode);
            Assert.False(invalidCert.InternalError);
            Assert.True(new MdagResult(MdagErrorCodes.InternalError, null).InternalError);
        }

        [Fact]
        public void RequestInitKeepsTheDefaultValueProvidersWhenTheMdagOneIsConfigured()
        {
            var configuration = new HttpConfiguration();
            configuration.Services.Add(typeof(ValueProviderFactory), new MdagRequestValueProviderFactory());

            // With the MDAG factory configured, the list must hold it exactly once and still
            // include the query string factory.
            var factories = new MdagRequestInitAttribute().GetValueProviderFactories(configuration).ToList();

            Assert.Single(factories.OfType<MdagRequestValueProviderFactory>());
            Assert.Contains(factories, f => f is QueryStringValueProviderFactory);
        }

        [Fact]
        public async Task EmulatorClientThrowsOnAFailedStatusWhateverTheBody()
        {
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:8093/");
                listener.Start();
                // The listener answers the first request it gets with 503 and a JSON body, then
                // closes the response.
                var answer = listener.GetContextAsync().ContinueWith(t =>
                {
                    var body = Encoding.UTF8.GetBytes("{\"code\":\"busy\"}");
                    t.Result.Response.StatusCode = 503;
                    t.Result.Response.OutputStream.Write(body, 0, body.Length);
                    t.Result.Response.Close();
                });

                await Assert.ThrowsAsync<HttpRequestException>(() => new MdagClient("http://127.0.0.1:8093/", 180).GetPolicyAsync());
                // Awaiting the responder ensures it has finished before the listener is disposed.
                await answer;
            }
        }

        private static HttpResponseMessage Response(HttpStatusCode status, string body)
            => new HttpResponseMessage(status) { Content = new StringContent(body ?? string.Empty, Encoding.UTF8, "application/json") };

        [Fact]
        public void ServiceErrorsBecomeResultsOrClientExceptions()
        {
            // A 200 passes silently. A 400 with Error and ErrorDescription becomes
            // MdagResultException carrying the code and the given source. A 404 and a bodiless 400
            // become typed client exceptions, and a 409 becomes a general DssClientException whose
            // message includes "error: e".
            MdagClientUtils.ThrowIfError(Response(HttpStatusCode.OK, "{}"), MdagErrorSources.SelfUms);

            var result = Assert.Throws<MdagResultException>(() => MdagClientUtils.ThrowIfError(
                Response(HttpStatusCode.BadRequest, "{\"Error\":\"key_already_active\",\"ErrorDescription\":\"d\"}"), MdagErrorSources.SelfUms)).MdagResult;
            Assert.Equal("key_already_active", result.ErrorCode);
            Assert.Equal(MdagErrorSources.SelfUms, result.ErrorCodeSource);

            Assert.Throws<DssClientNotFoundException>(() => MdagClientUtils.ThrowIfError(Response(HttpStatusCode.NotFound, "{\"Message\":\"no\"}"), MdagErrorSources.SignServer));
            Assert.Throws<DssClientBadRequestException>(() => MdagClientUtils.ThrowIfError(Response(HttpStatusCode.BadRequest, ""), MdagErrorSources.SignServer));
            var other = Assert.Throws<DssClientException>(() => MdagClientUtils.ThrowIfError(Response(HttpStatusCode.Conflict, "{\"error\":\"e\"}"), MdagErrorSources.SignServer));
            Assert.Contains("error: e", other.Message);
        }
    }
}
