using System;
using NortaVio.DSS.Common.Enrollment.Entities;

namespace NortaVio.DSS.Common.Enrollment.Data
{
    /// <summary>
    /// Splits a stored "TypeName,AssemblyName" string into the parts the module factory needs.
    /// </summary>
    public class EnrollTypeDescription
    {
        #region Public Information Properties
        /// <summary>
        /// Идентификатор типа модуля УЦ в БД
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Имя сборки, где расположен модуль УЦ
        /// </summary>
        public string AssemblyName { get; private set; }

        /// <summary>
        /// Имя класса модуля УЦ
        /// </summary>
        public string TypeName { get; private set; }

        /// <summary>
        /// Полное имя типа в формате тип, сборка
        /// </summary>
        public string AssemblyQualifiedTypeName => TypeName + "," + AssemblyName;
        #endregion Public Information Properties

        /// <summary>
        /// Внутренний конструктор
        /// </summary>
        internal EnrollTypeDescription(CAType enrollType)
        {
            if (enrollType == null)
                throw new ArgumentNullException(nameof(enrollType));

            // There must be exactly two non-empty parts. Parts are not trimmed, so "A.B, Lib"
            // gives an AssemblyName of " Lib". A full assembly name with Version= has more commas
            // and is rejected.
            string[] typeParts = enrollType.Name.Split(new []{","}, StringSplitOptions.RemoveEmptyEntries);
            if (typeParts.Length != 2)
                throw new ArgumentException(String.Format(Resources.ErrMsgInvalidEnrollTypeFormat, enrollType.Name), "enrollType.Name");

            this.TypeName = typeParts[0];
            this.AssemblyName = typeParts[1];
            this.Id = enrollType.ID;
        }
    }
}
