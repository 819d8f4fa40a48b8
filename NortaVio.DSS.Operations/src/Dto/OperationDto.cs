/*
 * Read view of an operation built by GetAsync. All time fields are Unix seconds copied from the
 * model. A deadline stays 0 when no timeout was configured, and ConfirmedAt and CompletedAt stay 0
 * until those states are set.
 */
using NortaVio.DSS.Operations.Models;
using System;
using System.Collections.Generic;

namespace NortaVio.DSS.Operations.Dto
{
    public class OperationDto
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string Parameters { get; set; }

        public string Description { get; set; }

        public string State { get; set; }

        /// <summary>
        /// Unix seconds, taken from the options clock at creation.
        /// </summary>
        public long CreatedAt { get; set; }

        public long CompleteBefore { get; set; }

        public long ConfirmBefore { get; set; }

        public long ConfirmedAt { get; set; }

        public long CompletedAt { get; set; }

        public long UpdatedAt { get; set; }

        public string UserId { get; set; }

        public string Context { get; set; }

        public string Proof { get; set; }

        public string AuthenticationType { get; set; }

        public string ExternalId { get; set; }

        public IList<OperationActionDto> Actions { get; set; }
    }
}
