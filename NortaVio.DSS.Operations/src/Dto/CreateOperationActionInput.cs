/*
 * Document identifiers for one action; CreateOperationAsync turns it into a Pending, Considering
 * action.
 */
namespace NortaVio.DSS.Operations.Dto
{
    public class CreateOperationActionInput
    {
        public string DocumentId { get; set; }

        public string OriginalDocumentId { get; set; }
    }
}
