using System.Collections.Generic;
using NortaVio.DSS.Common.Service;

namespace NortaVio.DSS.SignatureServer.Managers.DSSEnroll
{
    /// <summary>
    /// Полная политика УЦ, которую возвращает модуль: к политике сервера добавлена политика имён.
    /// </summary>
    public class DSSCAPolicy : DSSRestCAPolicy
    {
        public List<SubjectNameComponent> NamePolicy { get; set; }
    }
}
