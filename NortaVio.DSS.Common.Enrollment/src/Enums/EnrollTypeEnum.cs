using System;

namespace NortaVio.DSS.Common.Enrollment.Enums
{
    /*
     * Enum: Enroll.EnrollEnum
     * Поддерживаемые типы модулей УЦ
     */
    public enum EnrollTypeEnum
    {
        /// <summary>
        /// Unknown is 255, well above the defined types.
        /// </summary>
        EnrollOutOfBand = 1,
        NortaVioCA15 = 2,
        NortaVioCA20 = 3,
        Unknown = 255,
    }
}
