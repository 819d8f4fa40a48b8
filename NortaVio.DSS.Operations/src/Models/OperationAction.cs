/*
 * Stored action of an operation. OperationManager creates it with a GUID Id, a Pending state and
 * Considering status.
 */
namespace NortaVio.DSS.Operations.Models
{
    public class OperationAction
    {
        public string Id { get; set; }

        /// <summary>
        /// Set to the parent operation's Id when the action is created.
        /// </summary>
        public string OperationId { get; set; }

        public string DocumentId { get; set; }

        public string OriginalDocumentId { get; set; }

        public string Status { get; set; }

        public string State { get; set; }

        public string ResultValue { get; set; }

        public string Error { get; set; }

        public string ErrorDescription { get; set; }

        public long ProcessedAt { get; set; }
    }
}
