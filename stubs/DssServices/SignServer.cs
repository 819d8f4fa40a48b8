// Part of the DssServices stand-in: the sign server (/signserver/rest/api), written from
// SignServerClient and MdagSignServerClient. Its CAs run through EnrollManager as a sign server
// runs them: registered, enabled (the module's test run), initialized and monitored at start;
// the policy comes from EnrollManager.GetPolicy, requests go to GetEnrollmentObject. Keys are
// made here for the user (server-side keys), and requests and certificates are kept per user.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NortaVio.DSS.Common.Enrollment.Entities;
using NortaVio.DSS.Common.Enrollment.Enums;
using NortaVio.DSS.Common.Enrollment.Managers;
using NortaVio.DSS.Common.Enrollment.Objects;
using NortaVio.DSS.Common.Service;
using NortaVio.DSS.Common.Utils;
using NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos;
using NortaVio.DSS.SignatureServer.Models;
using NortaVio.DSS.SignatureServer.Models.Web;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;
using BcParser = Org.BouncyCastle.X509.X509CertificateParser;

namespace DssServices
{
    public class SignServer
    {
        private class Request
        {
            public DSSCertRequestEx Data;
            public User User;
        }

        public class Certificate
        {
            public DSSCertificateEx Data;
            public User User;
            public AsymmetricKeyParameter PrivateKey;
        }

        private readonly Identity identity;
        private readonly Analytics analytics;
        private readonly List<Request> requests = new List<Request>();
        private readonly List<Certificate> certificates = new List<Certificate>();

        public SignServer(Identity identity, Analytics analytics)
        {
            this.identity = identity;
            this.analytics = analytics;

            var log = new ConsoleEnrollLog();
            Enrolls = new EnrollManager(new MemoryAuthorityStore(new CAType { ID = 1, Name = typeof(NortaVioCaEnroll).FullName + "," + typeof(NortaVioCaEnroll).Assembly.GetName().Name }), log, log);
            var ca = Enrolls.RegisterEnroll(new Dictionary<EnrollParam, string>
            {
                { EnrollParam.DisplayName, "NortaVio Test CA" },
                { EnrollParam.Order, "1" }
            }, Enrolls.EnrollTypes[0]);
            Enrolls.SetEnrollState(ca.Id, true);
            Enrolls.InitializeEnrolls();
            Enrolls.StartMonitoring(60);

            Router = new Router();
            Router.Add("GET", "rest/api/policy", Policy);
            Router.Add("POST", "rest/api/requests", CreateRequest);
            Router.Add("GET", "rest/api/requests", c => Reply.Json(requests.Where(r => r.User == User(c)).Select(r => r.Data)));
            Router.Add("GET", "rest/api/requests/(?<id>\\d+)", c => Reply.Json(FindRequest(c).Data));
            Router.Add("DELETE", "rest/api/requests/(?<id>\\d+)", c => { requests.Remove(FindRequest(c)); return Reply.Json(new { }); });
            Router.Add("GET", "rest/api/certificates", c => Reply.Json(certificates.Where(r => r.User == User(c)).Select(r => r.Data)));
            Router.Add("GET", "rest/api/certificates/(?<id>\\d+)", c => Reply.Json(FindCertificate(c).Data));
            Router.Add("DELETE", "rest/api/certificates/(?<id>\\d+)", c => { certificates.Remove(FindCertificate(c)); return Reply.Json(new { }); });
            Router.Add("PATCH", "rest/api/certificates/(?<id>\\d+)", SetProperty);
            Router.Add("POST", "rest/api/certificates", Install);
            Router.Add("POST", "rest/api/certificatesex", InstallEx);
        }

        public EnrollManager Enrolls { get; }

        public Router Router { get; }

        private User User(Call call) => identity.Caller(call, true).Key.User;

        private Reply Policy(Call call)
        {
            identity.Caller(call, null);
            return Reply.Json(new DssPolicy
            {
                CAPolicy = Enrolls.GetPolicy(new Dictionary<EnrollParam, string>()),
                ProcessingTemplates = new List<ProcessingTemplateInfo> { new ProcessingTemplateInfo { Id = 1, Name = "Sign" } }
            });
        }

        /// <summary>
        /// A key for the user and a PKCS#10 request with the name and the template's EKU, sent to the
        /// CA; an issued certificate is kept with the key.
        /// </summary>
        private Reply CreateRequest(Call call)
        {
            var user = User(call);
            var body = JObject.Parse(call.Text);
            int caId = body["CaId"].Value<int>();
            var parameters = body["Parameters"]?.ToObject<Dictionary<RequestParams, string>>() ?? new Dictionary<RequestParams, string>();
            var distName = body["DistName"].Value<string>();
            var rdns = new DistinguishName(distName).RDNs;
            if (rdns.Count == 0)
                throw new ReplyException(400, "invalid_rdns", "The name is empty.");

            if (!parameters.TryGetValue(RequestParams.CustomParam3, out var template) || !NortaVioCaEnroll.Templates.Values.Any(t => t.Contains(template)))
                throw new ReplyException(400, "invalid_template", "Unknown template: " + template);

            var enroll = Enrolls.GetEnrollmentObject(caId);
            var key = NortaVioCaEnroll.NewKey();
            var name = new X509Name(rdns.Select(r => new DerObjectIdentifier(r.OID)).ToList(), rdns.Select(r => r.Value).ToList());
            var extensions = new X509Extensions(new Dictionary<DerObjectIdentifier, X509Extension>
            {
                { X509Extensions.ExtendedKeyUsage, new X509Extension(false, new DerOctetString(new ExtendedKeyUsage(new[] { new DerObjectIdentifier(template) }))) }
            });
            var csr = new Pkcs10CertificationRequest("SHA256WITHECDSA", name, key.Public,
                new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions))), key.Private);
            var csrBase64 = Convert.ToBase64String(csr.GetEncoded());

            var response = enroll.SendRequest(csrBase64);
            var request = new Request
            {
                User = user,
                Data = new DSSCertRequestEx
                {
                    ID = requests.Select(r => r.Data.ID).DefaultIfEmpty(0).Max() + 1,
                    UserId = user.Id,
                    CertificateAuthorityID = caId,
                    Base64Request = csrBase64,
                    DistName = distName,
                    Status = response.Status == RequestStatus.Issued ? DSSRequestStatusEnum.CERTIFICATE_ISSUED
                        : response.Status == RequestStatus.Rejected ? DSSRequestStatusEnum.REJECTED : DSSRequestStatusEnum.PENDING
                }
            };
            requests.Add(request);
            if (response.Status == RequestStatus.Issued)
            {
                request.Data.CertificateID = Add(user, response.Certificate, caId, key.Private).Data.ID;
                analytics.Record(user, Analytics.CertificateIssued, "Выпущен сертификат " + distName);
            }
            return Reply.Json(request.Data.ID);
        }

        private Certificate Add(User user, string certificateBase64, int caId, AsymmetricKeyParameter privateKey)
        {
            var parsed = Parse(certificateBase64);
            var certificate = new Certificate
            {
                User = user,
                PrivateKey = privateKey,
                Data = new DSSCertificateEx
                {
                    ID = certificates.Select(c => c.Data.ID).DefaultIfEmpty(0).Max() + 1,
                    UserId = user.Id,
                    CertificateAuthorityID = caId,
                    CertificateBase64 = certificateBase64,
                    DName = new DistinguishName(parsed.SubjectDN.GetOidList().Cast<DerObjectIdentifier>()
                        .Zip(parsed.SubjectDN.GetValueList().Cast<string>(), (oid, value) => new SubjectNameComponent { OID = oid.Id, Value = value })).Value,
                    Status = DSSCertificateStatusEnum.ACTIVE
                }
            };
            certificates.Add(certificate);
            return certificate;
        }

        private static BcCertificate Parse(string certificateBase64)
        {
            try
            {
                return new BcParser().ReadCertificate(Convert.FromBase64String(certificateBase64)) ?? throw new FormatException("No certificate.");
            }
            catch (Exception e)
            {
                throw new ReplyException(400, "invalid_certificate", e.Message);
            }
        }

        private Request FindRequest(Call call)
        {
            var user = User(call);
            return requests.FirstOrDefault(r => r.Data.ID == int.Parse(call["id"]) && r.User == user)
                ?? throw new ReplyException(404, "request_not_found");
        }

        public Certificate FindCertificate(User user, int id)
        {
            return certificates.FirstOrDefault(c => c.Data.ID == id && c.User == user)
                ?? throw new ReplyException(404, "certificate_not_found");
        }

        private Certificate FindCertificate(Call call) => FindCertificate(User(call), int.Parse(call["id"]));

        /// <summary>
        /// Friendly name, default (one a user), or a status that the CA records first.
        /// </summary>
        private Reply SetProperty(Call call)
        {
            var certificate = FindCertificate(call);
            var property = call.Json<CertificateProperty>() ?? new CertificateProperty();
            if (property.FriendlyName != null)
                certificate.Data.FriendlyName = property.FriendlyName;
            if (property.IsDefault.HasValue)
            {
                if (property.IsDefault.Value)
                    foreach (var other in certificates.Where(c => c.User == certificate.User))
                        other.Data.IsDefault = false;
                certificate.Data.IsDefault = property.IsDefault.Value;
            }
            if (property.Status != null)
            {
                try
                {
                    Enrolls.GetEnrollmentObject(certificate.Data.CertificateAuthorityID)
                        .SetCertificateStatus(certificate.Data.ID.ToString(), certificate.Data.CertificateBase64, CertificateType.User, property.Status);
                }
                catch (InvalidOperationException e)
                {
                    throw new ReplyException(400, "wrong_operation", e.Message);
                }
                certificate.Data.Status = property.Status.Status;
                analytics.Record(certificate.User, Analytics.CertificateChanged, $"Статус сертификата {certificate.Data.ID}: {property.Status.Status}");
            }
            return Reply.Json(certificate.Data);
        }

        /// <summary>
        /// Installs a certificate for the user named in the request (or the caller).
        /// </summary>
        private Reply Install(Call call)
        {
            var caller = User(call);
            var request = call.Json<InstallCertificateRequest>();
            var user = string.IsNullOrEmpty(request?.UserId) ? caller : identity.FindUser(request.UserId);
            return Reply.Json(Add(user, request?.Certificate, CaOf(Parse(request?.Certificate)), null).Data);
        }

        /// <summary>
        /// Installs a certificate that one of the users' requests produced, for that user.
        /// </summary>
        private Reply InstallEx(Call call)
        {
            identity.Caller(call, null);
            var request = call.Json<InstallCertificateRequest>();
            var parsed = Parse(request?.Certificate);
            var known = certificates.FirstOrDefault(c => Parse(c.Data.CertificateBase64).Equals(parsed))
                ?? throw new ReplyException(404, "certificate_not_found", "No request of this server produced the certificate.");
            return Reply.Json(known.Data);
        }

        /// <summary>
        /// Signing of a user's document for an operation (operations/sign): SHA256withECDSA with the
        /// key of the certificate certId, or of the user's default one; the signature is stored as
        /// a document of its own and the operation is completed.
        /// </summary>
        public void Sign(DocumentStore documentStore, Sts sts)
        {
            Router.Add("POST", "rest/api/documents/(?<docId>[^/]+)/sign", call =>
            {
                var user = User(call);
                var body = JObject.Parse(call.Text);
                var parameters = body["Parameters"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>();
                var document = documentStore.Find(user, call["docId"]);

                var certificate = parameters.TryGetValue(SignRequestParams.CertId, out var certId) && !string.IsNullOrEmpty(certId)
                    ? FindCertificate(user, int.Parse(certId))
                    : certificates.FirstOrDefault(c => c.User == user && c.Data.IsDefault) ?? throw new ReplyException(400, "certificate_not_found", "The user has no default certificate.");
                if (certificate.PrivateKey == null || certificate.Data.Status != DSSCertificateStatusEnum.ACTIVE)
                    throw new ReplyException(400, "wrong_operation", "The certificate cannot sign.");
                if (parameters.TryGetValue(SignRequestParams.SignTemplateId, out var template) && !string.IsNullOrEmpty(template) && template != "1")
                    throw new ReplyException(400, "invalid_template", "Unknown processing template: " + template);

                var signer = SignerUtilities.GetSigner("SHA256WITHECDSA");
                signer.Init(true, certificate.PrivateKey);
                signer.BlockUpdate(document.Content, 0, document.Content.Length);
                var signed = documentStore.Add(user, document.Info.Name + ".sig", signer.GenerateSignature(), null, null);
                sts.Complete(user, body["OperationId"]?.Value<string>());
                return Reply.Json(signed.Info.Id);
            });
        }

        private int CaOf(BcCertificate certificate)
        {
            return Enrolls.EnrollDescriptions.Select(d => d.Id).FirstOrDefault(id =>
                ((NortaVioCaEnroll)Enrolls.GetEnrollmentObject(id)).CaCertificate.SubjectDN.Equivalent(certificate.IssuerDN));
        }
    }
}
