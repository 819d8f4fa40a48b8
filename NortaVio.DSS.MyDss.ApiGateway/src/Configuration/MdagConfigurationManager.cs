/*
 * Loads the gateway settings through a registry-backed provider and derives the resource
 * identifiers used to look up access tokens. The address properties read and write
 * ConfigurationData, so they need it loaded first. Each service resource URN is built from the
 * first path segment of its base address. MdagResource comes from the application name of a
 * freshly initialised registry manager. The base class drives loading by asking for the provider
 * and an update delegate, which either creates empty settings or deserializes stored ones.
 */
using System;
using NortaVio.DSS.Common.Utils.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Managers;
using System.Collections.Generic;
using NortaVio.DSS.Common.Utils.RegistryManagers;

namespace NortaVio.DSS.MyDss.ApiGateway.Configuration
{
    public class MdagConfigurationManager : InstanceConfigurationManager<MdagConfiguration>
    {
        /// <summary>
        /// Set only by the display-name constructor and passed to the registry manager in
        /// MdagResource.
        /// </summary>
        private string displayName;
        private const int ConfigurationVersion = 1;

        private readonly RegistryConfigurationProvider<MdagRegistryManager> cfgProvider;

        public MdagConfigurationManager(string displayName, bool validateExisting)
            : base(validateExisting)
        {
            // This constructor finds settings by display name; the other finds them by site id and
            // application name.
            cfgProvider = new RegistryConfigurationProvider<MdagRegistryManager>(displayName, ServiceConfigurationType.MDAG);
            this.displayName = displayName;
        }

        public MdagConfigurationManager(string siteId, string applicationName, bool validateValuesOnly = false)
            : base(validateValuesOnly)
        {
            cfgProvider = new RegistryConfigurationProvider<MdagRegistryManager>(siteId, applicationName, ServiceConfigurationType.MDAG);
        }

        public string ClientId { get => ConfigurationData.ClientId; set => ConfigurationData.ClientId = value; }

        public string ClientSecret { get => ConfigurationData.ClientSecret; set => ConfigurationData.ClientSecret = value; }

        public string IdpBaseAddress { get => ConfigurationData.IdpBaseAddress; set => ConfigurationData.IdpBaseAddress = value; }

        public string SignServerBaseAddress { get => ConfigurationData.SignServerBaseAddress; set => ConfigurationData.SignServerBaseAddress = value; }

        public string DocumentStoreBaseAddress { get => ConfigurationData.DocumentStoreBaseAddress; set => ConfigurationData.DocumentStoreBaseAddress = value; }

        public string AnalyticsBaseAddress { get => ConfigurationData.AnalyticsBaseAddress; set => ConfigurationData.AnalyticsBaseAddress = value; }

        public string IdpResource
        {
            get
            {
                if (string.IsNullOrEmpty(IdpBaseAddress))
                    return string.Empty;

                // Segments[1] is the first path segment as written, with any trailing slash: path
                // /idp gives "urn:nortavio:dss:usms:idp", while /idp/ gives
                // "urn:nortavio:dss:usms:idp/". An address with no path segment makes the index
                // throw, and one that is not an absolute URI makes the Uri constructor throw.
                return $"urn:nortavio:dss:usms:{(new Uri(IdpBaseAddress).Segments[1])}";
            }
        }

        /// <summary>
        /// The sign server, document store and analytics resources follow the same segment rule,
        /// each with its own prefix.
        /// </summary>
        public string SignServerResource
        {
            get
            {
                if (string.IsNullOrEmpty(SignServerBaseAddress))
                    return string.Empty;

                return $"urn:nortavio:dss:signserver:{(new Uri(SignServerBaseAddress).Segments[1])}";
            }
        }

        public string DocumentStoreResource
        {
            get
            {
                if (string.IsNullOrEmpty(DocumentStoreBaseAddress))
                    return string.Empty;

                return $"urn:nortavio:dss:documentstore:{(new Uri(DocumentStoreBaseAddress).Segments[1])}";
            }
        }

        public string AnalyticsResource
        {
            get
            {
                if (string.IsNullOrEmpty(AnalyticsBaseAddress))
                    return string.Empty;

                return $"urn:nortavio:dss:analytics:{(new Uri(AnalyticsBaseAddress).Segments[1])}";
            }
        }

        public string MdagResource
        {
            get
            {
                // Any failure while initialising the registry manager yields an empty string
                // instead of an exception.
                try
                {
                    var manager = new MdagRegistryManager();
                    manager.Init(displayName);

                    return $"urn:nortavio:dss:mdag:{manager.ApplicationName}";
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// A new list is built on each read; an unset address contributes an empty string rather
        /// than being left out.
        /// </summary>
        public IList<string> AvailableResourceServers => new List<string>
        {
            IdpResource,
            SignServerResource,
            DocumentStoreResource,
            AnalyticsResource
        };

        /// <summary>
        /// The base class compares this version with the stored one when building the update
        /// delegate.
        /// </summary>
        protected override int CurrentVersion => ConfigurationVersion;

        protected override IConfigurationProvider GetConfigurationProvider()
        {
            return cfgProvider;
        }

        /// <summary>
        /// Both version numbers are ignored; the same delegate serves any version pair.
        /// </summary>
        protected override UpdateDataDelegate BuildUpdateDelegate(int startVersion, int currVersion)
        {
            return this.UpdateData;
        }

        protected void UpdateData()
        {
            // A new configuration starts from an empty object with defaults applied; otherwise the
            // stored data is deserialized.
            if (Configuration.IsNew)
            {
                ConfigurationData = new MdagConfiguration()
                {
                };
                ConfigurationData.SetDefaultValues();
            }
            else
                ConfigurationData = DeserializeData();
        }
    }
}
