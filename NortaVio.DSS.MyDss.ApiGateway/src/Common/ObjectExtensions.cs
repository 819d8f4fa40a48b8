using System;

namespace NortaVio.DSS.MyDss.ApiGateway.Common
{
    /// <summary>
    /// Passes a value on to the next step, so a result can be built at the end of an object
    /// initializer: <c>new Output { ... }.Then(Succeeded)</c>.
    /// </summary>
    public static class ObjectExtensions
    {
        public static TResult Then<T, TResult>(this T value, Func<T, TResult> next)
        {
            return next(value);
        }
    }
}
