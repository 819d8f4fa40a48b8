using System;

namespace NortaVio.DSS.Common.Enrollment.Interfaces
{
    /// <summary>
    /// Хранилище удостоверяющих центров и их типов, которым владеет менеджер данных модулей УЦ.
    /// </summary>
    public interface IDssAuthorityStore : IAuthorityStore, IAuthorityTypeStore, IDisposable
    {
    }
}
