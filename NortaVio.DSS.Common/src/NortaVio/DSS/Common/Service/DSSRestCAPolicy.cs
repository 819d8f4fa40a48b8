using System.Collections.Generic;

namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Политика удостоверяющего центра, как её отдаёт сервер подписи.
    /// </summary>
    public class DSSRestCAPolicy
    {
        /// <summary>
        /// Идентификатор модуля УЦ.
        /// </summary>
        public int ID { get; set; }

        public DSSCAType CAType { get; set; }

        /// <summary>
        /// Шаблоны расширенного использования ключа: имя шаблона и его OID.
        /// </summary>
        public Dictionary<string, List<string>> EKUTemplates { get; set; }
    }
}
