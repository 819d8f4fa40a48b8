/*
 * Modes chosen by EnrollManager.GetEnrollMode from the caller's role, which never returns
 * USER_REGISTERED_SUBMITONLY.
 */
namespace NortaVio.DSS.Common.Enrollment.Enums
{
    public enum EnrollWorkFlowMode
    {
        ADMIN_FULL = 0,
        ADMIN_READONLY = 1,
        USER_REGISTERED = 2,
        USER_UNREGISTERED = 3,
        USER_REGISTERED_SUBMITONLY = 4
    }
}
