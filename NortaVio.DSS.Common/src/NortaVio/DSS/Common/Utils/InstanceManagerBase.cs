using System;
using System.Text;

namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Базовый менеджер экземпляра продукта: установка, обновление и удаление экземпляра.
    /// Ошибки шагов, которые не прерывают операцию, накапливаются в ErrorMessage.
    /// </summary>
    public abstract class InstanceManagerBase
    {
        private readonly StringBuilder errors = new StringBuilder();

        protected InstanceManagerBase()
        {
        }

        protected InstanceManagerBase(string siteName, string appName, string displayName)
        {
            SiteName = siteName;
            ApplicationName = appName;
            DisplayName = displayName;
        }

        protected InstanceManagerBase(int siteId, string appName)
        {
            SiteId = siteId;
            ApplicationName = appName;
        }

        /// <summary>
        /// Тип продукта (линейка DSS).
        /// </summary>
        protected abstract MsiManager.ProductType ProductType { get; }

        public int SiteId { get; protected set; }

        public string SiteName { get; }

        public string ApplicationName { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Накопленные ошибки операции; пусто, если их не было.
        /// </summary>
        public string ErrorMessage => errors.ToString();

        public abstract void AddInstance();

        public abstract void UpdateInstance();

        public abstract void RemoveInstance();

        protected void AppendErrorMessage(Exception ex)
        {
            AppendErrorMessage(null, ex);
        }

        protected void AppendErrorMessage(string message, Exception ex)
        {
            if (!string.IsNullOrEmpty(message))
                errors.Append(message).Append(' ');
            for (var e = ex; e != null; e = e.InnerException)
                errors.Append(e.Message).Append(' ');
            errors.AppendLine();
        }
    }
}
