namespace NortaVio.DSS.Common.Service
{
    /// <summary>
    /// Тип удостоверяющего центра.
    /// </summary>
    public enum DSSCAType
    {
        NortaVioCA = 0
    }
}
