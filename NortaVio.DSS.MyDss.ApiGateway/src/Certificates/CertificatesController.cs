/*
 * Exposes certificate operations as versioned HTTP POST endpoints, and each one passes its work
 * straight to the injected CertificateManager. Every action hands its bound input to one manager
 * method. It then turns the result into either a fault response, built by the base class, or an
 * HTTP 200. Authentication is declared per action through attributes that name the backend
 * resources involved, the key type and, on some actions, the key states accepted. With ApiVersion
 * 1.0, the template v{version:apiVersion}/certificates/get resolves to v1/certificates/get.
 */
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.MyDss.ApiGateway.Authentication;
using NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Infrastructure;
using Microsoft.Web.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates
{
    /// <summary>
    /// Placed on the class, so it applies to every action below.
    /// </summary>
    [ValidateModel]
    [ApiVersion("1.0")]
    public class CertificatesController : MdagApiController
    {
        /// <summary>
        /// The controller's only dependency; every action delegates to exactly one of its methods.
        /// </summary>
        private readonly CertificateManager certificateManager;

        public CertificatesController(CertificateManager certificateManager)
        {
            this.certificateManager = certificateManager;
        }

        /// <summary>
        /// Only this action sets NoBody = true, and only its parameter carries MdagRequestInit;
        /// GetCertificatesInput declares no fields beyond MdagRequest. Keys in the Created,
        /// Confirmed or OtpSyncRequired states are accepted, combined as flags, with the Kauth key
        /// type.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/certificates/get", Name = "v1-certificates-get")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer },
            KeyType = MyDssKeyTypes.Kauth,
            NoBody = true,
            AllowedKeyStates = MyDssKeyState.Created | MyDssKeyState.Confirmed | MyDssKeyState.OtpSyncRequired)]
        [MdagRequest]
        public async Task<IHttpActionResult> GetCertificates([MdagRequestInit] GetCertificatesInput input)
        {
            var result = await certificateManager.GetCertificatesAsync(input);
            if (!result.Succeeded)
            {
                // On failure the whole result goes to the base-class helper and its Value is not
                // read.
                return CreateFaultResponse(result);
            }

            // Only get and create return the manager's value as the body; every other action
            // returns an empty 200.
            return Ok(result.Value);
        }

        /// <summary>
        /// Lists both SignServer and Usms and uses Kconf; the accepted key states are the same as
        /// for GetCertificates.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/certificates/create", Name = "v1-certificates-create")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer, MyDssResources.Usms },
            KeyType = MyDssKeyTypes.Kconf,
            AllowedKeyStates = MyDssKeyState.Created | MyDssKeyState.Confirmed | MyDssKeyState.OtpSyncRequired)]
        [MdagRequest]
        public async Task<IHttpActionResult> CreateCertificateRequest(CertificateRequestInput input)
        {
            var result = await certificateManager.CreateAsync(input);
            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok(result.Value);
        }

        /// <summary>
        /// Sets no AllowedKeyStates, so the attribute's default applies; revoke, hold and unhold
        /// declare the same authentication.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/certificates/delete", Name = "v1-certificates-delete")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer }, KeyType = MyDssKeyTypes.Kconf)]
        [MdagRequest]
        public async Task<IHttpActionResult> DeleteCertificate(DeleteCertificateInput input)
        {
            var result = await certificateManager.DeleteAsync(input);
            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok();
        }

        /// <summary>
        /// The controller does not inspect Reason or Date; the bound input goes to RevokeAsync as
        /// received.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/certificates/revoke", Name = "v1-certificates-revoke")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer }, KeyType = MyDssKeyTypes.Kconf)]
        [MdagRequest]
        public async Task<IHttpActionResult> RevokeCertificate(RevokeRequestInput input)
        {
            var result = await certificateManager.RevokeAsync(input);
            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok();
        }

        /// <summary>
        /// HoldDate and UnholdDate are not checked here; any ordering rule between them is left to
        /// HoldAsync.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/certificates/hold", Name = "v1-certificates-hold")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer }, KeyType = MyDssKeyTypes.Kconf)]
        [MdagRequest]
        public async Task<IHttpActionResult> HoldCertificate(HoldRequestInput input)
        {
            var result = await certificateManager.HoldAsync(input);
            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok();
        }

        [HttpPost]
        [Route("v{version:apiVersion}/certificates/unhold", Name = "v1-certificates-unhold")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer }, KeyType = MyDssKeyTypes.Kconf)]
        [MdagRequest]
        public async Task<IHttpActionResult> UnholdCertificate(UnholdRequestInput input)
        {
            var result = await certificateManager.UnholdAsync(input);
            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok();
        }

        /// <summary>
        /// Shares InstallCertificateInput with installex, but it authenticates a Kconf user key and
        /// accepts the same key states as create.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/certificates/install", Name = "v1-certificates-install")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer, MyDssResources.Usms },
            KeyType = MyDssKeyTypes.Kconf,
            AllowedKeyStates = MyDssKeyState.Created | MyDssKeyState.Confirmed | MyDssKeyState.OtpSyncRequired)]
        [MdagRequest]
        public async Task<IHttpActionResult> InstallCertificate(InstallCertificateInput input)
        {
            var result = await certificateManager.InstallAsync(input);
            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok();
        }

        /// <summary>
        /// Uses MdagServiceAuthenticate instead of MdagAuthenticate, with no key type or key
        /// states, and calls InstallExAsync rather than InstallAsync.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/certificates/installex", Name = "v1-certificates-install-external")]
        [MdagServiceAuthenticate(new MyDssResources[] { MyDssResources.Usms, MyDssResources.SignServer })]
        [MdagRequest]
        public async Task<IHttpActionResult> InstallCertificateExternal(InstallCertificateInput input)
        {
            var result = await certificateManager.InstallExAsync(input);
            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok();
        }

        /// <summary>
        /// Like the default action, this uses Kauth rather than Kconf and sets no accepted key
        /// states.
        /// </summary>
        [HttpPost]
        [Route("v{version:apiVersion}/certificates/friendlyname", Name = "v1-certificates-friendlyname")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer }, KeyType = MyDssKeyTypes.Kauth)]
        [MdagRequest]
        public async Task<IHttpActionResult> SetCertificateFriendlyName(SetFriendlyNameInput input)
        {
            var result = await certificateManager.SetFriendlyNameAsync(input);
            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok();
        }

        [HttpPost]
        [Route("v{version:apiVersion}/certificates/default", Name = "v1-certificates-default")]
        [MdagAuthenticate(new MyDssResources[] { MyDssResources.SignServer }, KeyType = MyDssKeyTypes.Kauth)]
        [MdagRequest]
        public async Task<IHttpActionResult> SetCertificateDefault(SetDefaultInput input)
        {
            var result = await certificateManager.SetDefaultAsync(input);
            if (!result.Succeeded)
            {
                return CreateFaultResponse(result);
            }

            return Ok();
        }
    }
}
