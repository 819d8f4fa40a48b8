namespace NortaVio.DSS.Common.UserManagementService
{
    /// <summary>
    /// Созданный ключ: EncryptedBlobs - ключи устройства, зашифрованные на транспортный ключ
    /// клиента (PublicKey запроса); Seed - данные kinit.
    /// </summary>
    public class MyDssCreatedKeyInfo
    {
        public string Kid { get; set; }

        public string Uid { get; set; }

        public string UserName { get; set; }

        public string Alias { get; set; }

        public byte[] PublicKey { get; set; }

        public byte[] EncryptedBlobs { get; set; }

        public byte[] Seed { get; set; }

        public long NotBefore { get; set; }

        public long NotAfter { get; set; }

        public string State { get; set; }

        public bool ActivationRequired { get; set; }

        public string ServiceUrl { get; set; }

        public bool NonceRequired { get; set; }
    }
}
