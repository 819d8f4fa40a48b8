using System.Linq;
using NortaVio.DSS.Common.Enrollment.Entities;

namespace NortaVio.DSS.Common.Enrollment.Interfaces
{
    /// <summary>
    /// Интерфейс, определяющий работу с хранилищем типов удостоверяющих центров
    /// </summary>
    public interface IAuthorityTypeStore
    {
        /// <summary>
        /// CAType.Name is expected in "TypeName,AssemblyName" form.
        /// </summary>
        IQueryable<CAType> AuthorityTypes { get; }

        CAType GetTypeById(int typeId);
    }
}
