/*
 * Creates a fresh CA module object from an enroll description. The type name is resolved with the
 * caller's assembly resolver, checked against IDssEnroll and instantiated through its
 * parameterless constructor; initializing the object is left to the caller.
 */
using System;
using System.Reflection;
using NortaVio.DSS.Common.Enrollment.Data;
using NortaVio.DSS.Common.Enrollment.Interfaces;

namespace NortaVio.DSS.Common.Enrollment.Managers
{
    /// <summary>
    /// Создаёт модули УЦ по типу из описания ("TypeName,AssemblyName"); сборку ищет переданный
    /// распознаватель.
    /// </summary>
    public class DssEnrollFactory
    {
        /// <summary>
        /// Maps the assembly part of the type name to an assembly; Type.GetType calls it while
        /// resolving the name.
        /// </summary>
        private readonly Func<AssemblyName, Assembly> assemblyResolver;

        public DssEnrollFactory(Func<AssemblyName, Assembly> assemblyResolver)
        {
            this.assemblyResolver = assemblyResolver ?? throw new ArgumentNullException(nameof(assemblyResolver));
        }

        /// <summary>
        /// Создаёт новый объект модуля УЦ; инициализирует его вызывающий.
        /// </summary>
        public IDssEnroll CreateFromDescription(EnrollDescription description)
        {
            if (description == null)
                throw new ArgumentNullException(nameof(description));

            string typeName = description.TypeDescription.AssemblyQualifiedTypeName;
            // throwOnError is true, so an unresolvable name throws here instead of returning null.
            // With no type resolver, the type is looked up in the assembly the resolver returned.
            Type type = Type.GetType(typeName, assemblyResolver, null, true);
            if (!typeof(IDssEnroll).IsAssignableFrom(type))
                throw new InvalidOperationException(String.Format(Resources.ErrMsgInvalidEnrollTypeFormat, typeName));

            return (IDssEnroll)Activator.CreateInstance(type);
        }
    }
}
