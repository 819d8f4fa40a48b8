using System;
using System.Threading.Tasks;

namespace NortaVio.DSS.Common.Utils.Rest
{
    /// <summary>
    /// Синхронное выполнение асинхронной операции вне контекста синхронизации вызывающего.
    /// </summary>
    public static class AsyncHelper
    {
        public static T RunSync<T>(Func<Task<T>> func)
        {
            return Task.Run(func).GetAwaiter().GetResult();
        }
    }
}
