// Part of the DssServices stand-in: the CA behind the sign server (a CA module, IDssEnroll, of type
// NortaVioCA) that issues real X.509 certificates with BouncyCastle, and the in-memory authority
// store and logs that EnrollManager runs over. The calls the sign server makes are real; the
// others are not called and refuse.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using NortaVio.DSS.Common.Enrollment.Data;
using NortaVio.DSS.Common.Enrollment.Entities;
using NortaVio.DSS.Common.Enrollment.Enums;
using NortaVio.DSS.Common.Enrollment.Interfaces;
using NortaVio.DSS.Common.Enrollment.Objects;
using NortaVio.DSS.Common.Service;
using NortaVio.DSS.SignatureServer.Managers.DSSEnroll;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;
using BcGenerator = Org.BouncyCastle.X509.X509V3CertificateGenerator;

namespace DssServices
{
    public class NortaVioCaEnroll : IDssEnroll
    {
        /// <summary>
        /// The EKU templates the CA issues: name and OIDs.
        /// </summary>
        public static readonly Dictionary<string, List<string>> Templates = new Dictionary<string, List<string>>
        {
            { "Client", new List<string> { KeyPurposeID.id_kp_clientAuth.Id } },
            { "Sign", new List<string> { KeyPurposeID.id_kp_emailProtection.Id } }
        };

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, CaState> Cas = new Dictionary<string, CaState>();

        private class CaState
        {
            public AsymmetricCipherKeyPair Key;
            public BcCertificate Certificate;
            public long Serial;
            public readonly Dictionary<string, CertificateStatus> Statuses = new Dictionary<string, CertificateStatus>();
        }

        private CaState ca;

        public EnrollDescription Description { get; private set; }

        public CertificateValidationMode ValidationMode =>
            Description.Settings.TryGetValue(EnrollParam.ValidationMode, out var mode)
                ? (CertificateValidationMode)Enum.Parse(typeof(CertificateValidationMode), mode)
                : CertificateValidationMode.Disabled;

        public BcCertificate CaCertificate => ca.Certificate;

        /// <summary>
        /// The CA named by the DisplayName setting; its key and certificate are made once a process.
        /// </summary>
        public void Initialize(EnrollDescription description)
        {
            Description = description;
            if (!description.Settings.TryGetValue(EnrollParam.DisplayName, out var name) || string.IsNullOrEmpty(name))
                throw new InvalidOperationException("The CA has no DisplayName.");
            lock (Sync)
            {
                if (!Cas.TryGetValue(name, out ca))
                {
                    var key = NewKey();
                    var subject = new X509Name("CN=" + name);
                    var generator = new BcGenerator();
                    generator.SetSerialNumber(BigInteger.One);
                    generator.SetIssuerDN(subject);
                    generator.SetSubjectDN(subject);
                    generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
                    generator.SetNotAfter(DateTime.UtcNow.AddYears(10));
                    generator.SetPublicKey(key.Public);
                    generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
                    var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", key.Private));
                    Cas[name] = ca = new CaState { Key = key, Certificate = certificate, Serial = 1 };
                }
            }
        }

        public static AsymmetricCipherKeyPair NewKey()
        {
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(Org.BouncyCastle.Asn1.X9.ECNamedCurveTable.GetOid("P-256"), new SecureRandom()));
            return generator.GenerateKeyPair();
        }

        public DSSRestCAPolicy GetPolicy()
        {
            return new DSSCAPolicy
            {
                ID = Description.Id,
                CAType = DSSCAType.NortaVioCA,
                EKUTemplates = Templates.ToDictionary(t => t.Key, t => t.Value.ToList()),
                NamePolicy = new List<SubjectNameComponent> { new SubjectNameComponent { OID = X509Name.CN.Id } }
            };
        }

        /// <summary>
        /// Issues a certificate for a PKCS#10 request (Base64) with the extensions it asks for.
        /// </summary>
        public EnrollResponse SendRequest(string requestContent)
        {
            var request = new Pkcs10CertificationRequest(Convert.FromBase64String(requestContent));
            if (!request.Verify())
                return new EnrollResponse { Status = RequestStatus.Rejected };

            var info = request.GetCertificationRequestInfo();
            var generator = new BcGenerator();
            long serial;
            lock (Sync)
                serial = ++ca.Serial;
            generator.SetSerialNumber(BigInteger.ValueOf(serial));
            generator.SetIssuerDN(ca.Certificate.SubjectDN);
            generator.SetSubjectDN(info.Subject);
            generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(request.GetPublicKey());
            var extensions = request.GetRequestedExtensions();
            if (extensions != null)
                foreach (var oid in extensions.ExtensionOids)
                    generator.AddExtension(oid, extensions.GetExtension(oid).IsCritical, extensions.GetExtension(oid).GetParsedValue());
            var certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", ca.Key.Private));

            return new EnrollResponse
            {
                Status = RequestStatus.Issued,
                RequestRefId = serial.ToString(),
                Certificate = Convert.ToBase64String(certificate.GetEncoded())
            };
        }

        /// <summary>
        /// Revokes, holds or releases the certificate (by serial number) in the CA's records.
        /// </summary>
        public void SetCertificateStatus(string certificateRefId, string certificateContent, CertificateType certificateType, CertificateStatus status)
        {
            var serial = new X509Certificate2(Convert.FromBase64String(certificateContent)).SerialNumber;
            lock (Sync)
            {
                if (ca.Statuses.TryGetValue(serial, out var current) && current.Status == DSSCertificateStatusEnum.REVOKED)
                    throw new InvalidOperationException("The certificate is revoked.");
                ca.Statuses[serial] = status;
            }
        }

        public IDssEnroll Clone() => (IDssEnroll)MemberwiseClone();

        public IDssEnroll CloneWithWorkFlowMode(EnrollWorkFlowMode mode, X509Certificate2 clientCertificate = null) => Clone();

        public IDssEnroll Reconfigure(IDictionary<EnrollParam, string> parameters) => Clone();

        public EnrollResponse SendRenewRequest(string requestContent, string signedClientRequest = null) => throw new NotSupportedException();
        public EnrollResponse GetRequestStatus(string requestRefId, string requestContent, RequestStatus current) => throw new NotSupportedException();
        public EnrollResponse SetRequestStatus(string requestRefId, string requestContent, RequestStatus current, RequestStatus status) => throw new NotSupportedException();
        public void SetRevRequestStatus(string requestRefId, RequestStatus status) => throw new NotSupportedException();
        public EnrollResponse GetCertificateStatus(string certificateRefId, string certificateContent, string requestRefId, CertificateStatus current) => throw new NotSupportedException();
        public List<DSSRevRequest> GetRevokeRequestList(string certificateRefId, string certificateContent) => throw new NotSupportedException();
        public DSSRevRequest GetRevokeRequest(string revRequestRefId) => throw new NotSupportedException();
        public string GetCertificateContent(string certificateContent) => throw new NotSupportedException();
        public string GetRequestContent(string requestContent) => throw new NotSupportedException();
        public string GetRevokeRequestContent(DSSRevRequest request) => throw new NotSupportedException();
        public EnrollResponse GetCertificate(string requestRefId, X509Certificate2 x509Cert) => throw new NotSupportedException();
    }

    /// <summary>
    /// The sign server's CA types and CAs, in memory.
    /// </summary>
    public class MemoryAuthorityStore : IDssAuthorityStore
    {
        private readonly List<CertificateAuthority> authorities = new List<CertificateAuthority>();
        private readonly List<CAType> types = new List<CAType>();

        public MemoryAuthorityStore(params CAType[] types)
        {
            this.types.AddRange(types);
        }

        public IQueryable<CertificateAuthority> CertificateAuthorities => authorities.AsQueryable();

        public IQueryable<CAType> AuthorityTypes => types.AsQueryable();

        public CertificateAuthority FindById(int id) => authorities.FirstOrDefault(a => a.ID == id);

        public CAType GetTypeById(int typeId) => types.First(t => t.ID == typeId);

        public void Create(CertificateAuthority entity)
        {
            entity.ID = authorities.Select(a => a.ID).DefaultIfEmpty(0).Max() + 1;
            authorities.Add(entity);
        }

        public void Delete(CertificateAuthority entity) => authorities.Remove(entity);

        public void Update(CertificateAuthority entity)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// EnrollManager's trace and event logs, written to the console.
    /// </summary>
    public class ConsoleEnrollLog : IEnrollManagerTraceLog, IEnrollManagerEventLog
    {
        public void ErrorException(EnrollManagerActionsEnum action, string message, Exception ex) => Console.Error.WriteLine($"CA module {action}: {message} {ex?.Message}");
        public void EnrollLoadedEvent(int id) => Console.WriteLine($"CA module {id} loaded");
        public void EnrollManagerConstructorStartTraceMessage() { }
        public void EnrollManagerConstructorInfoTraceMessage(string info, params object[] infoParams) { }
        public void EnrollManagerConstructorEndTraceMessage(bool result) { }
        public void EnrollManagerGetEnrollLoadInfoStartTraceMessage() { }
        public void EnrollManagerGetEnrollLoadInfoEndTraceMessage(bool result) { }
        public void EnrollManagerGetEnrollmentObjectStartTraceMessage(int id) { }
        public void EnrollManagerGetEnrollmentObjectEndTraceMessage(bool result) { }
        public void EnrollManagerUpdateEnrollmentObjectStartTraceMessage(int id) { }
        public void EnrollManagerUpdateEnrollmentObjectEndTraceMessage(bool result) { }
    }
}
