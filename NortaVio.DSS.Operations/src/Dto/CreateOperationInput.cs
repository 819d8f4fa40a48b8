/*
 * Data for creating an operation. OperationManager copies these fields into the stored model and
 * fills defaults for the null ones.
 */
using System.Collections.Generic;

namespace NortaVio.DSS.Operations.Dto
{
    public class CreateOperationInput
    {
        /// <summary>
        /// A null Id gets a new GUID string.
        /// </summary>
        public string Id { get; set; }

        public string ExternalId { get; set; }

        public string Type { get; set; }

        public string Parameters { get; set; }

        public string Description { get; set; }

        public string UserId { get; set; }

        public string Context { get; set; }

        /// <summary>
        /// Null yields one action without document identifiers; an empty list yields none.
        /// </summary>
        public IList<CreateOperationActionInput> Actions { get; set; }

        public string AuthenticationType { get; set; }

        /// <summary>
        /// Null defaults to Created.
        /// </summary>
        public string State { get; set; }

        public string Proof { get; set; }
    }
}
