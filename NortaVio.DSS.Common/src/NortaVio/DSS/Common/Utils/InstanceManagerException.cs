/*
 * Exception for a failed instance install, update or removal.
 */
using System;

namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Ошибка установки, обновления или удаления экземпляра.
    /// </summary>
    public class InstanceManagerException : Exception
    {
        public InstanceManagerException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException.
        /// </summary>
        public InstanceManagerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
