using System.Collections.Generic;
using NortaVio.DSS.Common.Service;

namespace NortaVio.DSS.SignatureServer.Models
{
    /// <summary>
    /// Политика сервера подписи: политики УЦ и шаблоны обработки.
    /// </summary>
    public class DssPolicy
    {
        public IList<DSSRestCAPolicy> CAPolicy { get; set; }

        public IList<ProcessingTemplateInfo> ProcessingTemplates { get; set; }
    }
}
