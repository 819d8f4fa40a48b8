/*
 * Partial update of a stored operation, where each null field leaves the stored value as it is.
 */
using System.Collections.Generic;

namespace NortaVio.DSS.Operations.Dto
{
    public class UpdateOperationInput
    {
        public string Id { get; set; }

        public string State { get; set; }

        public string Context { get; set; }

        public string Description { get; set; }

        public string Proof { get; set; }

        public string AuthenticationType { get; set; }

        /// <summary>
        /// Nullable, so that an absent deadline differs from an explicit 0. Values are applied as
        /// absolute Unix seconds.
        /// </summary>
        public long? CompleteBefore { get; set; }

        public long? ConfirmBefore { get; set; }

        public IList<UpdateOperationActionInput> Actions { get; set; }
    }
}
