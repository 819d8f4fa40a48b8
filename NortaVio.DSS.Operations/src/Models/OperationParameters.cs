/*
 * Keys of this string map match case-insensitively by ordinal comparison, so "Key" and "KEY"
 * address one entry.
 */
using System;
using System.Collections.Generic;

namespace NortaVio.DSS.Operations.Models
{
    public class OperationParameters : Dictionary<string, string>
    {
        public OperationParameters() 
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
