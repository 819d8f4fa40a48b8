/*
 * Lists three method kinds, numbered from 1 so that 0 is not a member.
 */
using System;

namespace NortaVio.DSS.Common.Enrollment.Enums
{
    /*
     * Enum: Enroll.DelegateMethodType
     * Вид метода
     */
    public enum DelegateMethodType
    {
        ADMIN = 1, 
        USER = 2,
        STUB = 3,
    }
}
