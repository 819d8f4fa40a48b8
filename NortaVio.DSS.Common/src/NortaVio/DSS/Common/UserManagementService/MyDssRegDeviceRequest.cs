namespace NortaVio.DSS.Common.UserManagementService
{
    /// <summary>
    /// Регистрация устройства по ключу kinit; PublicKey - транспортный ключ клиента.
    /// </summary>
    public class MyDssRegDeviceRequest
    {
        public string DeviceFingerprint { get; set; }

        public string PushAddress { get; set; }

        public int OsType { get; set; }

        public string OsVersion { get; set; }

        public string DeviceModel { get; set; }

        public string DeviceName { get; set; }

        public string Locale { get; set; }

        public int TimeZoneUTCOffset { get; set; }

        public string AppVersion { get; set; }

        public byte[] PublicKey { get; set; }
    }

    /// <summary>
    /// Самостоятельная регистрация пользователя с устройством.
    /// </summary>
    public class MyDssSelfRegRequest : MyDssRegDeviceRequest
    {
        public string UserName { get; set; }

        public string Alias { get; set; }
    }

    /// <summary>
    /// Добавление устройства пользователю UserIdentifier (вход по QR).
    /// </summary>
    public class MyDssRegNewDeviceRequest : MyDssRegDeviceRequest
    {
        public string UserIdentifier { get; set; }
    }

    /// <summary>
    /// Ответ на регистрацию: созданный ключ.
    /// </summary>
    public class MyDssRegDeviceResponse
    {
        public MyDssCreatedKeyInfo KeyInfo { get; set; }
    }

    /// <summary>
    /// Проверка устройства: HMAC профиля и, если служба его требует, nonce.
    /// </summary>
    public class MyDssVerifyKeyRequest
    {
        public string ProfileHmac { get; set; }

        public string Nonce { get; set; }
    }
}
