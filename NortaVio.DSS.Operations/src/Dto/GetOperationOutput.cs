/*
 * GetAsync fills this list, which is empty rather than null on a miss.
 */
using System.Collections.Generic;

namespace NortaVio.DSS.Operations.Dto
{
    public class GetOperationOutput
    {
        public IList<OperationDto> Operations { get; set; }
    }
}
