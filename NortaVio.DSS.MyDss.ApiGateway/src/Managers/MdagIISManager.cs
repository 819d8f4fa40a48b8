/*
 * Adds and removes the ApiGateway web application under an existing IIS site using
 * Microsoft.Web.Administration. The constructors pass site, path and application data to the base
 * class. CreateApplication works on a ServerManager supplied by the caller and does not call
 * CommitChanges itself. DeleteApplication opens its own ServerManager and commits its changes only
 * when the application exists.
 */
using NortaVio.DSS.Common.Utils;
using System;
using System.Collections.Generic;
using Microsoft.Web.Administration;
using NortaVio.DSS.MyDss.ApiGateway.Properties;

namespace NortaVio.DSS.MyDss.ApiGateway.Managers
{
    /// <summary>
    /// Класс управления IIS myDSS ApiGateway
    /// </summary>
    public class MdagIISManager : IISManagerBase
    {
        /// <summary>
        /// Each constructor only forwards its arguments to the matching base constructor.
        /// </summary>
        public MdagIISManager(string webSiteName, string basePhysicalPath, string appName) :
            base(webSiteName, basePhysicalPath, appName)
        { }

        public MdagIISManager(int webSiteId, string basePhysicalPath, string appName) :
            base(webSiteId, basePhysicalPath, appName)
        { }

        public MdagIISManager(string webSiteName, string appName) : 
            base(webSiteName, appName)
        { }

        public MdagIISManager(int webSiteID, string appName) : 
            base(webSiteID, appName)
        { }

        /// <summary>
        /// Throws InstanceManagerException when no site has the name in webSiteName, before
        /// anything is added.
        /// </summary>
        protected override void CreateApplication(ServerManager srvMgr)
        {
            // проверка существования сайта по имени
            Site myDss = srvMgr.Sites[webSiteName];
            if (myDss == null)
            {
                throw new InstanceManagerException(String.Format(Resources.ErrMsgWebSiteNotFoundByName,
                    webSiteName));
            }

            // создаем Application для web-приложения myDss ApiGateway как для простого MVC приложения
            Application webApp = myDss.Applications.Add(
                                                "/" + appName,
                                                physicalPath + "MyDssApiGateway");
            // The application runs in the pool named by ApplicationPoolName.
            webApp.ApplicationPoolName = ApplicationPoolName;

            // The location path joins site and application names, e.g. site "S" and appName "api"
            // give "S/api".
            string pathToConfig = webSiteName + "/" + appName;

            var config = srvMgr.GetApplicationHostConfiguration();

            // настраиваем параметры SSL для "/mydss/ApiGateway"
            ConfigurationSection sectionSsl = config.GetSection("system.webServer/security/access", pathToConfig);

            // Setting sslFlags to "Ssl" makes IIS require HTTPS for this location only.
            sectionSsl["sslFlags"] = @"Ssl";
        }

        /// <summary>
        /// Intentionally empty, so an update leaves an existing application unchanged.
        /// </summary>
        protected override void UpdateApplication(ServerManager srvManager)
        {
            // обновления отсутствуют
        }

        /// <summary>
        /// Throws InstanceManagerException when the site is missing.
        /// </summary>
        protected override void DeleteApplication()
        {
            using (ServerManager srvMgr = new ServerManager())
            {
                // проверка существования сайта по имени
                Site myDss = srvMgr.Sites[webSiteName];
                if (myDss == null)
                {
                    throw new InstanceManagerException(String.Format(Resources.ErrMsgWebSiteNotFoundByName,
                        webSiteName));
                }
                // Получаем коллекцию вложенных приложений
                var apps = myDss.Applications;
                // находим приложение по его имени
                Application app = apps["/" + appName];
                // When no application exists at "/" + appName, nothing is removed and nothing is
                // committed.
                if (app != null)
                {
                    // Удаляем встроенное приложение
                    Application embApp = myDss.Applications["/" + appName];
                    if (embApp != null)
                    {
                        myDss.Applications.Remove(embApp);
                    }
                    // Удаляем настройки виртуальных каталогов из конфигурационного файла
                    var cfg = srvMgr.GetApplicationHostConfiguration();
                    // Drops the location settings, including sslFlags, that CreateApplication
                    // stored under the same path.
                    cfg.RemoveLocationPath(webSiteName + "/" + appName);
                    // Удаляем само приложение
                    myDss.Applications.Remove(app);

                    // сохраняем изменения в конфигурационном файле IIS
                    srvMgr.CommitChanges();
                }
            }
        }
    }
}
