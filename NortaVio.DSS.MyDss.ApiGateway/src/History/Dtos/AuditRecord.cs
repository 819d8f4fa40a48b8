/*
 * Response shapes for history: AuditRecord holds one entry with Date in Unix seconds, and
 * GetHistoryOutput holds a page plus the bookmark for the next page.
 */
using System.Collections.Generic;

namespace NortaVio.DSS.MyDss.ApiGateway.History.Dtos
{
    public class AuditRecord
    {
        public int Id { get; set; }

        public int OperationCode { get; set; }
        
        public string Text { get; set; }
        
        public long Date { get; set; }
    }
    
    public class GetHistoryOutput
    {
        public IList<AuditRecord> Records { get; set; }

        public int TotalCount { get; set; }

        public int Bookmark { get; set; }
    }
}
