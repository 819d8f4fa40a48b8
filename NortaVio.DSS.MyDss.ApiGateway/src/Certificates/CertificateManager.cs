/*
 * Exposes a signing server's certificate and certificate-request operations as calls that return
 * an MdagResult, covering the lifecycle from request through issue, install, hold and revocation.
 * Each public method obtains a sign server client from its input and parses the string ids into
 * ints. It then makes one or more client calls and maps the outcome to a success or an error code.
 * None of them lets an exception escape: an MdagResultException becomes the result it carries, a
 * DssClientNotFoundException becomes a not-found code where it is caught, and anything else
 * becomes InternalError with the exception message. Requests and certificates are both returned as
 * CertificateOutput, built by the two private converters at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using NortaVio.DSS.Common.Clients.Rest;
using NortaVio.DSS.Common.Service;
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.Common.Utils;
using NortaVio.DSS.Common.Utils.Extensions;
using NortaVio.DSS.MyDss.ApiGateway.Certificates.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Common.Clients;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;

namespace NortaVio.DSS.MyDss.ApiGateway.Certificates
{
    /// <summary>
    /// Every operation passes its input DTO to the base class's GetSignServerClient, and the
    /// install operations also pass it to GetUmsClient, to get the clients they use.
    /// </summary>
    public class CertificateManager : MdagManager
    {
        public CertificateManager(MdagConfigurationManager configurationManager)
            : base(configurationManager)
        {
        }

        /// <summary>
        /// Creates a request from the input's name attributes and CA, then reads it back. If the CA
        /// has already issued the certificate, the caller gets the certificate with its validity
        /// dates; otherwise the caller gets the pending request. The input's Tid is sent as
        /// CustomParam3 along with a fixed provider type, and the second argument is an empty
        /// string.
        /// </summary>
        public async Task<MdagResult<CertificateOutput>> CreateAsync(CertificateRequestInput input)
        {
            try
            {
                var client = GetSignServerClient(input);

                // Each Dn entry becomes one name component, with its key used as the OID, in the
                // input's enumeration order.
                var rdns =
                    new List<SubjectNameComponent>(
                        input.Dn.Select(rdn => new SubjectNameComponent { OID = rdn.Key, Value = rdn.Value }));

                var reqId = await client.CreateRequestExAsync(
                    new DistinguishName(rdns).Value,
                    string.Empty,
                    input.CaId,
                    new Dictionary<RequestParams, string> {
                        { RequestParams.ProviderType, "First" },
                        { RequestParams.CustomParam3, input.Tid }
                    });

                var req = await client.GetRequestAsync(reqId);
                // A request that has not been issued yet is returned as a Req item. Once it is
                // issued, the certificate is fetched by the request's CertificateID and returned
                // as a Crt item instead.
                return req.Status != DSSRequestStatusEnum.CERTIFICATE_ISSUED
                    ? Succeeded(CertificateDtoFromRequest(req))
                    : Succeeded(CertificateDtoFromCertificate(await client.GetCertificateAsync(req.CertificateID)));
            }
            catch (MdagResultException e)
            {
                return e.MdagResult.OfType<CertificateOutput>();
            }
            catch (Exception e)
            {
                return new MdagResult<CertificateOutput>(MdagErrorCodes.InternalError, e.Message);
            }
        }

        public async Task<MdagResult<GetCertificatesOutput>> GetCertificatesAsync(GetCertificatesInput input)
        {
            try
            {
                var client = GetSignServerClient(input);

                // The two listings are awaited one after the other, and the output holds every
                // request first, followed by every certificate.
                var requests = await client.GetRequestsAsync();
                var certificates = await client.GetCertificatesAsync();

                var output = new List<CertificateOutput>();
                output.AddRange(requests.Select(CertificateDtoFromRequest));
                output.AddRange(certificates.Select(CertificateDtoFromCertificate));

                return Succeeded(new GetCertificatesOutput { Certificates = output.ToArray() });
            }
            catch (MdagResultException e)
            {
                return e.MdagResult.OfType<GetCertificatesOutput>();
            }
            catch (Exception e)
            {
                return new MdagResult<GetCertificatesOutput>(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// Cid takes priority over Rid. When both are set, only the certificate is deleted. For
        /// example, Cid "12" with Rid "5" deletes certificate 12, an empty Cid with Rid "5" deletes
        /// request 5, and both empty returns IvalidInput with a message naming both parameters.
        /// </summary>
        public async Task<MdagResult> DeleteAsync(DeleteCertificateInput input)
        {
            try
            {
                if (!string.IsNullOrEmpty(input.Cid))
                {
                    if (!int.TryParse(input.Cid, out int certId))
                    {
                        // A non-numeric Cid reports InternalError here, while a non-numeric Rid
                        // reports InvalidRequestId below.
                        return NotValid(MdagErrorCodes.InternalError);
                    }

                    await GetSignServerClient(input).DeleteCertificateAsync(certId);
                    return Succeeded();
                }

                if (!string.IsNullOrEmpty(input.Rid))
                {
                    if (!int.TryParse(input.Rid, out int reqId))
                    {
                        return NotValid(MdagErrorCodes.InvalidRequestId);
                    }

                    await GetSignServerClient(input).DeleteRequestAsync(reqId);
                    return Succeeded();
                }

                return NotValid(MdagErrorCodes.IvalidInput, "Необходимо задать один из параметров: Cid, Rid.");
            }
            catch (MdagResultException e)
            {
                return e.MdagResult;
            }
            catch (DssClientNotFoundException)
            {
                // The not-found code is picked by which id was supplied, following the same branch
                // order as above, not by which call threw.
                return !string.IsNullOrEmpty(input.Cid)
                    ? NotValid(MdagErrorCodes.CertificateNotFound)
                    : NotValid(MdagErrorCodes.RequestNotFound);
            }
            catch (Exception e)
            {
                return new MdagResult(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// Builds a revoked status with the given reason and optional date, then writes it to the
        /// certificate as a property.
        /// </summary>
        public async Task<MdagResult> RevokeAsync(RevokeRequestInput input)
        {
            try
            {
                if (!int.TryParse(input.Cid, out int certId))
                {
                    return NotValid(MdagErrorCodes.InternalError);
                }

                // The reason must equal the integer value of some CertRevokeReasonEnum member. Any
                // other number is rejected with InvalidRevocationReason before a client is
                // requested.
                var values = Enum.GetValues(typeof(CertRevokeReasonEnum)).Cast<int>();
                if (!values.Contains(input.Reason))
                {
                    return NotValid(MdagErrorCodes.InvalidRevocationReason);
                }

                var status = CertificateStatus.GetRevokeStatus(input.Reason, null);

                // The revocation date stays default(DateTime) unless Date is a positive Unix time
                // that lies after now in local time. A zero, negative or past Date leaves it at
                // the default.
                var revocationDate = default(DateTime);
                if (input.Date > 0)
                {
                    var requestedRevocationDate = input.Date.FromUnixTime().ToLocalTime();
                    if (requestedRevocationDate > DateTime.Now)
                    {
                        revocationDate = requestedRevocationDate;
                    }
                }
                status.RevocationInfo.RevocationDate = revocationDate;

                await GetSignServerClient(input).SetCertificatePropertyAsync(
                    certId, new CertificateProperty(status));

                return Succeeded();
            }
            catch (MdagResultException e)
            {
                return e.MdagResult;
            }
            catch (DssClientNotFoundException)
            {
                return NotValid(MdagErrorCodes.CertificateNotFound);
            }
            catch (Exception e)
            {
                return new MdagResult(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// Builds a hold status that carries an unhold date and a hold date, then writes it to the
        /// certificate like RevokeAsync does.
        /// </summary>
        public async Task<MdagResult> HoldAsync(HoldRequestInput input)
        {
            try
            {
                if (!int.TryParse(input.Cid, out int certId))
                {
                    return NotValid(MdagErrorCodes.InternalError);
                }

                // Unlike HoldDate, UnholdDate is converted with no positivity or future check.
                var status = CertificateStatus.GetHoldStatus(input.UnholdDate.FromUnixTime().ToLocalTime(), null);
                // The "D" format writes the enum member's integer value, so the unhold action is
                // stored as the numeric text of Undefined, not its name.
                status.RevocationInfo.UnholdAction = CertRevokeReasonEnum.Undefined.ToString("D");

                // Same rule as the revocation date in RevokeAsync: only a positive Unix time later
                // than now is kept, and anything else becomes default(DateTime).
                var revocationDate = default(DateTime);
                if (input.HoldDate > 0)
                {
                    var requestedRevocationDate = input.HoldDate.FromUnixTime().ToLocalTime();
                    if (requestedRevocationDate > DateTime.Now)
                    {
                        revocationDate = requestedRevocationDate;
                    }
                }
                status.RevocationInfo.RevocationDate = revocationDate;

                await GetSignServerClient(input).SetCertificatePropertyAsync(
                    certId, new CertificateProperty(status));

                return Succeeded();
            }
            catch (MdagResultException e)
            {
                return e.MdagResult;
            }
            catch (DssClientNotFoundException)
            {
                return NotValid(MdagErrorCodes.CertificateNotFound);
            }
            catch (Exception e)
            {
                return new MdagResult(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// Removes a hold by writing an unhold status. Only the certificate id is needed from the
        /// input.
        /// </summary>
        public async Task<MdagResult> UnholdAsync(UnholdRequestInput input)
        {
            try
            {
                if (!int.TryParse(input.Cid, out int certId))
                {
                    return NotValid(MdagErrorCodes.InternalError);
                }

                var status = CertificateStatus.GetUnHoldStatus(null);
                await GetSignServerClient(input).SetCertificatePropertyAsync(
                    certId, new CertificateProperty(status));

                return Succeeded();
            }
            catch (MdagResultException e)
            {
                return e.MdagResult;
            }
            catch (DssClientNotFoundException)
            {
                return NotValid(MdagErrorCodes.CertificateNotFound);
            }
            catch (Exception e)
            {
                return new MdagResult(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// Uses the first key from the caller's token info and installs the certificate bound to
        /// that key's Uid. If the key list is empty, First throws, and the result is InternalError.
        /// This method has no not-found mapping, so a DssClientNotFoundException also ends as
        /// InternalError.
        /// </summary>
        public async Task<MdagResult> InstallAsync(InstallCertificateInput input)
        {
            try
            {
                var signServerClient = GetSignServerClient(input);
                var umsClient = GetUmsClient(input);
                var info = await umsClient.GetUserMyDssAuthTokenInfo();
                var devices = info.Keys;
                var currentDevice = devices.First();
                await signServerClient.InstallCertificateBase64Async(input.Crt, true, null, currentDevice.Uid);

                // Only a key whose state string equals the PendingIssuingCompanyConfirmation name
                // gets the certificate assigned as a certified device. That call is made after the
                // install has completed.
                if (currentDevice.State == MyDssKeyState.PendingIssuingCompanyConfirmation.ToString())
                {
                    await umsClient.AssignMyDssCertifiedDevice(input.Crt);
                }
                return Succeeded();
            }
            catch (MdagResultException e)
            {
                return e.MdagResult;
            }
            catch (Exception e)
            {
                return new MdagResult(MdagErrorCodes.InternalError, e.Message);
            }
        }
        /// <summary>
        /// Installs the certificate without naming a device first. It then uses the returned
        /// certificate's UserId to look up that user's keys through the anonymous user-management
        /// call. For the assignment, the device is identified by the first key's Kid rather than
        /// its Uid.
        /// </summary>
        public async Task<MdagResult> InstallExAsync(InstallCertificateInput input)
        {
            try
            {
                var signServerClient = GetSignServerClient(input);
                var umsClient = GetUmsClient(input);
                var cert = await signServerClient.InstallCertificateExBase64Async(input.Crt, true, null, null);

                var getDevicesAnon = await umsClient.GetUserMyDssAuthTokenInfoAnon(cert.UserId);
                var devices = getDevicesAnon.Keys;
                var currentDevice = devices.First();


                if (currentDevice.State == MyDssKeyState.PendingIssuingCompanyConfirmation.ToString())
                {
                    await umsClient.AssignMyDssCertifiedDeviceAnon(input.Crt, currentDevice.Kid);
                }
                return Succeeded();
            }
            catch (MdagResultException e)
            {
                return e.MdagResult;
            }
            catch (Exception e)
            {
                return new MdagResult(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// Which property gets set depends on the CertificateProperty constructor used: the
        /// friendly name here, the default flag in SetDefaultAsync, and a status object in the
        /// revoke and hold methods.
        /// </summary>
        public async Task<MdagResult> SetFriendlyNameAsync(SetFriendlyNameInput input)
        {
            try
            {
                if (!int.TryParse(input.Cid, out int certId))
                {
                    return NotValid(MdagErrorCodes.InternalError);
                }

                await GetSignServerClient(input).SetCertificatePropertyAsync(
                    certId, new CertificateProperty(input.FriendlyName));

                return Succeeded();
            }
            catch (MdagResultException e)
            {
                return e.MdagResult;
            }
            catch (DssClientNotFoundException)
            {
                return NotValid(MdagErrorCodes.CertificateNotFound);
            }
            catch (Exception e)
            {
                return new MdagResult(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// A non-numeric Cid returns InternalError before any client is requested. A missing
        /// certificate maps to CertificateNotFound.
        /// </summary>
        public async Task<MdagResult> SetDefaultAsync(SetDefaultInput input)
        {
            try
            {
                if (!int.TryParse(input.Cid, out int certId))
                {
                    return NotValid(MdagErrorCodes.InternalError);
                }

                await GetSignServerClient(input).SetCertificatePropertyAsync(
                    certId, new CertificateProperty(input.IsDefault));

                return Succeeded();
            }
            catch (MdagResultException e)
            {
                return e.MdagResult;
            }
            catch (DssClientNotFoundException)
            {
                return NotValid(MdagErrorCodes.CertificateNotFound);
            }
            catch (Exception e)
            {
                return new MdagResult(MdagErrorCodes.InternalError, e.Message);
            }
        }

        /// <summary>
        /// Cid is filled only for issued requests. Content is the decoded request bytes, and State
        /// is the lower-cased enum name, e.g. CERTIFICATE_ISSUED becomes "certificate_issued".
        /// A repeated name attribute, such as two OU, keeps all its values joined by ", ".
        /// </summary>
        private CertificateOutput CertificateDtoFromRequest(DSSCertRequestEx request)
        {
            // GroupBy runs before ToDictionary because a repeated OID would otherwise make
            // ToDictionary throw on a duplicate key.
            return new CertificateOutput
            {
                Type = PkiObjectType.Req,
                Rid = request.ID.ToString(),
                Cid = request.Status == DSSRequestStatusEnum.CERTIFICATE_ISSUED
                    ? request.CertificateID.ToString()
                    : null,
                Content = Convert.FromBase64String(request.Base64Request),
                CaId = request.CertificateAuthorityID,
                Dn = new DistinguishName(request.DistName).RDNs.GroupBy(rdn => rdn.OID).ToDictionary(g => g.Key, g => string.Join(", ", g.Select(rdn => rdn.Value))), 
                State = request.Status.ToString().ToLower()
            };
        }

        /// <summary>
        /// The base64 text is decoded twice: once to parse it with X509Certificate2 for the
        /// validity period, and once for Content. NotBefore and NotAfter are returned as Unix
        /// times, and Rid is always null for a certificate item. Status.Value throws when Status
        /// has no value, which the calling methods report as InternalError.
        /// </summary>
        private CertificateOutput CertificateDtoFromCertificate(DSSCertificateEx certificate)
        {
            var c = new X509Certificate2(Convert.FromBase64String(certificate.CertificateBase64));
            return new CertificateOutput
            {
                Type = PkiObjectType.Crt,
                Rid = null,
                Cid = certificate.ID.ToString(),
                Content = Convert.FromBase64String(certificate.CertificateBase64),
                CaId = certificate.CertificateAuthorityID,
                Dn = new DistinguishName(certificate.DName).RDNs.GroupBy(rdn => rdn.OID).ToDictionary(g => g.Key, g => string.Join(", ", g.Select(rdn => rdn.Value))),
                NotBefore = c.NotBefore.ToUnixTime(),
                NotAfter = c.NotAfter.ToUnixTime(),
                State = certificate.Status.Value.ToString().ToLower(),
                FriendlyName = certificate.FriendlyName,
                IsDefault = certificate.IsDefault,
            };
        }
    }
}
