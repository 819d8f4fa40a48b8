using NortaVio.DSS.Common.Utils;
using System;
using System.Collections.Generic;

namespace NortaVio.DSS.Operations.Configuration
{
    /// <summary>
    /// Installs, upgrades and removes the instance together with its database; subclasses supply
    /// the database and registration steps.
    /// </summary>
    public abstract class OperationsInstanceManagerBase : InstanceManagerWithDatabase
    {
        protected abstract void ValidateConnection();

        protected abstract void CreateDb(DSSTransactionManager transMgr);

        protected abstract void UpdateDb();

        protected abstract void DropDb();

        protected abstract bool DatabaseExists();

        protected abstract bool IsServiceRegistered();

        protected abstract void RegisterService(DSSTransactionManager transMgr);

        protected abstract void UnregisterService(DSSTransactionManager transMgr);

        protected abstract bool IsLastServiceConnected();

        /// <summary>
        /// Предупреждения, генерируемые при работе с экземпляром.
        /// </summary>
        public IList<string> Warnings { get; } = new List<string>();

        /// <summary>
        /// Сервис содержащий БД, к которой будет вестись подключение.
        /// </summary>
        public string ConnectedService { get; }

        /// <summary>
        /// Тип сервиса содержащего БД, к которой будет вестись подключение.
        /// </summary>
        public string ConnectedServiceType { get; }

        /// <summary>
        /// Информация для подключения к MS SQL базе данных.
        /// </summary>
        public SQLConnectionInfo SqlConnectionInfo { get; }

        /// <summary>
        /// Drops the database on removal even when other services are still registered in it.
        /// </summary>
        public bool ForceDeleteDatabase { get; set; }

        protected OperationsInstanceManagerBase(string connectedServiceName, string connectedServiceType, SQLConnectionInfo sqlConnectionInfo)
        {
            ConnectedService = connectedServiceName ?? throw new ArgumentNullException(nameof(connectedServiceName));
            ConnectedServiceType = connectedServiceType;
            SqlConnectionInfo = sqlConnectionInfo;
        }

        /// <summary>
        /// Create and register are idempotent through the exists checks; EnableRollback is cleared
        /// only after both succeed, so a throw leaves rollback enabled for the transaction
        /// manager's dispose.
        /// </summary>
        public sealed override void AddInstance()
        {
            ValidateConnection();

            using (var transMgr = new DSSTransactionManager())
            {
                if (!DatabaseExists())
                {
                    CreateDb(transMgr);
                }

                if (!IsServiceRegistered())
                {
                    RegisterService(transMgr);
                }

                transMgr.EnableRollback = false;
            }
        }

        public sealed override void UpdateInstance()
        {
            UpdateDb();
        }

        /// <summary>
        /// Forced drop or dropping as the last connected service returns right away without
        /// unregistering; otherwise the service is unregistered and the database stays.
        /// EnableRollback is cleared once the unregistration succeeds, so a throw rolls it back.
        /// </summary>
        public sealed override void RemoveInstance()
        {
            using (var transMgr = new DSSTransactionManager())
            {
                if (ForceDeleteDatabase)
                {
                    DropDb();
                    return;
                }

                if (DropDB)
                {
                    if (IsLastServiceConnected())
                    {
                        DropDb();
                        return;
                    }

                    // Reported through Warnings instead of an exception, so removal still
                    // completes by unregistering.
                    Warnings.Add("База данных не удалена, так как в ней зарегистрированы другие экземпляры, чтобы принудительно удалить базу данных используйте флаг ForceDeleteDb.");
                }

                UnregisterService(transMgr);

                transMgr.EnableRollback = false;
            }
        }
    }
}
