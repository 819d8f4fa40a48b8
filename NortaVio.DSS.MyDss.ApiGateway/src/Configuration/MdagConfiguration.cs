/*
 * Serializable gateway settings: client credentials and the base addresses of the IdP, sign
 * server, document store and analytics service. The data contract fixes member order and marks
 * every member required. Validate checks only the four base addresses.
 */
using System;
using System.Runtime.Serialization;
using NortaVio.DSS.Common.Utils.Configuration;

namespace NortaVio.DSS.MyDss.ApiGateway.Configuration
{
    [DataContract(Namespace = "http://dss.example/services/configuration/2015/01/")]
    public class MdagConfiguration : IConfigurationObject
    {
        [DataMember(Order = 1, IsRequired = true)]
        public string ClientId { get; set; }

        [DataMember(Order = 2, IsRequired = true)]
        public string ClientSecret { get; set; }

        [DataMember(Order = 3, IsRequired = true)]
        public string IdpBaseAddress { get; set; }

        [DataMember(Order = 4, IsRequired = true)]
        public string SignServerBaseAddress { get; set; }

        [DataMember(Order = 5, IsRequired = true)]
        public string DocumentStoreBaseAddress { get; set; }

        [DataMember(Order = 6, IsRequired = true)]
        public string AnalyticsBaseAddress { get; set; }

        /// <summary>
        /// Every check is combined with !validateExisting, so passing true skips all of them. With
        /// false, each address in turn must be non-empty and parse as an absolute URI, and the
        /// first failure throws.
        /// </summary>
        public void Validate(bool validateExisting)
        {
            // The empty check comes first so that a missing value gets its own message; TryCreate
            // would reject it as well.
            if (string.IsNullOrEmpty(IdpBaseAddress) && !validateExisting)
                throw new InvalidOperationException("The `IdpBaseAddress` is empty.");

            if (!Uri.TryCreate(IdpBaseAddress, UriKind.Absolute, out _) && !validateExisting)
                throw new InvalidOperationException("The `IdpBaseAddress` is not a valid URI.");

            if (string.IsNullOrEmpty(SignServerBaseAddress) && !validateExisting)
                throw new InvalidOperationException("The `SignServerBaseAddress` is empty.");

            if (!Uri.TryCreate(SignServerBaseAddress, UriKind.Absolute, out _) && !validateExisting)
                throw new InvalidOperationException("The `SignServerBaseAddress` is not a valid URI.");

            if (string.IsNullOrEmpty(DocumentStoreBaseAddress) && !validateExisting)
                throw new InvalidOperationException("The `DocumentStoreBaseAddress` is empty.");

            if (!Uri.TryCreate(DocumentStoreBaseAddress, UriKind.Absolute, out _) && !validateExisting)
                throw new InvalidOperationException("The `DocumentStoreBaseAddress` is not a valid URI.");

            if (string.IsNullOrEmpty(AnalyticsBaseAddress) && !validateExisting)
                throw new InvalidOperationException("The `AnalyticsBaseAddress` is empty.");

            if (!Uri.TryCreate(AnalyticsBaseAddress, UriKind.Absolute, out _) && !validateExisting)
                throw new InvalidOperationException("The `AnalyticsBaseAddress` is not a valid URI.");
        }

        /// <summary>
        /// Does nothing; UpdateData still calls it on each new configuration.
        /// </summary>
        public void SetDefaultValues()
        {
        }
    }
}
