using NortaVio.DSS.Common.Utils;
using NortaVio.DSS.Common.Utils.Configuration;
using NortaVio.DSS.Common.Utils.RegistryManagers;
using NortaVio.DSS.Common.Utils.RegistryManagers.Exceptions;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Properties;
using System;
using System.Collections.Generic;

namespace NortaVio.DSS.MyDss.ApiGateway.Managers
{
    /// <summary>
    /// Менеджер управления экземпляром службы.
    /// </summary>
    public class MdagInstanceManager : InstanceManagerBase
    {
        #region protected members

        /// <summary>
        /// Тип продукта (линейка DSS).
        /// </summary>
        protected override MsiManager.ProductType ProductType
        {
            get
            {
                return MsiManager.ProductType.MyDssApiGateway;
            }
        }

        protected string identifier = string.Empty;

        #endregion

        #region public members

        public MdagInstanceManager(string siteName, string appName, string displayName)
            : base(siteName, appName, displayName)
        {
        }

        /// <summary>
        /// Создает новый экземпляр <see cref="MdagInstanceManager"/>.
        /// </summary>
        /// <param name="siteId">Идентификатор сайта, в котором создается приложение.</param>
        /// <param name="appName">Имя приложения.</param>
        public MdagInstanceManager(int siteId, string appName)
            : base(siteId, appName)
        { }

        /// <summary>
        /// Добавляет экземпляр.
        /// </summary>
        /// <remarks>
        /// Данный метод добавляет соответствующую запись в реестр, 
        /// создает виртуальный каталог для приложения, создает конфигурацию приложения.
        /// В случае возникновения ошибки на любом из этих этапов, выполняет откат: удаляет созданные из реестра записи, 
        /// удаляет виртуальный каталог, удаляет созданную конфигурацию из реестра.
        /// </remarks>
        public override void AddInstance()
        {
            // If an exception leaves the block while EnableRollback is still set, the steps
            // attached or pushed to transMgr are expected to be undone.
            using (DSSTransactionManager transMgr = new DSSTransactionManager())
            {

                // The IIS step must run first because it sets SiteId, which the registry
                // identifier is built from.
                AddAppToIIS(transMgr);
                AddRegistryInfo(transMgr);
                // SetConfiguration is not registered with transMgr, so a later failure does not
                // undo the saved configuration.
                SetConfiguration();


                var mgr = new EventSourceManager(Resources.EventSourceName);
                // The event source is registered once and then shared by all instances;
                // RemoveInstance removes it only when no instances are left.
                if (!mgr.IsRegistered)
                {
                    mgr.Attach(transMgr);
                    var msiMgr = new MsiManager(ProductType);
                    // For example, an install directory of C:\Prog\ gives
                    // C:\Prog\MyDssApiGateway\bin\ followed by the DLL name.
                    var evSourceFullPath = string.Format(@"{0}{1}\bin\{2}", msiMgr.InstallDirectory, ProductType, Resources.EventSourceDllName);
                    mgr.Deploy(Resources.MdagEventSourceGuid, evSourceFullPath);
                }

                // Reached only when every step succeeded, so the rollback is turned off before the
                // manager is disposed.
                transMgr.EnableRollback = false;
            }
        }
        /// <summary>
        /// Удаляет экземпляр.
        /// </summary>
        /// <remarks>
        /// Данный метод удаляет запись из реестра, очищает конфигурацию приложения в БД,
        /// а также удаляет виртуальный каталог приложения.
        /// </remarks>
        public override void RemoveInstance()
        {
            // папка с файлами продукта
            string installDir = string.Empty;

            // Each removal step catches and records its own errors, so a failure in one step still
            // lets the next ones run.
            try
            {
                // получение пути к папке с файлами продукта
                installDir = new MsiManager(MsiManager.ProductType.MyDssApiGateway).InstallDirectory;

                // удаляем приложение из IIS
                MdagIISManager iis = new MdagIISManager(this.SiteId, installDir, this.ApplicationName);
                iis.Delete();

            }
            catch (Exception eIIS) { AppendErrorMessage(eIIS); }

            try
            {
                //удаляем запись из реестра
                this.identifier = string.Format("{0}/{1}", this.SiteId, this.ApplicationName);

                DssRegistryManager.RemoveInstance(this.identifier, DssApplicationType.MyDssApiGateway);
            }
            catch (Exception ex) { AppendErrorMessage(ex); }

            try
            {
                // перенесено после iis.delete(), так как если нет более прав, то happy flow успешно проходит
                if (DssRegistryManager.GetInstanceCount(DssApplicationType.MyDssApiGateway) == 0)
                {
                    var mgr = new EventSourceManager(Resources.EventSourceName);
                    mgr.Remove();
                }
            }
            catch (Exception ex)
            {
                AppendErrorMessage("Ошибка при удалении провайдера событий", ex);
            }
        }

        /// <summary>
        /// Обновляет экземпляр.
        /// </summary>
        public override void UpdateInstance()
        {
            // получаем конфигурацию; перезаписываем её
            MdagConfigurationManager cfgMgr = new MdagConfigurationManager(base.DisplayName, true);

            // запись
            try
            {
                if (!cfgMgr.UpdateConfiguration())
                {
                    foreach (Exception exc in cfgMgr.Errors)
                    {
                        AppendErrorMessage("Не удалось обновить конфигурацию.", exc);
                    }
                }
            }
            catch (Exception firstException)
            {
                AppendErrorMessage("Не удалось обновить конфигурацию.", firstException);
            }

            // загрузка
            cfgMgr = new MdagConfigurationManager(base.DisplayName, true);

            // A failed load is recorded as an error, but the IIS update below still runs.
            if (!cfgMgr.LoadConfiguration())
            {
                AppendErrorMessage("Не удалось загрузить обновлённую конфигурацию",
                    new InvalidOperationException(cfgMgr.AggregatedErrorMessage));
            }

            var iis = new MdagIISManager(base.SiteName, base.ApplicationName);
            iis.Update(cfgMgr);
        }

        #endregion

        /// <summary>
        /// Добавляет приложение в IIS.
        /// </summary>
        /// <param name="transMgr">Менеджер транзакции.</param>
        protected void AddAppToIIS(DSSTransactionManager transMgr)
        {
            try
            {
                // папка с файлами продукта
                string installDir = string.Empty;

                // получение пути к папке с файлами продукта
                installDir = new MsiManager(MsiManager.ProductType.MyDssApiGateway).InstallDirectory;

                // создаём приложение в IIS
                MdagIISManager iis = new MdagIISManager(SiteName, installDir, ApplicationName);
                // SiteId must be set before AddRegistryInfo builds the identifier from it.
                base.SiteId = iis.WebSiteID;
                iis.Attach(transMgr);
                iis.Create();
            }
            catch (Exception ex)
            {
                throw new InstanceManagerException(Resources.ErrMsgCreateWebAppFailed, ex);
            }
        }

        /// <summary>
        /// Добавляет запись в реестр.
        /// </summary>
        /// <param name="transMgr">Менеджер транзакции.</param>
        protected void AddRegistryInfo(DSSTransactionManager transMgr)
        {
            try
            {
                this.identifier = string.Format("{0}/{1}", this.SiteId, this.ApplicationName);

                // добавляем запись в реестр
                MdagRegistryManager.AddInstance(this.identifier, base.DisplayName, DssApplicationType.MyDssApiGateway);
                // задаём в трансакционном менеджере команду удаления записи из реестра
                transMgr.Push(RemoveRegistryInstance);
            }
            catch (Exception ex)
            {
                throw new InstanceManagerException(Resources.ErrMsgCreateRegistryKeyFailed, ex);
            }
        }

        /// <summary>
        /// Удаляет запись об экземпляре продукта из реестра.
        /// </summary>
        private void RemoveRegistryInstance()
        {
            DssRegistryManager.RemoveInstance(identifier, DssApplicationType.MyDssApiGateway);
        }

        private void SetConfiguration()
        {
            MdagConfigurationManager mdagConfig = new MdagConfigurationManager(base.DisplayName, true);
            // The load result is ignored; the save that follows decides whether this step
            // succeeds.
            mdagConfig.LoadConfiguration();

            if (!mdagConfig.SaveConfiguration())
            {
                throw new ConfigurationManagerException(mdagConfig.AggregatedErrorMessage,
                    "Ошибка создания базовой конфигурации.");
            }
        }
    }
}
