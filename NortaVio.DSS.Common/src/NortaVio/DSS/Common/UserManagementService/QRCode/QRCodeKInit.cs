namespace NortaVio.DSS.Common.UserManagementService.QRCode
{
    /// <summary>
    /// Данные QR-кода ключа kinit: key_content - ключ, защищённый кодом активации и kid.
    /// </summary>
    public class QRCodeKInit
    {
        public QRCodeKInitData data { get; set; }
    }

    public class QRCodeKInitData
    {
        public string kid { get; set; }

        public string uid { get; set; }

        public byte[] key_content { get; set; }
    }
}
