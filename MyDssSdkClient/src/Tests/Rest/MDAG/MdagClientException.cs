/*
 * Raised when a failed response body has an Error field. It keeps the HTTP status, the error code
 * and the description, and its message is the description, or the code when the description is
 * null.
 */
using System;
using System.Net;

namespace NortaVio.DSS.Tests.Rest.MDAG
{
    public class MdagClientException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public string ErrorCode { get; }
        public string ErrorDescription { get; }

        public MdagClientException(HttpStatusCode statusCode, string errorCode, string errorDescription) : base(errorDescription ?? errorCode)
        {
            StatusCode = statusCode;
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
        }
    }
}
