/*
 * Exception carrying a failed MdagResult; its message is the result's Error, and wrapping a
 * success throws InvalidOperationException.
 */
using System;

namespace NortaVio.DSS.MyDss.ApiGateway.Common
{
    public class MdagResultException : Exception
    {
        public readonly MdagResult MdagResult;

        public MdagResultException(MdagResult error) : base(error.Error)
        {
            if (error.Succeeded)
                throw new InvalidOperationException();

            MdagResult = error;
        }
    }
}
