/*
 * Stores CA module settings as a DataContract-serialized dictionary in the authority entity's
 * Settings text. The manager gives the base class an EntityProvider over that entity. When the
 * update delegate runs, a new configuration gets an empty dictionary and an existing one is
 * deserialized from the stored text. The entity keeps no version of its own, so reads report
 * version 1 and there is no upgrade step between formats.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using NortaVio.DSS.Common.Enrollment.Entities;
using NortaVio.DSS.Common.Enrollment.Enums;
using NortaVio.DSS.Common.Utils.Configuration;

namespace NortaVio.DSS.Common.Enrollment.Managers
{
    /// <summary>
    /// Параметры модуля УЦ в формате DataContract.
    /// </summary>
    [DataContract(Namespace = "http://dss.example/services/configuration/2015/01/")]
    public class EnrollConfiguration : IConfigurationObject
    {
        /// <summary>
        /// Order fixes the element position in the serialized XML. The contract namespace above
        /// must match the stored XML for it to deserialize.
        /// </summary>
        [DataMember(Order = 1)]
        public Dictionary<EnrollParam, string> Settings { get; set; } = new Dictionary<EnrollParam, string>();

        public void Validate(bool validateExisting)
        {
        }

        /// <summary>
        /// The defaults are an empty dictionary, which replaces whatever was there.
        /// </summary>
        public void SetDefaultValues()
        {
            Settings = new Dictionary<EnrollParam, string>();
        }
    }

    /// <summary>
    /// Менеджер конфигурации модуля УЦ: параметры хранятся текстом в CertificateAuthority.Settings.
    /// </summary>
    public class EnrollConfigurationManager : InstanceConfigurationManager<EnrollConfiguration>
    {
        private const int ConfigurationVersion = 1;

        private readonly EntityProvider provider;

        public EnrollConfigurationManager(CertificateAuthority authority, bool validateExisting)
            : base(validateExisting)
        {
            provider = new EntityProvider(authority);
        }

        /// <summary>
        /// Reads and writes go straight to ConfigurationData.Settings; the dictionary is handed
        /// over as is, not copied.
        /// </summary>
        public Dictionary<EnrollParam, string> Settings
        {
            get => ConfigurationData.Settings;
            set => ConfigurationData.Settings = value;
        }

        protected override int CurrentVersion => ConfigurationVersion;

        protected override IConfigurationProvider GetConfigurationProvider() => provider;

        /// <summary>
        /// Neither version argument is consulted. With a single format, updating means either
        /// building defaults for a new configuration or deserializing the stored one.
        /// </summary>
        protected override UpdateDataDelegate BuildUpdateDelegate(int startVersion, int currVersion)
        {
            return () =>
            {
                if (Configuration.IsNew)
                {
                    ConfigurationData = new EnrollConfiguration();
                    ConfigurationData.SetDefaultValues();
                }
                else
                    ConfigurationData = DeserializeData();
            };
        }

        /// <summary>
        /// Сущность хранит только данные; их версия - текущая версия менеджера.
        /// </summary>
        private class EntityProvider : IConfigurationProvider
        {
            private readonly IConfigurableEntity entity;

            public EntityProvider(IConfigurableEntity entity)
            {
                this.entity = entity;
            }

            /// <summary>
            /// A null or empty Settings string counts as never saved and yields null. Otherwise the
            /// text is reported with the current version, since the entity stores none.
            /// </summary>
            public ConfigurationInfo Read()
            {
                return string.IsNullOrEmpty(entity.Settings)
                    ? null
                    : new ConfigurationInfo { Version = ConfigurationVersion, Data = entity.Settings };
            }

            public void Write(ConfigurationInfo configuration)
            {
                // Only Data is kept. The passed Version is dropped and is reconstructed as the
                // current version on the next Read.
                entity.Settings = configuration.Data;
            }
        }
    }
}
