/*
 * Read view of one action, copied field by field from OperationAction. OperationId and ProcessedAt
 * are not carried over.
 */
namespace NortaVio.DSS.Operations.Dto
{
    public class OperationActionDto
    {
        public string Id { get; set; }

        public string DocumentId { get; set; }

        public string OriginalDocumentId { get; set; }

        public string Status { get; set; }

        public string State { get; set; }

        public string ResultValue { get; set; }

        public string Error { get; set; }

        public string ErrorDescription { get; set; }
    }
}
