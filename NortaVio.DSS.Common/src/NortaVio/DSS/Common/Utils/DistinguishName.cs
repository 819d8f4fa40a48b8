/*
 * Builds the string from components, or splits a given string back into components while keeping
 * that string unchanged as Value; the escaping in one constructor matches the unescaping in the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NortaVio.DSS.Common.Service;

namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Имя субъекта в виде строки "OID=значение, ...": из компонентов и обратно. Запятая и
    /// обратная косая черта в значении экранируются обратной косой чертой.
    /// </summary>
    public class DistinguishName
    {
        public DistinguishName(IEnumerable<SubjectNameComponent> rdns)
        {
            RDNs = rdns.ToList();
            // Backslashes are doubled before commas are escaped, so the added escapes are not
            // doubled again: the value a,b\c becomes a\,b\\c.
            Value = string.Join(", ", RDNs.Select(r => r.OID + "=" + r.Value.Replace("\\", "\\\\").Replace(",", "\\,")));
        }

        public DistinguishName(string value)
        {
            Value = value ?? string.Empty;
            RDNs = new List<SubjectNameComponent>();
            var current = new System.Text.StringBuilder();
            // The loop runs one step past the end, so the last component is flushed like one that
            // ends in a comma.
            for (int i = 0; i <= Value.Length; i++)
            {
                if (i < Value.Length && Value[i] == '\\' && i + 1 < Value.Length)
                {
                    current.Append(Value[++i]);
                    continue;
                }
                if (i < Value.Length && Value[i] != ',')
                {
                    current.Append(Value[i]);
                    continue;
                }
                // TrimStart drops the space after each separating comma, while trailing spaces of
                // a value stay.
                var part = current.ToString().TrimStart();
                current.Clear();
                int eq = part.IndexOf('=');
                // Parts with no '=' or with a leading '=' are skipped.
                if (eq > 0)
                    RDNs.Add(new SubjectNameComponent { OID = part.Substring(0, eq).Trim(), Value = part.Substring(eq + 1) });
            }
        }

        public string Value { get; }

        public List<SubjectNameComponent> RDNs { get; }
    }
}
