/*
 * Интерфейс возможных обращений ССК к УЦ
 */

using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using NortaVio.DSS.Common.Enrollment.Data;
using NortaVio.DSS.Common.Enrollment.Enums;
using NortaVio.DSS.Common.Enrollment.Objects;
using NortaVio.DSS.Common.Service;
using NortaVio.DSS.SignatureServer.Managers.DSSEnroll;

namespace NortaVio.DSS.Common.Enrollment.Interfaces
{
    /// <summary>
    /// The manager creates these through the factory, calls Initialize, and keeps them by
    /// description id.
    /// </summary>
    public interface IDssEnroll
    {        
        /// <summary>
        /// Описание провайдера
        /// </summary>
        EnrollDescription Description { get; }

        /// <summary>
        /// Режим проверки сертификатов
        /// </summary>
        CertificateValidationMode ValidationMode { get; }

        /// <summary>
        /// TestEnroll casts this result to DSSCAPolicy.
        /// </summary>
        DSSRestCAPolicy GetPolicy();

        /// <summary>
        /// Метод AddRequest, создает запрос для УЦ на выдачу сертификата
        /// </summary>
        /// <param name="requestContent"></param>
        /// <returns></returns>
        EnrollResponse SendRequest(string requestContent);

        /// <summary>
        /// Создает запрос для УЦ на выдачу сертификата вместо текущего
        /// </summary>
        /// <param name="requestContent">Параметры новой заявки</param>
        /// <param name="signedClientRequest">
        /// Подписанный CMS-сообщением CSR (в CSR неявно входит идендификатор вместо которого выдаётся новый сертификат).
        /// </param>
        /// <returns></returns>
        EnrollResponse SendRenewRequest(string requestContent, string signedClientRequest = null);

        EnrollResponse GetRequestStatus(string requestRefId, string requestContent, RequestStatus current);

        /// <summary>
        /// Подтверждение заявки или иное изменение состояния.
        /// </summary>
        /// <param name="requestRefId">Id заявки</param>
        /// <param name="requestContent">Содержимое заявки</param>
        /// <param name="current">Ожидаемый текущий статус заявки</param>
        /// <param name="status">Устанавливаемый статус заявки</param>
        /// <returns></returns>
        EnrollResponse SetRequestStatus(string requestRefId, string requestContent, RequestStatus current, RequestStatus status);

        void SetRevRequestStatus(string requestRefId, RequestStatus status);

        EnrollResponse GetCertificateStatus(string certificateRefId, string certificateContent, string requestRefId, CertificateStatus current);

        /// <summary>
        /// Устанавливает статус сертификата
        /// </summary>
        void SetCertificateStatus(string certificateRefId, string certificateContent, CertificateType certificateType, CertificateStatus status);

        List<DSSRevRequest> GetRevokeRequestList(string certificateRefId, string certificateContent);
        DSSRevRequest GetRevokeRequest(string revRequestRefId);

        string GetCertificateContent(string certificateContent);
        string GetRequestContent(string requestContent);
        string GetRevokeRequestContent(DSSRevRequest request);

        /// <summary>
        /// Получить сертификат
        /// </summary>
        /// <param name="requestRefId">идентификатор отправленной заявки</param>
        /// <param name="x509Cert">объект сертификата</param>
        /// <returns></returns>
        EnrollResponse GetCertificate(string requestRefId, X509Certificate2 x509Cert);

        /// <summary>
        /// Выполняет инициализацию колбэк-объекта объектом описания УЦ. Может быть выполнен как при запуске сервиса, так и при изменении конфигурации на ходу. Настройки в параметре объекта перезаписыают настройки описания (если есть совпадения)
        /// </summary>
        /// <param name="description">описатель УЦ из бд для инициациализации</param>
        void Initialize(EnrollDescription description);

        /// <summary>
        /// Клонирует объект
        /// </summary>
        /// <returns>клон объекта</returns>
        IDssEnroll Clone();

        /// <summary>
        /// Устанавливает режим обращения к модулю УЦ
        /// </summary>
        /// <param name="mode">режим администратора/пользователя/заблокированый</param>
        /// <param name="clientCertificate">сертификат пользователя - нужен для проверки в режиме <see cref="EnrollWorkFlowMode.USER_UNREGISTERED"/></param>
        /// <returns></returns>
        IDssEnroll CloneWithWorkFlowMode(EnrollWorkFlowMode mode, X509Certificate2 clientCertificate = null);

        /// <summary>
        /// Клонирует объект и перенастраивает его внутреннее состояние под указанные параметры (чаще всего - только динамические)
        /// </summary>
        /// <param name="parameters">параметры настроенных УЦ (те, которые по ссылке передаются из PolicyManager.GetPolicies)</param>
        /// <returns>настроенный объект провайдера</returns>
        IDssEnroll Reconfigure(IDictionary<EnrollParam, string> parameters);
    }


    /// <summary>
    /// Интерфейс, который должен реализовывать модуль УЦ, если он поддерживает проверку формы регистрации сертификата
    /// </summary>
    public interface IDssEnrollExternalCertificate
    {
        /// <summary>
        /// Метод получения информации o сертификате для формирования формы регистрации сертификата ключа проверки электронной подписи
        /// (для сохранения в УЦ)
        /// </summary>
        /// <param name="certificate">сертификат для проверки введенной информации</param>
        /// <returns>Результат валидации формы регистрации</returns>
        ExternalCertificateInfo GetCertificateInfo(X509Certificate2 certificate);
    }

    /// <summary>
    /// Расширения для IDssEnroll
    /// </summary>
    public static class IDssEnrollExtensions
    {
        /// <summary>
        /// Осуществляет десериализицию в объект Properties из переданной
        /// строки UTF-8, прочитанной из базы данных.
        /// </summary>
        /// <typeparam name="TProperties">Desiarialized type</typeparam>
        /// <param name="enroll">Интерфейс модуля УЦ</param>
        /// <param name="serializedData">Serialized data</param>
        /// <returns>Object</returns>
        public static TProperties DeserializeCaProperties<TProperties>(this IDssEnroll enroll, string serializedData)
        {
            // Конфигурация параметров парсинга данных пользовательского интрефейса администрирования.
            // Сбрасываем условие надежной проверки символов.
            System.Runtime.Serialization.DataContractSerializer parser = new System.Runtime.Serialization.DataContractSerializer(typeof(TProperties));
            // The reader below allows characters that XML 1.0 forbids, because CheckCharacters is
            // off.
            object o = null;

            // Read UTF8 data and parse it to object
            byte[] data = System.Text.Encoding.UTF8.GetBytes(serializedData);
            using (var memoryStream = new System.IO.MemoryStream(data))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.CheckCharacters = false; // Мы доверяем данным администратора УЦ
                using (var xmlReader = XmlReader.Create(memoryStream, settings))
                {
                    o = parser.ReadObject(xmlReader);
                }
            }

            // ReadObject for this type returns a TProperties, so the cast matches for valid input.
            // Malformed data throws inside ReadObject.
            return (TProperties)o;
        }
    }
}
