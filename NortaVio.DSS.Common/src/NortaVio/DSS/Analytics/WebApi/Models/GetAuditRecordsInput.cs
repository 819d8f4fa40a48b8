/*
 * Request body for fetching audit records: a position window plus column filters. Each filter
 * compares one audit column with a text value; InSet takes a comma-separated list.
 */
using System.Collections.Generic;
using NortaVio.DSS.Common.AnalyticsService;

namespace NortaVio.DSS.Analytics.WebApi.Models
{
    /// <summary>
    /// Запрос записей аудита: окно StartPosition..EndPosition среди записей, прошедших фильтры.
    /// </summary>
    public class GetAuditRecordsInput
    {
        public int StartPosition { get; set; }

        public int EndPosition { get; set; }

        public List<DssRestAuditFilter> Filters { get; set; }
    }

    public class DssRestAuditFilter
    {
        public DssAuditColumn Column { get; set; }

        public FilterOperation Operation { get; set; }

        public string FilterValue { get; set; }
    }
}
