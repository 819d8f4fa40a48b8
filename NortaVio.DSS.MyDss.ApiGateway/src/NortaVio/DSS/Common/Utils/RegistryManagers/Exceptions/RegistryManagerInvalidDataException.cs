using System;

namespace NortaVio.DSS.Common.Utils.RegistryManagers.Exceptions
{
    /// <summary>
    /// Данные экземпляра в реестре неверны или отсутствуют.
    /// </summary>
    public class RegistryManagerInvalidDataException : Exception
    {
        public RegistryManagerInvalidDataException(string message) : base(message)
        {
        }
    }
}
