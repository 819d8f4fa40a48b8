/*
 * Keeps one instance's registry record under HKEY_LOCAL_MACHINE in memory. Either Init overload
 * resolves the key path and calls Load. Load opens the key read-only, remembers the path and
 * copies its values into the properties. Save reopens that same path for writing and writes back
 * only Configuration, ConfigurationType, Version and LastModifyDate. Save is therefore usable only
 * after a successful Init. Subclasses supply the ApplicationType used in the lookup and the
 * Validate rules.
 */
using System;
using Microsoft.Win32;
using NortaVio.DSS.Common.Utils.RegistryManagers.Exceptions;

namespace NortaVio.DSS.Common.Utils.RegistryManagers
{
    /// <summary>
    /// Запись одного экземпляра в реестре: его имена, идентификатор и сохранённая конфигурация.
    /// Init находит запись, Save записывает изменённые значения.
    /// </summary>
    public abstract class PlainRegistryManager : DssRegistryManager
    {
        /// <summary>
        /// Set only by Load, after the key has opened. While it is null, Save refuses to run.
        /// </summary>
        private string path;

        public abstract DssApplicationType ApplicationType { get; set; }

        /// <summary>
        /// Проверка значений записи; при validateOnlyValues отсутствующие значения допустимы.
        /// </summary>
        public abstract void Validate(bool validateOnlyValues);

        public string Identifier { get; private set; }

        /// <summary>
        /// Takes the text after the first '/', so "site1/app" gives "app". When there is no '/',
        /// IndexOf returns -1 and the whole Identifier comes back. When Identifier is null, so is
        /// this property.
        /// </summary>
        public string ApplicationName => Identifier?.Substring(Identifier.IndexOf('/') + 1);

        public string InstanceUniqueId { get; private set; }

        public string Configuration { get; set; }

        public string ConfigurationType { get; set; }

        public int Version { get; set; }

        public string LastModifyDate { get; set; }

        /// <summary>
        /// Находит экземпляр по отображаемому имени.
        /// </summary>
        public void Init(string displayName)
        {
            // A null lookup result means no instance has this display name, and the name is
            // reported in the exception.
            Load(FindByDisplayName(displayName, ApplicationType)
                ?? throw new RegistryManagerInvalidDataException($"Экземпляр '{displayName}' не зарегистрирован."));
        }

        /// <summary>
        /// Находит экземпляр по сайту и имени приложения; validate проверяет и значения записи.
        /// </summary>
        public void Init(string siteId, string applicationName, bool validate)
        {
            // The path is built from "siteId/applicationName". A missing key makes Load throw
            // before any validation. Validate(false) then checks the values just loaded.
            Load(InstancePath(siteId + "/" + applicationName, ApplicationType));
            if (validate)
                Validate(false);
        }

        public void Save()
        {
            // The key is opened writable. If it was deleted after Load, OpenSubKey returns null
            // and the exception reports the deletion.
            using (var key = Registry.LocalMachine.OpenSubKey(path ?? throw new InvalidOperationException("Запись экземпляра не загружена."), true)
                ?? throw new RegistryManagerInvalidDataException("Запись экземпляра удалена."))
            {
                // Null properties are written as empty strings, because RegistryKey.SetValue
                // rejects a null value.
                key.SetValue("Configuration", Configuration ?? string.Empty);
                key.SetValue("ConfigurationType", ConfigurationType ?? string.Empty);
                key.SetValue("Version", Version);
                key.SetValue("LastModifyDate", LastModifyDate ?? string.Empty);
            }
        }

        private void Load(string instancePath)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(instancePath))
            {
                // The check comes before path is assigned, so a failed Load leaves any earlier
                // path unchanged.
                if (key == null)
                    throw new RegistryManagerInvalidDataException($"Экземпляр не зарегистрирован: {instancePath}.");
                path = instancePath;
                // A missing value, or one that is not a string, gives null through "as string".
                Identifier = key.GetValue("Identifier") as string;
                InstanceUniqueId = key.GetValue("InstanceUniqueId") as string;
                Configuration = key.GetValue("Configuration") as string;
                ConfigurationType = key.GetValue("ConfigurationType") as string;
                // An absent value defaults to 0. A numeric string also converts, but a non-numeric
                // string throws FormatException.
                Version = Convert.ToInt32(key.GetValue("Version", 0));
                LastModifyDate = key.GetValue("LastModifyDate") as string;
            }
        }
    }
}
