using NortaVio.DSS.Common.Utils.Logging;
using NortaVio.DSS.Common.Utils.Middleware;
using System.Runtime.Remoting.Contexts;
using System.Security.Principal;

namespace NortaVio.DSS.MyDss.ApiGateway.Diagnostics.Interfaces
{
    /// <summary>
    /// Интерфейс объекта Логгера
    /// </summary>
    public interface IDevicesLogger : ILogger
    {
        /// <summary>
        /// Извлечение всех устройств
        /// </summary>
        void GetAllDevicesStart();

        /// <summary>
        /// Извлечение всех устройств
        /// </summary>
        void GetAllDevicesStop();
    }
}
