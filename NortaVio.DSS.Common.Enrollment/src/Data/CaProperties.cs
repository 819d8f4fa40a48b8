/*
 * Read-only view of a CA's subject name policy and EKU templates, built by
 * EnrollDescription.ApplyCaProperties from the policy the CA module returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NortaVio.DSS.Common.Service;

namespace NortaVio.DSS.Common.Enrollment.Data
{
    public class CaProperties
    {
        internal CaProperties(List<SubjectNameComponent> namePolicy, Dictionary<string, List<string>> ekuTemplates)
        {
            NamePolicy = namePolicy?.AsReadOnly() ?? throw new ArgumentNullException(nameof(namePolicy));
            // The dictionary is wrapped, not copied, and its lists stay mutable; a null
            // ekuTemplates makes the ReadOnlyDictionary constructor throw.
            EkuTemplates = new ReadOnlyDictionary<string, List<string>>(ekuTemplates);
        }

        public IReadOnlyList<SubjectNameComponent> NamePolicy { get; private set; }

        public IReadOnlyDictionary<string, List<string>> EkuTemplates { get; private set; }
    }
}
