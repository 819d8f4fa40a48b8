namespace NortaVio.DSS.Common.Enrollment.Enums
{
    /// <summary>
    /// ValidationMode is compared with the name text of CertificateValidationMode, so it must hold
    /// the enum name. Order must parse as Int32, or GetPolicy throws.
    /// </summary>
    public enum EnrollParam
    {
        /// <summary>
        /// Url-адрес сервера УЦ
        /// </summary>
        Url = 0,
        /// <summary>
        /// Отображаемое имя УЦ
        /// </summary>
        DisplayName = 1,
        /// <summary>
        /// Подпись ответа оператором УЦ
        /// </summary>
        OperatorThumbprint = 2,
        /// <summary>
        /// Разрешить изменение имени субъекта
        /// </summary>
        SubjectNameChangesEnabled = 3,


        /// <summary>
        /// Имя файла шаблона печати подтверждения успешной регистрации
        /// </summary>
        PrintTemplate = 4,
        /// <summary>
        /// Имя файла шаблона печати подтверждения заявки
        /// </summary>
        ReqPrintTemplate = 5,
        /// <summary>
        /// Имя файла шаблона печати подтверждения заявки на отзыв
        /// </summary>
        RevokeRequestPrintTemplate = 6,


        /// <summary>
        /// Разрешить пользовательский режим
        /// </summary>
        AllowUserMode = 7,
        /// <summary>
        /// Имя папки для пользовательского режима
        /// </summary>
        FolderId = 8,
        /// <summary>
        /// Имя УЦ 
        /// </summary>
        AuthorityName = 9,
        /// <summary>
        /// Режим проверки статуса сертификатов
        /// </summary>
        ValidationMode = 10,
        /// <summary>
        /// Имя конфигурации DN
        /// </summary>
        RdnConfig = 11,
        /// <summary>
        /// Имя конфигурации EKU
        /// </summary>
        TemplatesConfig = 12,
        /// <summary>
        /// Порядок записи
        /// </summary>
        Order = 13,

        /// <summary>
        /// Конфигурация ключевых контейнеров
        /// </summary>
        NortaViovidersConfig = 14,
        /// <summary>
        /// Сертификат будет отображаться в таблице "доступные сертификаты" в пользовательском режиме
        /// </summary>
        ShowInUi = 15,
        /// <summary>
        /// Конфигурация расширений сертификата
        /// </summary>
        ExtensionsConfig = 16,
        /// <summary>
        /// Разрешить выпуск сертификата с любым шаблоном
        /// </summary>
        AllowArbitraryTemplate = 17,
    }
}
