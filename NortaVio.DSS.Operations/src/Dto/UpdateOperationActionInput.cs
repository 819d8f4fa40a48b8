/*
 * Action change inside an update. UpdateOperationAsync finds the stored action by Id and copies
 * only Status from it.
 */
namespace NortaVio.DSS.Operations.Dto
{
    public class UpdateOperationActionInput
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
