/*
 * Carries the operation's Id, whether it was supplied or generated.
 */
namespace NortaVio.DSS.Operations.Dto
{
    public class CreateOperationOutput
    {
        public string Id { get; set; }
    }
}
