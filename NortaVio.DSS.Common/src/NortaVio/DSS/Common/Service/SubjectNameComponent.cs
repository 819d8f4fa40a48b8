namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Компонент имени субъекта сертификата (RDN): OID и значение.
    /// </summary>
    public class SubjectNameComponent
    {
        public string OID { get; set; }

        public string Value { get; set; }
    }
}
