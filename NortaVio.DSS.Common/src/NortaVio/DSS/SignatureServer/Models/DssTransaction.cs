namespace NortaVio.DSS.SignatureServer.Models
{
    /// <summary>
    /// Транзакция сервера подписи, в рамках которой выполняется обращение.
    /// </summary>
    public class DssTransaction
    {
        public string Id { get; set; }
    }
}
