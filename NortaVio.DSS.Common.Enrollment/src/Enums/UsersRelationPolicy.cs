using System;

namespace NortaVio.DSS.Common.Enrollment.Enums
{
    /*
     * Enum: Enroll.UsersRelationPolicy
     * Способ взаимодействия модулей УЦ с клиентами
     */
     public enum UsersRelationPolicy
    {
        /// <summary>
        /// 0 is OneToOne, so an unset value means one-to-one.
        /// </summary>
        OneToOne = 0,
        OneToMany = 1,
    }
}
