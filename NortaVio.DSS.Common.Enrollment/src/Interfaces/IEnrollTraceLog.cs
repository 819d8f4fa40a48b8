/*
 * Defines the tracing contract that enrollment code calls around each certification authority
 * operation, so an implementation can log entry, progress and outcome. Operations are grouped into
 * regions; most have a start method taking the operation's inputs, an optional info method for
 * intermediate text, and an end method taking either a bool result or the resulting status. The
 * interface itself does not enforce a start-info-end call order. Several info methods take a text
 * plus a params array instead of a prebuilt string, which leaves the combining to the
 * implementation.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using NortaVio.DSS.Common.Service;

namespace NortaVio.DSS.Common.Enrollment.Interfaces
{
    /// <summary>
    /// Интерфейс сообщений трассировки для компонента работы с УЦ посредством enroll api
    /// </summary>
    public interface IEnrollTraceLog
    {
        #region Constructors

        /// <summary>
        /// Receives the display name, the type id and the operator certificate thumbprint, which
        /// together identify the connection being set up.
        /// </summary>
        void ConstructorStartTraceMessage(string displayName, int typeId, string operatorCertThumbprint);

        void ConstructorInfoTraceMessage(string info);

        /// <summary>
        /// Passing false marks that construction did not complete.
        /// </summary>
        void ConstructorEndTraceMessage(bool result);

        #endregion

        #region GetRequestStatus

        /// <summary>
        /// The request is identified here by a string id, while several other regions use an int
        /// id.
        /// </summary>
        void GetRequestStatusStartTraceMessage(string requestId);

        /// <summary>
        /// Ends with the obtained request status instead of a bool, so the trace records what the
        /// authority reported.
        /// </summary>
        void GetRequestStatusEndTraceMessage(DSSRequestStatusEnum status);

        void GetRequestStatusInfoTraceMessage(string info);

        #endregion

        #region SendRequest

        /// <summary>
        /// The id, subject and user id triple recurs in several start methods to identify one
        /// request across traces.
        /// </summary>
        void SendRequestStartTraceMessage(int id, string subject, string userId);

        void SendRequestInfoTraceMessage(string info);

        void SendRequestEndTraceMessage(bool result);

        #endregion

        #region SendRenewRequest

        /// <summary>
        /// Adds the signed user request to the usual triple, so the renewal payload can be traced.
        /// </summary>
        void SendRenewRequestStartTraceMessage(int id, string subject, string userId, string signedUserRequest);

        /// <summary>
        /// Unlike most info methods, this one takes a format text and separate arguments rather
        /// than one finished string.
        /// </summary>
        void SendRenewRequestInfoTraceMessage(string format, params object[] infoParams);

        void SendRenewRequestEndTraceMessage(bool result);

        #endregion

        #region InstallCertificate

        /// <summary>
        /// Takes the X509Certificate2 object itself rather than a Base64 string as the certificate
        /// operations below do.
        /// </summary>
        void InstallCertificateStartTraceMessage(int id, string subject, string userId, X509Certificate2 x509Cert);

        void InstallCertificateEndTraceMessage(bool result);

        #endregion

        #region GetCertificateStatus

        /// <summary>
        /// The certificate is passed as a Base64 string.
        /// </summary>
        void GetCertificateStatusStartTraceMessage(string certificateBase64);

        void GetCertificateStatusInfoTraceMessage(string info);

        /// <summary>
        /// Bool overload of the end message; an implementation must supply it together with the
        /// status overload below.
        /// </summary>
        void GetCertificateStatusEndTraceMessage(bool result);

        /// <summary>
        /// Status overload of the end message, letting the caller trace the resulting certificate
        /// status instead of plain success.
        /// </summary>
        void GetCertificateStatusEndTraceMessage(DSSCertificateStatusEnum status);

        #endregion

        #region SetCertificateStatus

        /// <summary>
        /// Receives both the certificate and the status that is about to be set.
        /// </summary>
        void SetCertificateStatusStartTraceMessage(string certificateBase64, DSSCertificateStatusEnum status);

        void SetCertificateStatusInfoTraceMessage(string info);

        void SetCertificateStatusEndTraceMessage(bool result);

        #endregion

        #region GetCertificateContent

        void GetCertificateContentStartTraceMessage(string certificateBase64);

        void GetCertificateContentInfoTraceMessage(string info);

        void GetCertificateContentEndTraceMessage(bool result);

        #endregion

        #region GetRequestContent

        /// <summary>
        /// Uses the same id, subject and user id triple as the request submission methods.
        /// </summary>
        void GetRequestContentStartTraceMessage(int id, string subject, string userId);

        void GetRequestContentInfoTraceMessage(string info);

        void GetRequestContentEndTraceMessage(bool result);

        #endregion

        #region GetRevokeRequestContent

        /// <summary>
        /// The revoke request arrives as a Base64 string.
        /// </summary>
        void GetRevokeRequestContentStartTraceMessage(string base64Request);

        void GetRevokeRequestContentInfoTraceMessage(string info);

        void GetRevokeRequestContentEndTraceMessage(bool result);

        #endregion

        #region GetRevokeRequestList

        /// <summary>
        /// The revoke request list is looked up by a Base64 certificate.
        /// </summary>
        void GetRevokeRequestListStartTraceMessage(string certificateBase64);

        void GetRevokeRequestListInfoTraceMessage(string info);

        void GetRevokeRequestListEndTraceMessage(bool result);

        #endregion

        #region GetRevokeRequest

        /// <summary>
        /// The start member of this region carries the ActionName suffix instead of
        /// StartTraceMessage, and takes the request id as a string; callers must use this name.
        /// </summary>
        void GetRevokeRequestStartActionName(string id);

        void GetRevokeRequestInfoTraceMessage(string info);

        void GetRevokeRequestEndTraceMessage(bool result);

        #endregion

        #region SetRequestStatus

        /// <summary>
        /// One of two start overloads; this one traces only the target status.
        /// </summary>
        void SetRequestStatusStartTraceMessage(DSSRequestStatusEnum value);

        /// <summary>
        /// The fuller overload traces the request's id, subject and user id along with the target
        /// status.
        /// </summary>
        void SetRequestStatusStartTraceMessage(int id, string subject, string userId, DSSRequestStatusEnum status);

        void SetRequestStatusEndTraceMessage(bool result);

        #endregion

        #region ReinitializeConnection

        /// <summary>
        /// Overload used when a client certificate takes part in the reconnection.
        /// </summary>
        void ReinitializeConnectionStartTraceMessage(string mode, X509Certificate2 clientCertificate);

        /// <summary>
        /// Overload for reconnecting with only a mode and no client certificate.
        /// </summary>
        void ReinitializeConnectionStartTraceMessage(string mode);

        void ReinitializeConnectionEndTraceMessage(bool result);

        #endregion

        #region LoadCertificateTemplates

        /// <summary>
        /// Takes no arguments; the end method reports whether loading succeeded.
        /// </summary>
        void LoadCertificateTemplatesStartTraceMessage();

        /// <summary>
        /// Окончание трассировки загрузки списка доступных шаблонов
        /// </summary>
        /// <param name="result">true: успешное выполнение, false: в процессе загрузки произошла ошибка</param>
        void LoadCertificateTemplatesEndTraceMessage(bool result);

        #endregion

        #region LoadSubjectNameTemplates

        /// <summary>
        /// Takes no arguments; progress goes through the info method.
        /// </summary>
        void LoadSubjectNameTemplatesStartTraceMessage();

        void LoadSubjectNameTemplatesInfoTraceMessage(string info);

        void LoadSubjectNameTemplatesEndTraceMessage(bool result);

        #endregion

        #region AcceptCertificateRequest

        /// <summary>
        /// Accept and reject share the same id, subject and user id inputs.
        /// </summary>
        void AcceptCertificateRequestStartTraceMessage(int id, string subject, string userId);

        void AcceptCertificateRequestInfoTraceMessage(string info);

        void AcceptCertificateRequestEndTraceMessage(bool result);

        #endregion

        #region RejectCertificateRequest

        void RejectCertificateRequestStartTraceMessage(int id, string subject, string userId);

        void RejectCertificateRequestInfoTraceMessage(string info);

        void RejectCertificateRequestEndTraceMessage(bool result);

        #endregion

        #region Policy

        #region OneToOne

        /// <summary>
        /// No inputs are traced at the start of policy processing; details go through the info
        /// method.
        /// </summary>
        void ProcessOneToOnePolicyStartTraceMessage();

        void ProcessOneToOnePolicyInfoTraceMessage(string info);

        void ProcessOneToOnePolicyEndTraceMessage(bool result);

        #endregion

        #region OneToMany

        /// <summary>
        /// Same shape as the one-to-one policy methods.
        /// </summary>
        void ProcessOneToManyPolicyStartTraceMessage();

        void ProcessOneToManyPolicyInfoTraceMessage(string info);

        void ProcessOneToManyPolicyEndTraceMessage(bool result);

        #endregion

        #endregion

        #region IsUserRegistered

        /// <summary>
        /// Traces the request whose user registration is being checked.
        /// </summary>
        void IsUserRegisteredStartTraceMessage(int id, string subject, string userId);

        /// <summary>
        /// Text plus arguments, as in the renewal info method.
        /// </summary>
        void IsUserRegisteredInfoTraceMessage(string info, params object[] formatParams);

        void IsUserRegisteredEndTraceMessage(bool result);

        #endregion

        #region CheckPendingOrRegistrationInList

        /// <summary>
        /// Начало трассировки проверки запроса на существование в списке запросов
        /// в состоянии ожидания либо в состоянии регистрации.
        /// </summary>
        void CheckPendingOrRegistrationInListStartTraceMessage();

        /// <summary>
        /// Окончание трассировки проверки запроса на существование в списке запросов
        /// в состоянии ожидания либо в состоянии регистрации.
        /// </summary>
        /// <param name="result">
        /// true - запрос найден в списке запросов в состоянии ожидания либо
        /// в состоянии регистрации, false - в противном случае.
        /// </param>
        void CheckPendingOrRegistrationInListEndTraceMessage(bool result);

        #endregion

        #region SendRequestWithUserRegistration

        /// <summary>
        /// Traces a submission that also involves user registration.
        /// </summary>
        void SendRequestWithUserRegistrationStartTraceMessage(int id, string subject, string userId);

        /// <summary>
        /// Text plus arguments, left to the implementation to combine.
        /// </summary>
        void SendRequestWithUserRegistrationInfoTraceMessage(string info, params object[] formatParams);

        void SendRequestWithUserRegistrationEndTraceMessage(bool result);

        #endregion

        #region CompareDistinguishedName

        /// <summary>
        /// Receives the subject name components from the request and from the authority so both
        /// sides of the comparison appear in the trace.
        /// </summary>
        void CompareDistinguishedNameStartTraceMessage(
            ICollection<SubjectNameComponent> fromRequest,
            ICollection<SubjectNameComponent> fromCa);

        /// <summary>
        /// Text plus arguments for reporting intermediate comparison steps.
        /// </summary>
        void CompareDistinguishedNameInfoTraceMessage(string info, params object[] formatParams);

        void CompareDistinguishedNameEndTraceMessage(bool result);

        #endregion

        #region CheckDistinguishNameTraceMessage

        /// <summary>
        /// The distinguished name is passed as one string rather than as components.
        /// </summary>
        void CheckDistinguishNameStartTraceMessage(string dn);

        /// <summary>
        /// Text plus arguments, as in the comparison info method.
        /// </summary>
        void CheckDistinguishNameInfoTraceMessage(string info, params object[] formatParams);

        void CheckDistinguishNameEndTraceMessage(bool result);

        #endregion

        #region SubmitFirstRequestTraceMessage

        /// <summary>
        /// Traces the first request submitted for a user.
        /// </summary>
        void SubmitFirstRequestStartTraceMessage(int id, string subject, string userId);

        void SubmitFirstRequestInfoTraceMessage(string info, params object[] formatParams);

        /// <summary>
        /// Ends with the resulting request status instead of a bool.
        /// </summary>
        void SubmitFirstRequestEndTraceMessage(DSSRequestStatusEnum status);

        #endregion

        #region Install

        /// <summary>
        /// Начало трассировки установки сертификата.
        /// </summary>
        /// <param name="id">ID запроса.</param>
        /// <param name="subject">Тема запроса.</param>
        /// <param name="userId">Идентификатор профиля пользователя.</param>
        /// <param name="cert">Полученный сертификат.</param>
        /// <param name="ca15CertId">Идентификатор сертификата УЦ 1.5</param>
        void InstallStartTraceMessage(int id, string subject, string userId, X509Certificate2 cert, string ca15CertId);

        /// <summary>
        /// Plain string info, without format arguments.
        /// </summary>
        void InstallInfoTraceMessage(string info);

        /// <summary>
        /// Окончание трассировки установки сертификата
        /// </summary>
        void InstallEndTraceMessage(bool result);

        #endregion

        #region Revoke

        /// <summary>
        /// Receives the Base64 certificate, the revocation reason and free-text comments.
        /// </summary>
        void RevokeCertificateStartTraceMessage(
            string certificateBase64,
            CertRevokeReasonEnum reason,
            string comments);

        /// <summary>
        /// Plain string info for the revocation steps.
        /// </summary>
        void RevokeCertificateInfoTraceMessage(string info);

        void RevokeCertificateEndTraceMessage(bool result);

        #endregion

        #region Hold

        /// <summary>
        /// Hold also traces the date on which the certificate is to be unheld.
        /// </summary>
        void HoldCertificateStartTraceMessage(string certificateBase64, DateTime unholdDate, string comments);

        void HoldCertificateInfoTraceMessage(string info);

        void HoldCertificateEndTraceMessage(bool result);

        #endregion

        #region Unhold

        /// <summary>
        /// Unhold takes only the certificate and comments, with no date.
        /// </summary>
        void UnholdCertificateStartTraceMessage(string certificateBase64, string comments);

        void UnholdCertificateInfoTraceMessage(string info);

        /// <summary>
        /// Passing false marks that the unhold did not complete.
        /// </summary>
        void UnholdCertificateEndTraceMessage(bool result);

        #endregion

        #region GenerateRevokeRequest

        /// <summary>
        /// Трассировка старта генерации запроса на отзыв.
        /// </summary>
        void GenerateRevokeRequestStartTraceMessage(
            string serialNumber,
            CertRevokeReasonEnum revocationReason,
            string revocationComments,
            bool hold);

        /// <summary>
        /// Трассировка завершения генерации запроса на отзыв
        /// </summary>
        void GenerateRevokeRequestEndTraceMessage(string base64Request);

        #endregion

        #region GetAcceptRevokeRequest

        /// <summary>
        /// Трассировка начала генерации подписанного запроса на одобрение отзыва. 
        /// </summary>
        void GenerateAcceptRevokeRequestStartTraceMessage(string base64Request);

        /// <summary>
        /// Трассировка завершения генерации подписанного запроса на одобрение отзыва.
        /// </summary>
        void GenerateAcceptRevokeRequestEndTraceMessage(string base64SignedRequest);

        #endregion
    }
}
