/*
 * Класс, описывающий конфигурацию модуля УЦ, включая применяемые настройки
 *
 */

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NortaVio.DSS.Common.Enrollment.Entities;
using NortaVio.DSS.Common.Enrollment.Enums;
using NortaVio.DSS.Common.Enrollment.Interfaces;
using NortaVio.DSS.Common.Enrollment.Managers;
using NortaVio.DSS.Common.Service;

namespace NortaVio.DSS.Common.Enrollment.Data
{
    /// <summary>
    /// Wraps a CertificateAuthority entity together with its loaded settings, its parsed module
    /// type and, once ApplyCaProperties has run, the CA policy properties.
    /// </summary>
    public class EnrollDescription
    {
        /// <summary>
        /// Ссылка на data entity
        /// </summary>
        private readonly CertificateAuthority entity;

        /// <summary>
        /// Уникальный идентификатор УЦ
        /// </summary>
        public int Id => entity.ID;

        /// <summary>
        /// Включен/Отключен УЦ
        /// </summary>
        public bool IsEnabled
        {
            get => entity.Enabled;
            // Changes the entity object itself, since this class keeps no separate copy of the
            // flag.
            set => entity.Enabled = value;
        }

        /// <summary>
        /// Параметры настройки УЦ
        /// </summary>
        public IReadOnlyDictionary<EnrollParam, string> Settings { get; private set; }

        /// <summary>
        /// Тип УЦ
        /// </summary>
        public EnrollTypeDescription TypeDescription { get; private set; }

        /// <summary>
        /// Политика УЦ
        /// </summary>
        public CaProperties CaProperties { get; private set; }

        /// <summary>
        /// Внутренний конструктор
        /// </summary>
        internal EnrollDescription(CertificateAuthority authority, CAType enrollType)
        {
            if (authority == null)
                throw new ArgumentNullException(nameof(authority));
            if(enrollType == null)
                throw new ArgumentNullException(nameof(enrollType));

            // Settings come from the configuration manager, and a failed load aborts construction
            // with the manager's aggregated error text.
            EnrollConfigurationManager configManager = new EnrollConfigurationManager(authority, true);
            if (!configManager.LoadConfiguration())
                throw new InvalidOperationException(configManager.AggregatedErrorMessage);

            // Settings is still null here, so ApplySettings takes the replace branch even though
            // merge defaults to true.
            ApplySettings(configManager.Settings);

            this.entity = authority;
            // Throws ArgumentException unless CAType.Name splits on commas into exactly two parts,
            // the type name and the assembly name.
            this.TypeDescription = new EnrollTypeDescription(enrollType);
        }

        /// <summary>
        /// With merge, new values win and keys missing from newSettings keep their old values: old
        /// {Url: a, Order: 1} plus new {Url: b} gives {Url: b, Order: 1}.
        /// </summary>
        public void ApplySettings(IDictionary<EnrollParam, string> newSettings, bool merge = true)
        {
            if (newSettings == null)
                throw new ArgumentNullException(nameof(newSettings));

            if (!merge || Settings == null)
            {
                // Wraps the caller's dictionary without copying it, so later changes the caller
                // makes show through Settings.
                Settings = new ReadOnlyDictionary<EnrollParam, string>(newSettings);
            }
            else
            {
                // Starts from a copy of the new values and adds old keys only where absent, so a
                // new value is never overwritten.
                var settings = new Dictionary<EnrollParam, string>(newSettings);

                foreach (var setting in Settings)
                {
                    if (settings.ContainsKey(setting.Key))
                        continue;

                    settings.Add(setting.Key, setting.Value);
                }

                Settings = new ReadOnlyDictionary<EnrollParam, string>(settings);
            }
        }

        internal void ApplyCaProperties(List<SubjectNameComponent> namePolicy, Dictionary<string, List<string>> ekuTemplates)
        {
            // Replaces any earlier CaProperties and throws ArgumentNullException if namePolicy or
            // ekuTemplates is null.
            CaProperties = new CaProperties(namePolicy, ekuTemplates);
        }
    }
}
