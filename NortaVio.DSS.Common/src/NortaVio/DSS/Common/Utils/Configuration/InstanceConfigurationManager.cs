using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace NortaVio.DSS.Common.Utils.Configuration
{
    /// <summary>
    /// Базовый менеджер конфигурации экземпляра: читает и сохраняет объект конфигурации как
    /// DataContract XML через поставщика, приводя старые версии к текущей. Ошибки операций
    /// собираются в Errors, а методы возвращают false.
    /// </summary>
    public abstract class InstanceConfigurationManager<T> where T : class, IConfigurationObject
    {
        private readonly bool validateExisting;

        protected InstanceConfigurationManager(bool validateExisting)
        {
            this.validateExisting = validateExisting;
        }

        /// <summary>
        /// Текущая версия формата данных.
        /// </summary>
        protected abstract int CurrentVersion { get; }

        protected abstract IConfigurationProvider GetConfigurationProvider();

        /// <summary>
        /// Возвращает шаг, приводящий данные версии startVersion к версии currVersion.
        /// </summary>
        protected abstract UpdateDataDelegate BuildUpdateDelegate(int startVersion, int currVersion);

        /// <summary>
        /// Сохранённая конфигурация, прочитанная последней загрузкой.
        /// </summary>
        protected ConfigurationInfo Configuration { get; private set; }

        /// <summary>
        /// Объект конфигурации.
        /// </summary>
        protected T ConfigurationData { get; set; }

        public IList<Exception> Errors { get; } = new List<Exception>();

        public string AggregatedErrorMessage => string.Join(Environment.NewLine, Errors.Select(e => e.Message));

        /// <summary>
        /// Загружает конфигурацию: новую (из значений по умолчанию) или сохранённую, приводя её
        /// к текущей версии, и проверяет значения.
        /// </summary>
        public bool LoadConfiguration()
        {
            return Run(() =>
            {
                ReadConfiguration();
                if (Configuration.IsNew || Configuration.Version != CurrentVersion)
                    BuildUpdateDelegate(Configuration.Version, CurrentVersion)();
                else
                    ConfigurationData = DeserializeData();
                ConfigurationData.Validate(validateExisting);
            });
        }

        /// <summary>
        /// Проверяет и сохраняет ConfigurationData в текущей версии.
        /// </summary>
        public bool SaveConfiguration()
        {
            return Run(() =>
            {
                if (ConfigurationData == null)
                    throw new InvalidOperationException("Конфигурация не загружена.");
                ConfigurationData.Validate(validateExisting);

                var serializer = new DataContractSerializer(typeof(T));
                var builder = new StringBuilder();
                using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    serializer.WriteObject(writer, ConfigurationData);

                Configuration = new ConfigurationInfo { IsNew = false, Version = CurrentVersion, Data = builder.ToString() };
                GetConfigurationProvider().Write(Configuration);
            });
        }

        /// <summary>
        /// Приводит сохранённую конфигурацию к текущей версии и сохраняет её.
        /// </summary>
        public bool UpdateConfiguration()
        {
            if (!Run(() =>
            {
                ReadConfiguration();
                BuildUpdateDelegate(Configuration.Version, CurrentVersion)();
            }))
                return false;

            return SaveConfiguration();
        }

        /// <summary>
        /// Читает ConfigurationData из сохранённых данных.
        /// </summary>
        protected T DeserializeData()
        {
            if (string.IsNullOrEmpty(Configuration?.Data))
                throw new InvalidOperationException("Сохранённая конфигурация пуста.");

            var serializer = new DataContractSerializer(typeof(T));
            using (var reader = XmlReader.Create(new StringReader(Configuration.Data)))
                return (T)serializer.ReadObject(reader);
        }

        private void ReadConfiguration()
        {
            Configuration = GetConfigurationProvider().Read() ?? new ConfigurationInfo { IsNew = true };
        }

        private bool Run(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                Errors.Add(ex);
                return false;
            }
        }
    }
}
