/*
 * Provides what EnrollManager needs to run in tests: a CA module, an in-memory store of CA
 * entities and types, and log sinks that do nothing. TestEnroll implements only initialization,
 * validation mode, policy and cloning; every request, certificate and revocation method throws
 * NotSupportedException. The store starts with one type, ID 1, named after TestEnroll's type and
 * assembly. This lets the manager load this module for CAs of that type.
 */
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

namespace Security.Tests.Enrollment
{
    /// <summary>
    /// The test's own CA module: fails Initialize while its Url setting is "fail" or UnreachableUrl.
    /// </summary>
    public class TestEnroll : IDssEnroll
    {
        /// <summary>
        /// The full type name followed by a comma and the simple assembly name, the "Type,Assembly"
        /// form that CAType.Name holds for this module.
        /// </summary>
        public static readonly string TypeName = typeof(TestEnroll).FullName + "," + typeof(TestEnroll).Assembly.GetName().Name;

        /// <summary>
        /// Static, so it applies to every instance in every test. It is volatile so a background
        /// thread reads the latest write. While it is set, Initialize fails for any CA whose Url
        /// setting equals it; null turns that off.
        /// </summary>
        public static volatile string UnreachableUrl;

        public EnrollDescription Description { get; private set; }

        public bool Initialized { get; private set; }

        /// <summary>
        /// Parses the ValidationMode setting by enum member name. The match is case-sensitive and
        /// an unknown name throws. With no such setting the mode is Disabled.
        /// </summary>
        public CertificateValidationMode ValidationMode => Description.Settings.TryGetValue(EnrollParam.ValidationMode, out var m)
            ? (CertificateValidationMode)System.Enum.Parse(typeof(CertificateValidationMode), m) : CertificateValidationMode.Disabled;

        /// <summary>
        /// The policy carries only the CA's id, with an empty name policy and template map.
        /// Description must already be set by Initialize.
        /// </summary>
        public DSSRestCAPolicy GetPolicy() => new DSSCAPolicy
        {
            ID = Description.Id,
            NamePolicy = new List<SubjectNameComponent>(),
            EKUTemplates = new Dictionary<string, List<string>>()
        };

        /// <summary>
        /// Description is stored before the Url check, so a module whose initialization failed
        /// still carries its description. Initialized becomes true only when Url is neither "fail"
        /// nor UnreachableUrl; a missing Url always passes.
        /// </summary>
        public void Initialize(EnrollDescription description)
        {
            Description = description;
            if (description.Settings.TryGetValue(EnrollParam.Url, out var url) && (url == "fail" || url == UnreachableUrl))
                throw new System.InvalidOperationException("CA is unreachable");
            Initialized = true;
        }

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares Description and keeps the Initialized flag.
        /// The two methods below return such a copy whatever mode, certificate or parameters they
        /// are given.
        /// </summary>
        public IDssEnroll Clone() => (IDssEnroll)MemberwiseClone();
        public IDssEnroll CloneWithWorkFlowMode(EnrollWorkFlowMode mode, X509Certificate2 clientCertificate = null) => Clone();
        public IDssEnroll Reconfigure(IDictionary<EnrollParam, string> parameters) => Clone();
        public EnrollResponse SendRequest(string requestContent) => throw new System.NotSupportedException();
        public EnrollResponse SendRenewRequest(string requestContent, string signedClientRequest = null) => throw new System.NotSupportedException();
        public EnrollResponse GetRequestStatus(string requestRefId, string requestContent, RequestStatus current) => throw new System.NotSupportedException();
        public EnrollResponse SetRequestStatus(string requestRefId, string requestContent, RequestStatus current, RequestStatus status) => throw new System.NotSupportedException();
        public void SetRevRequestStatus(string requestRefId, RequestStatus status) => throw new System.NotSupportedException();
        public EnrollResponse GetCertificateStatus(string certificateRefId, string certificateContent, string requestRefId, CertificateStatus current) => throw new System.NotSupportedException();
        public void SetCertificateStatus(string certificateRefId, string certificateContent, CertificateType certificateType, CertificateStatus status) => throw new System.NotSupportedException();
        public List<DSSRevRequest> GetRevokeRequestList(string certificateRefId, string certificateContent) => throw new System.NotSupportedException();
        public DSSRevRequest GetRevokeRequest(string revRequestRefId) => throw new System.NotSupportedException();
        public string GetCertificateContent(string certificateContent) => throw new System.NotSupportedException();
        public string GetRequestContent(string requestContent) => throw new System.NotSupportedException();
        public string GetRevokeRequestContent(DSSRevRequest request) => throw new System.NotSupportedException();
        public EnrollResponse GetCertificate(string requestRefId, X509Certificate2 x509Cert) => throw new System.NotSupportedException();
    }

    /// <summary>
    /// The test's own in-memory authority store, as a sign server would hand one in.
    /// </summary>
    public class TestAuthorityStore : IDssAuthorityStore
    {
        /// <summary>
        /// Public so tests can read and change the stored CAs directly.
        /// </summary>
        public readonly List<CertificateAuthority> Items = new List<CertificateAuthority>();
        public readonly List<CAType> Types = new List<CAType> { new CAType { ID = 1, Name = TestEnroll.TypeName } };

        public IQueryable<CertificateAuthority> CertificateAuthorities => Items.AsQueryable();
        public IQueryable<CAType> AuthorityTypes => Types.AsQueryable();
        /// <summary>
        /// FindById returns null for an unknown id, while GetTypeById throws
        /// InvalidOperationException when no type matches, for example after Types is cleared.
        /// </summary>
        public CertificateAuthority FindById(int id) => Items.FirstOrDefault(x => x.ID == id);
        public CAType GetTypeById(int typeId) => Types.First(t => t.ID == typeId);
        /// <summary>
        /// A new id is one more than the highest id in use, and 1 for an empty list. Example: with
        /// ids 1 and 2 stored, the next is 3. After the highest is deleted, its id is handed out
        /// again.
        /// </summary>
        public void Create(CertificateAuthority entity) { entity.ID = Items.Count == 0 ? 1 : Items.Max(x => x.ID) + 1; Items.Add(entity); }
        public void Delete(CertificateAuthority entity) => Items.Remove(entity);
        /// <summary>
        /// Does nothing because Items holds the entity objects themselves, so edits to an entity
        /// already show in the list.
        /// </summary>
        public void Update(CertificateAuthority entity) { }
        public void Dispose() { }
    }

    /// <summary>
    /// Implements both log interfaces with empty methods, so logging has no effect on test results.
    /// </summary>
    public class TestEnrollLogs : IEnrollManagerTraceLog, IEnrollManagerEventLog
    {
        public void ErrorException(EnrollManagerActionsEnum action, string message, System.Exception ex) { }
        public void EnrollLoadedEvent(int id) { }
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
