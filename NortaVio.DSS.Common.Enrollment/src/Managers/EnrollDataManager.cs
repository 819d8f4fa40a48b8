/*
 * Keeps an in-memory snapshot of certificate authority modules read from an authority store, and
 * changes those modules through the store. Each change goes to the store first, and then
 * InitEnrollDescriptions rebuilds the snapshot, so EnrollDescriptions and the indexer match the
 * store afterwards. Create and SetSettings write module settings through
 * EnrollConfigurationManager before the store is touched. When a transaction manager is attached,
 * Create pushes callbacks to it that delete the new record and rebuild the snapshot. Disposing
 * this object also disposes the store.
 */
namespace NortaVio.DSS.Common.Enrollment.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NortaVio.DSS.Common.Enrollment.Entities;
    using NortaVio.DSS.Common.Enrollment.Enums;
    using NortaVio.DSS.Common.Enrollment.Interfaces;
    using NortaVio.DSS.Common.Enrollment.Data;
    using NortaVio.DSS.Common.Utils;

    public class EnrollDataManager : ITransactions, IDisposable
    {
        /// <summary>
        /// Set by Dispose so the store is disposed at most once.
        /// </summary>
        private bool disposed = false;
        private readonly IDssAuthorityStore authorityStore = null;
        /// <summary>
        /// Stays null until Attach receives a non-null manager; while it is null, Create pushes no
        /// callbacks.
        /// </summary>
        private DSSTransactionManager transactionMgr = null;

        /// <summary>
        /// Filled once in the constructor from the store's authority types and never refreshed
        /// afterwards.
        /// </summary>
        public IReadOnlyList<EnrollTypeDescription> EnrollTypes { get; }

        /// <summary>
        /// Replaced as a whole list by InitEnrollDescriptions, never edited in place; the
        /// constructor overwrites this empty initial value.
        /// </summary>
        public IReadOnlyList<EnrollDescription> EnrollDescriptions { get; private set; } = new List<EnrollDescription>();
        
        public EnrollDescription this[int id]
        {
            // First throws InvalidOperationException when no snapshot entry has the given id.
            get { return EnrollDescriptions.First(x => x.Id.Equals(id)); }
        }

        public EnrollDataManager(IDssAuthorityStore authorityStore)
        {
            this.authorityStore = authorityStore ?? throw new ArgumentNullException(nameof(authorityStore));

            List<EnrollTypeDescription> types = new List<EnrollTypeDescription>();
            foreach (CAType type in authorityStore.AuthorityTypes.ToList())
            {
                types.Add(new EnrollTypeDescription(type));
            }
            this.EnrollTypes = types.AsReadOnly();

            // Runs after authorityStore is assigned, because the rebuild reads from it.
            InitEnrollDescriptions();
        }

        /// <summary>
        /// Создание нового модуля УЦ
        /// </summary>
        /// <param name="settings">Параметры модуля</param>
        /// <param name="typeDescription">Тип модуля</param>
        public EnrollDescription Create(IDictionary<EnrollParam, string> settings, EnrollTypeDescription typeDescription)
        {
            var ca = new CertificateAuthority();
            var cfgMgr = new EnrollConfigurationManager(ca, true);
            // Configuration must load before the new settings are assigned and saved; either
            // failure throws before the store is touched.
            if (!cfgMgr.LoadConfiguration())
                throw new InvalidOperationException(cfgMgr.AggregatedErrorMessage);

            // Copies the caller's dictionary, so later changes the caller makes to it do not reach
            // cfgMgr.
            cfgMgr.Settings = settings.ToDictionary(k => k.Key, v => v.Value);
            if (!cfgMgr.SaveConfiguration())
                throw new InvalidOperationException(cfgMgr.AggregatedErrorMessage);

            ca.CATypeID = typeDescription.Id;
            ca.Enabled = true; // по умолчанию 

            authorityStore.Create(ca);
            // The callback gets ca as p[0] and deletes the record created just above.
            transactionMgr?.Push(DeleteEnrollCallBack, ca);

            // Must come before the lookup below; without the rebuild, First would find no entry
            // with the new id and throw.
            InitEnrollDescriptions();
            transactionMgr?.Push(InitEnrollDescriptions);

            return EnrollDescriptions.First(x => x.Id == ca.ID);
        }

        /// <summary>
        /// Удаление модуля УЦ
        /// </summary>
        /// <param name="id">Идентификатор модуля</param>
        /// <param name="relatedDataValidator">Валидатор связанных данных</param>
        public void Delete(int id, Func<int, bool> relatedDataValidator = null)
        {
            // An unknown id is a silent no-op here, while SetState and SetSettings throw for it.
            var authority = authorityStore.CertificateAuthorities.FirstOrDefault(x => x.ID.Equals(id));
            if (authority == null)
                return;

            // A validator that returns true means related objects exist, and the deletion is
            // refused.
            if (relatedDataValidator != null)
                if (relatedDataValidator(id))
                    throw new InvalidOperationException(
                        $"Модуль УЦ с идентификатором {id} не может быть удалён. " +
                        "С указанным модулем связаны другие объекты такие как сертификаты и запросы.");

            authorityStore.Delete(authority);

            InitEnrollDescriptions();
        }

        public void SetState(int id, bool isEnabled)
        {
            var authority = authorityStore.CertificateAuthorities.FirstOrDefault(x => x.ID.Equals(id));
            if (authority == null)
                throw new InvalidOperationException(string.Format(Resources.ErrMsgEnrollDataNotFoundByID, id));

            // When the state is already the requested one, the store update and the snapshot
            // rebuild are skipped.
            if (authority.Enabled == isEnabled)
                return;

            authority.Enabled = isEnabled;
            authorityStore.Update(authority);

            InitEnrollDescriptions();
        }

        public void SetSettings(int id, IReadOnlyDictionary<EnrollParam, string> settings)
        {
            var authority = authorityStore.CertificateAuthorities.FirstOrDefault(x => x.ID.Equals(id));
            if (authority == null)
                throw new InvalidOperationException(string.Format(Resources.ErrMsgEnrollDataNotFoundByID, id));

            var cfgMgr = new EnrollConfigurationManager(authority, true);
            if (!cfgMgr.LoadConfiguration())
                throw new InvalidOperationException(cfgMgr.AggregatedErrorMessage);

            cfgMgr.Settings = settings.ToDictionary(k => k.Key, v => v.Value);
            if (!cfgMgr.SaveConfiguration())
                throw new InvalidOperationException(cfgMgr.AggregatedErrorMessage);
            
            // The authority record is updated only after the configuration save succeeds.
            authorityStore.Update(authority);

            InitEnrollDescriptions();
        }

        private void DeleteEnrollCallBack(params Object[] p)
        {
            // The `as` cast gives null when p[0] is not a CertificateAuthority.
            authorityStore.Delete(p[0] as CertificateAuthority);
        }

        public void Attach(DSSTransactionManager transMgr)
        {
            // A null manager is ignored and any previously attached manager stays in place.
            if (transMgr == null)
                return;

            transactionMgr = transMgr;
        }

        private void InitEnrollDescriptions()
        {
            List<EnrollDescription> info = new List<EnrollDescription>();

            foreach (CertificateAuthority item in authorityStore.CertificateAuthorities)
            {
                // Each description pairs an authority with the type the store returns for its
                // CATypeID.
                info.Add(new EnrollDescription(item, authorityStore.GetTypeById(item.CATypeID)));
            }
            EnrollDescriptions = info.AsReadOnly();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The store is disposed only when disposing is true, and the flag is set on both paths.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
                return; //// No need to dispose more than once.

            // Освобождение управляемых ресурсов.
            if (disposing) //// Protects from access to managed resources in finalizer.
                authorityStore.Dispose();

            disposed = true;
        }
    }
}
