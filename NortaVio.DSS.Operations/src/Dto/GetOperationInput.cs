/*
 * GetAsync checks Id first, then UserId alone.
 */
namespace NortaVio.DSS.Operations.Dto
{
    public class GetOperationInput
    {
        public string Id { get; set; }

        public string UserId { get; set; }

        public string Type { get; set; }
    }
}
