/*
 * Wraps IIS changes made through ServerManager: the derived class edits the manager passed to it,
 * and this class commits the changes. Only Create registers a rollback step with an attached
 * transaction manager; Update and Delete do not.
 */
using System;
using System.Linq;
using Microsoft.Web.Administration;
using NortaVio.DSS.Common.Utils.Configuration;

namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Приложение продукта в IIS: создание (с откатом через менеджер транзакции), обновление и
    /// удаление. Наследник описывает само приложение.
    /// </summary>
    public abstract class IISManagerBase : ITransactions
    {
        /// <summary>
        /// physicalPath stays null when a constructor without a base path is used.
        /// </summary>
        protected readonly string webSiteName;
        protected readonly string physicalPath;
        protected readonly string appName;
        private DSSTransactionManager transactionMgr;

        protected IISManagerBase(string webSiteName, string basePhysicalPath, string appName)
        {
            this.webSiteName = webSiteName;
            this.physicalPath = basePhysicalPath;
            this.appName = appName;
        }

        /// <summary>
        /// The site id is resolved to its name once, here; a missing id throws
        /// InstanceManagerException before the object exists.
        /// </summary>
        protected IISManagerBase(int webSiteId, string basePhysicalPath, string appName)
            : this(SiteName(webSiteId), basePhysicalPath, appName)
        {
        }

        protected IISManagerBase(string webSiteName, string appName)
            : this(webSiteName, null, appName)
        {
        }

        protected IISManagerBase(int webSiteId, string appName)
            : this(SiteName(webSiteId), null, appName)
        {
        }

        /// <summary>
        /// Пул приложений, в котором работает приложение.
        /// </summary>
        public string ApplicationPoolName { get; set; } = "DefaultAppPool";

        /// <summary>
        /// Идентификатор сайта webSiteName.
        /// </summary>
        public int WebSiteID
        {
            // Each read opens a new ServerManager and looks the site up by name; Site.Id is a long
            // and is narrowed to int.
            get
            {
                using (var srvMgr = new ServerManager())
                    return (int)(srvMgr.Sites[webSiteName]?.Id
                        ?? throw new InstanceManagerException($"Сайт '{webSiteName}' не найден."));
            }
        }

        protected abstract void CreateApplication(ServerManager srvMgr);

        protected abstract void UpdateApplication(ServerManager srvManager);

        protected abstract void DeleteApplication();

        /// <summary>
        /// Null is ignored, and an earlier manager stays attached.
        /// </summary>
        public void Attach(DSSTransactionManager transMgr)
        {
            if (transMgr != null)
                transactionMgr = transMgr;
        }

        /// <summary>
        /// DeleteApplication is pushed only after CommitChanges succeeds, so a failed create leaves
        /// nothing to roll back; unlike the create and update hooks, it takes no ServerManager.
        /// </summary>
        public void Create()
        {
            using (var srvMgr = new ServerManager())
            {
                CreateApplication(srvMgr);
                srvMgr.CommitChanges();
            }
            transactionMgr?.Push(DeleteApplication);
        }

        public void Update<T>(InstanceConfigurationManager<T> configuration) where T : class, IConfigurationObject
        {
            using (var srvMgr = new ServerManager())
            {
                UpdateApplication(srvMgr);
                srvMgr.CommitChanges();
            }
        }

        /// <summary>
        /// Calls the hook directly, outside any transaction.
        /// </summary>
        public void Delete()
        {
            DeleteApplication();
        }

        /// <summary>
        /// Static so the constructor chains can call it before the instance exists.
        /// </summary>
        private static string SiteName(int webSiteId)
        {
            using (var srvMgr = new ServerManager())
                return srvMgr.Sites.FirstOrDefault(s => s.Id == webSiteId)?.Name
                    ?? throw new InstanceManagerException($"Сайт {webSiteId} не найден.");
        }
    }
}
