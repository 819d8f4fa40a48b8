/*
 * Contract for a store of CertificateAuthority records, offering a queryable set, lookup by id,
 * and create, delete and update of a single entity.
 */
using System.Linq;
using NortaVio.DSS.Common.Enrollment.Entities;

namespace NortaVio.DSS.Common.Enrollment.Interfaces
{
    /// <summary>
    /// Интерфейс, определяющий работу с хранилищем удостоверяющих центров
    /// </summary>
    public interface IAuthorityStore
    {
        IQueryable<CertificateAuthority> CertificateAuthorities { get; }

        CertificateAuthority FindById(int id);

        void Create(CertificateAuthority entity);

        void Delete(CertificateAuthority entity);

        void Update(CertificateAuthority entity);
    }
}
