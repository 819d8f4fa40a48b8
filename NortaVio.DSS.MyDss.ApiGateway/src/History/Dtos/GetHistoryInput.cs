/*
 * Query for one history page; HistoryManager treats zero Bookmark, Count and Interval as unset and
 * fills in defaults.
 */
using System;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.History.Dtos
{
    public class GetHistoryInput : MdagRequest
    {
        public int Bookmark { get; set; }
        
        public int Count { get; set; }

        public TimeSpan Interval { get; set; }

        /// <summary>
        /// Список кодов журнала аудита DssEventCode фильтров
        /// </summary>
        public string OperationCodes { get; set; }
    }
}
