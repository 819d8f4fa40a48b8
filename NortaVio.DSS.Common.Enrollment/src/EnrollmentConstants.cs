/*
 * Error-code strings that tell a failure on the CA side from one on the enrollment side.
 */
namespace NortaVio.DSS.Common.Enrollment
{
    public static class EnrollmentConstants
    {
        public static class Errors
        {
            public const string EnrollCaSideError = "ca_error";
            public const string EnrollSideError = "enroll_error";
        }
    }
}
