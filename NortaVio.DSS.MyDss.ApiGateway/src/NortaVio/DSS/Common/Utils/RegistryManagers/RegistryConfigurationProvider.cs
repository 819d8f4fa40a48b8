/*
 * Stores an instance's configuration in its registry record by way of a PlainRegistryManager
 * subclass T. The constructor captures which Init overload to call. Open creates a fresh T and
 * runs that Init, so every Read and Write reloads the record from the registry. Read treats a null
 * or empty Configuration as no configuration and returns null. Write stamps the type, version and
 * UTC time, validates, and then saves.
 */
using System;
using NortaVio.DSS.Common.Utils.Configuration;

namespace NortaVio.DSS.Common.Utils.RegistryManagers
{
    /// <summary>
    /// Конфигурация экземпляра в его записи реестра (менеджер записи T).
    /// </summary>
    public class RegistryConfigurationProvider<T> : IConfigurationProvider where T : PlainRegistryManager, new()
    {
        private readonly Action<T> init;
        private readonly ServiceConfigurationType configurationType;

        public RegistryConfigurationProvider(string displayName, ServiceConfigurationType configurationType)
        {
            init = manager => manager.Init(displayName);
            this.configurationType = configurationType;
        }

        public RegistryConfigurationProvider(string siteId, string applicationName, ServiceConfigurationType configurationType)
        {
            // No validation happens at Init here. Write calls Validate itself before Save, and
            // Read never validates.
            init = manager => manager.Init(siteId, applicationName, false);
            this.configurationType = configurationType;
        }

        public ConfigurationInfo Read()
        {
            var manager = Open();
            return string.IsNullOrEmpty(manager.Configuration)
                ? null
                : new ConfigurationInfo { Version = manager.Version, Data = manager.Configuration };
        }

        public void Write(ConfigurationInfo configuration)
        {
            var manager = Open();
            manager.Configuration = configuration.Data;
            manager.ConfigurationType = configurationType.ToString();
            manager.Version = configuration.Version;
            // The round-trip "O" format of a UTC time ends in "Z".
            manager.LastModifyDate = DateTime.UtcNow.ToString("O");
            manager.Validate(false);
            manager.Save();
        }

        private T Open()
        {
            var manager = new T();
            init(manager);
            return manager;
        }
    }
}
