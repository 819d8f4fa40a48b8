namespace NortaVio.DSS.SignatureServer.Managers.DSSEnroll
{
    /// <summary>
    /// Запрос на отзыв сертификата в модуле УЦ.
    /// </summary>
    public class DSSRevRequest
    {
    }
}
