using System.Collections.Generic;

namespace NortaVio.DSS.Common.AnalyticsService
{
    /// <summary>
    /// Окно записей аудита (новые первыми) и число записей, прошедших фильтры.
    /// </summary>
    public class DssAuditRecordsResponse
    {
        public List<DssAuditRecord> Records { get; set; }

        public int AffectedCount { get; set; }
    }

    /// <summary>
    /// Запись аудита; Date - время в формате ISO 8601.
    /// </summary>
    public class DssAuditRecord
    {
        public int Id { get; set; }

        public int EventCode { get; set; }

        public string Data { get; set; }

        public string Date { get; set; }

        public string UserId { get; set; }
    }

    /// <summary>
    /// Столбец, по которому фильтруются записи аудита.
    /// </summary>
    public enum DssAuditColumn
    {
        ID = 0,
        Date = 1,
        EventCode = 2
    }

    /// <summary>
    /// Операция фильтра: InSet - значение из списка через запятую.
    /// </summary>
    public enum FilterOperation
    {
        Equal = 0,
        Greater = 1,
        Less = 2,
        InSet = 3
    }
}
