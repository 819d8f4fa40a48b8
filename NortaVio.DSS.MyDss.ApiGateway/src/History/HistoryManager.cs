/*
 * Fetches a page of audit history from the analytics service and converts it into AuditRecord
 * objects. GetHistoryAsync builds an audit client from the configured analytics address, the
 * current request context and the Subject's access token for the analytics resource. It then fills
 * input defaults, gets filters from GetFilterList and maps the records, with dates converted to
 * Unix seconds. Paging uses record ids: the returned Bookmark is the Id of the last record, and
 * passing it back adds an "ID less than" filter. Exceptions become failed MdagResults instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Common.Clients;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Extensions;
using NortaVio.DSS.MyDss.ApiGateway.History.Dtos;
using AnalyticsModels = NortaVio.DSS.Analytics.WebApi.Models;
using AnalyticsService = NortaVio.DSS.Common.AnalyticsService;

namespace NortaVio.DSS.MyDss.ApiGateway.History
{
    public class HistoryManager : MdagManager
    {
        /// <inheritdoc />
        public HistoryManager(MdagConfigurationManager configurationManager) : base(configurationManager)
        {
        }

        public async Task<MdagResult<GetHistoryOutput>> GetHistoryAsync(GetHistoryInput input)
        {
            try
            {
                var client = new MdagAuditClient
                (
                    configurationManager.AnalyticsBaseAddress,
                    RequestContext?.Current,
                    input.Subject.GetAccessTokenForResource(configurationManager.AnalyticsResource)
                );

                #region Set default properties

                // A Count of 0 means unset and becomes 30. The input object itself is changed, and
                // negative values pass through.
                if (input.Count == 0)
                    input.Count = 30;

                #endregion

                // The position window always starts at 0 and only sets the page size. Moving past
                // the first page is done by the Bookmark filter, not by positions.
                var request = new AnalyticsModels.GetAuditRecordsInput
                {
                    StartPosition = 0,
                    //If Bookmark is 0 then get 30 records from most recent records
                    EndPosition = input.Count,
                    Filters = GetFilterList(input)
                };

                AnalyticsService.DssAuditRecordsResponse result = await client.GetAuditRecordsAsync(request);

                // DateTimeOffset.Parse throws on a date it cannot read, and that exception is
                // turned into InternalError below. Bookmark is the Id of the last record in the
                // returned order, or -1 for an empty page. For example, ids 120 down to 91 give
                // 91, and the next call then asks for ids below 91.
                return Succeeded(new GetHistoryOutput
                {
                    Records = result.Records
                        .Select(r => new AuditRecord
                        {
                            Id = r.Id,
                            OperationCode = r.EventCode,
                            Text = r.Data,
                            Date = DateTimeOffset.Parse(r.Date).ToUnixTimeSeconds()
                        })
                        .ToList(),
                    TotalCount = result.AffectedCount,
                    Bookmark = result.Records.LastOrDefault()?.Id ?? -1
                });
            }
            catch (MdagResultException e)
            {
                // The exception already carries a result, which is retyped to this output so its
                // error code survives.
                return e.MdagResult.OfType<GetHistoryOutput>();
            }
            catch (Exception e)
            {
                // Any other failure, including a client or parse error, becomes InternalError with
                // the exception message.
                return new MdagResult<GetHistoryOutput>(MdagErrorCodes.InternalError, e.Message);
            }
        }

        #region Private Methods

        /// <summary>
        /// The date filter is always added; the event-code and ID filters are optional.
        /// </summary>
        private static List<AnalyticsModels.DssRestAuditFilter> GetFilterList(GetHistoryInput input)
        {
            var filters = new List<AnalyticsModels.DssRestAuditFilter>();

            // A zero Interval means unset and becomes 30 days; the input is changed here as well.
            if (input.Interval == default(TimeSpan))
                input.Interval = new TimeSpan(30, 0, 0, 0);
            
            // Keeps records newer than now minus Interval. DateTime.Now has local kind, so the "O"
            // round-trip text includes the local offset.
            var filter = new AnalyticsModels.DssRestAuditFilter
            {
                Column = AnalyticsService.DssAuditColumn.Date,
                Operation = AnalyticsService.FilterOperation.Greater,
                FilterValue = (DateTime.Now - input.Interval).ToString("O")
            };

            filters.Add(filter);

            // The raw string is sent as an InSet value without parsing; a null or empty string
            // skips the filter.
            if (!string.IsNullOrEmpty(input.OperationCodes))
            {
                filters.Add(new AnalyticsModels.DssRestAuditFilter
                {
                    Column = AnalyticsService.DssAuditColumn.EventCode,
                    Operation = AnalyticsService.FilterOperation.InSet,
                    FilterValue = input.OperationCodes
                });
            }

            // Only positive bookmarks filter, so both 0 and the -1 from an empty page return the
            // newest records again.
            if (input.Bookmark > 0)
            {
                filters.Add(new AnalyticsModels.DssRestAuditFilter
                {
                    Column = AnalyticsService.DssAuditColumn.ID,
                    Operation = AnalyticsService.FilterOperation.Less,
                    FilterValue = input.Bookmark.ToString()
                });
            }
            
            return filters;
        }
        
        #endregion
    }
}
