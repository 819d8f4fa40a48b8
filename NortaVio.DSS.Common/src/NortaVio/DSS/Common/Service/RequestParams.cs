namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Параметры запроса на сертификат: ProviderType - криптопровайдер ключа, CustomParam3 -
    /// шаблон (EKU) политики УЦ.
    /// </summary>
    public enum RequestParams
    {
        ProviderType = 0,
        CustomParam3 = 3
    }
}
