/*
 * Keeps one registry key per instance under one key per application type; AddInstance writes the
 * identifier, the display name and a fresh unique id, and FindByDisplayName scans those keys so
 * display names stay unique within a type.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using NortaVio.DSS.Common.Utils.RegistryManagers.Exceptions;

namespace NortaVio.DSS.Common.Utils.RegistryManagers
{
    /// <summary>
    /// Записи экземпляров продуктов DSS в реестре: HKLM\SOFTWARE\NortaVio\DSS\{тип}\{экземпляр}.
    /// Экземпляр задаётся идентификатором "{SiteId}/{ApplicationName}"; имена разделов реестра не
    /// различают регистр. Под Mono реестр хранится в файлах (MONO_REGISTRY_PATH).
    /// </summary>
    public class DssRegistryManager
    {
        protected const string RootPath = @"SOFTWARE\NortaVio\DSS";

        protected static string TypePath(DssApplicationType type) => RootPath + @"\" + type;

        /// <summary>
        /// For example, identifier 5/MyApp of type MyDssApiGateway maps to
        /// SOFTWARE\NortaVio\DSS\MyDssApiGateway\5_myapp, and identifiers that differ only in case
        /// share one key.
        /// </summary>
        protected static string InstancePath(string identifier, DssApplicationType type)
            => TypePath(type) + @"\" + identifier.Replace('/', '_').ToLowerInvariant();

        /// <summary>
        /// Регистрирует экземпляр с отображаемым именем; имя должно быть свободно.
        /// </summary>
        public static void AddInstance(string identifier, string displayName, DssApplicationType type)
        {
            // Only the display name is checked, ignoring case; a repeated identifier under a new
            // name reopens the existing key and overwrites its values, including the unique id.
            if (FindByDisplayName(displayName, type) != null)
                throw new RegistryManagerInvalidDataException($"Экземпляр с именем '{displayName}' уже зарегистрирован.");

            using (var key = Registry.LocalMachine.CreateSubKey(InstancePath(identifier, type)))
            {
                key.SetValue("Identifier", identifier);
                // A null name is stored as an empty string.
                key.SetValue("DisplayName", displayName ?? string.Empty);
                key.SetValue("InstanceUniqueId", Guid.NewGuid().ToString());
            }
        }

        public static void RemoveInstance(string identifier, DssApplicationType type)
        {
            // Passing false makes removing an absent instance a no-op.
            Registry.LocalMachine.DeleteSubKeyTree(InstancePath(identifier, type), false);
        }

        public static int GetInstanceCount(DssApplicationType type)
        {
            // Counts every subkey under the type key, or returns 0 when that key does not exist
            // yet.
            using (var key = Registry.LocalMachine.OpenSubKey(TypePath(type)))
                return key?.SubKeyCount ?? 0;
        }

        /// <summary>
        /// Путь записи экземпляра с этим отображаемым именем или null.
        /// </summary>
        protected static string FindByDisplayName(string displayName, DssApplicationType type)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(TypePath(type)))
            {
                if (key == null)
                    return null;
                return key.GetSubKeyNames()
                    .Select(name => TypePath(type) + @"\" + name)
                    .FirstOrDefault(path =>
                    {
                        // A key removed between listing and opening yields null here, which
                        // matches only a null display name.
                        using (var instance = Registry.LocalMachine.OpenSubKey(path))
                            return string.Equals(instance?.GetValue("DisplayName") as string, displayName, StringComparison.OrdinalIgnoreCase);
                    });
            }
        }
    }
}
