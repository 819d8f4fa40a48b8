/*
 * Factory helpers that derived managers use to build untyped and typed success and failure
 * results.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Common
{
    public class MdagResultProvider
    {
        public MdagResult UserNotFound(string userId)
        {
            // The message embeds the given id verbatim, so a null id leaves the brackets empty.
            return new MdagResult(MdagErrorCodes.UserNotFound, $"Пользователь с глобальным идентификатором [{userId}] не найден.");
        }

        public MdagResult<T> UserNotFound<T>(string userId)
        {
            return new MdagResult<T>(MdagErrorCodes.UserNotFound, $"Пользователь с глобальным идентификатором [{userId}] не найден.");
        }

        public MdagResult NotValid(MdagErrorCodes errorCode)
        {
            // Passes an empty description, not null, so the result's Error is an empty string
            // rather than the error code.
            return NotValid(errorCode, string.Empty);
        }

        public MdagResult NotValid(MdagErrorCodes errorCode, string errorDescription)
        {
            return new MdagResult(errorCode, errorDescription);
        }

        public MdagResult<T> NotValid<T>(MdagErrorCodes errorCode)
        {
            return this.NotValid<T>(errorCode, string.Empty);
        }

        public MdagResult<T> NotValid<T>(MdagErrorCodes errorCode, string errorDescription)
        {
            return new MdagResult<T>(errorCode, errorDescription);
        }

        public MdagResult Succeeded()
        {
            return new MdagResult(true);
        }

        public MdagResult<T> Succeeded<T>(T value)
        {
            return new MdagResult<T>(value);
        }

        /// <summary>
        /// With no argument the description is null, so Error falls back to the InternalError code
        /// string.
        /// </summary>
        public MdagResult Fail(string error = null)
        {
            return new MdagResult(MdagErrorCodes.InternalError, error);
        }

        public MdagResult<T> Fail<T>(string error = null)
        {
            return new MdagResult<T>(MdagErrorCodes.InternalError, error);
        }
    }
}
