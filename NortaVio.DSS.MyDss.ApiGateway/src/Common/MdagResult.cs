/*
 * Outcome of a gateway operation: either success, or a failure described by source, code string
 * and optional description. Typed error enums become code strings through DssErrorCodes. Mdag
 * codes are tagged with source Mdag and UMS codes with SelfUms.
 */
using System;
using NortaVio.DSS.Identity.Services.UserManagement;

namespace NortaVio.DSS.MyDss.ApiGateway.Common
{
    public class MdagResult
    {
        public MdagResult(bool succeeded)
        {
            Succeeded = succeeded;
        }

        public MdagResult(MdagErrorCodes errorCode, string errorDescription)
            : this(MdagErrorSources.Mdag, DssErrorCodes.ToErrorCode<MdagErrorCodes>(errorCode), errorDescription)
        {
        }

        public MdagResult(UmsErrorCodes errorCode, string errorDescription)
            : this(MdagErrorSources.SelfUms, DssErrorCodes.ToErrorCode<UmsErrorCodes>(errorCode), errorDescription)
        {
        }

        /// <summary>
        /// Every constructor except the bool one produces a failure.
        /// </summary>
        public MdagResult(MdagErrorSources source, string errorCode, string errorDescription)
        {
            ErrorCodeSource = source;
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
            Succeeded = false;
        }

        /// <summary>
        /// True if the ENDPOINT (MDAG) operation succeeded.
        /// </summary>
        public bool Succeeded { get; }


        public MdagErrorSources ErrorCodeSource { get; private set; }
        public string ErrorCode { get; private set; }
        public string ErrorDescription { get; private set; }

        /// <summary>
        /// Сообщение об ошибке в операции
        /// </summary>
        public string Error => ErrorDescription ?? ErrorCode;


        /// <summary>
        /// For internal server errors, the Error is InternalError.
        /// </summary>
        public bool InternalError => !Succeeded && ErrorCode == DssErrorCodes.ToErrorCode<MdagErrorCodes>(MdagErrorCodes.InternalError);

        /// <summary>
        /// Пробрасывания сообщения об ошибках, полученных в компонентах
        /// </summary>
        public MdagResult<T> OfType<T>()
        {
            // Only failures can be converted; converting a success throws.
            if (Succeeded)
                throw new InvalidOperationException();

            // AccessDenied only seeds the constructor, because the initializer overwrites source
            // and code; the typed result keeps this result's source, code and description.
            return new MdagResult<T>(MdagErrorCodes.AccessDenied, ErrorDescription) { ErrorCodeSource = ErrorCodeSource, ErrorCode = ErrorCode };
        }
    }
}
