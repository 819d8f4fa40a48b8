namespace NortaVio.DSS.Common.Cryptography.Native
{
    /// <summary>
    /// Коды возврата функций библиотеки myDssLibWrapper (коды ошибок Windows).
    /// </summary>
    public static class NativeConstants
    {
        public const int ERROR_SUCCESS = 0;
    }
}
