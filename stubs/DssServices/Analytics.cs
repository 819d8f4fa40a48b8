// Part of the DssServices stand-in: the analytics service (/analytics), written from
// RestAuditClient: the audit records of what users do, which the other services write here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NortaVio.DSS.Analytics.WebApi.Models;
using NortaVio.DSS.Common.AnalyticsService;

namespace DssServices
{
    public class Analytics
    {
        public const int DeviceRegistered = 1;
        public const int DeviceConfirmed = 2;
        public const int DeviceVerified = 3;
        public const int DeviceRemoved = 4;
        public const int CertificateIssued = 10;
        public const int CertificateChanged = 11;
        public const int DocumentUploaded = 20;
        public const int OperationConfirmed = 30;
        public const int OperationDeclined = 31;

        private readonly Identity identity;
        private readonly List<Tuple<User, DssAuditRecord>> records = new List<Tuple<User, DssAuditRecord>>();

        public Analytics(Identity identity)
        {
            this.identity = identity;
            Router = new Router();
            Router.Add("POST", "api/audit/records", Records);
        }

        public Router Router { get; }

        public void Record(User user, int eventCode, string data)
        {
            records.Add(Tuple.Create(user, new DssAuditRecord
            {
                Id = records.Count + 1,
                UserId = user.Id,
                EventCode = eventCode,
                Data = data,
                Date = DateTime.Now.ToString("O")
            }));
        }

        /// <summary>
        /// The caller's records that pass every filter, newest first; the window
        /// StartPosition..EndPosition of them, and how many passed.
        /// </summary>
        private Reply Records(Call call)
        {
            var user = identity.Caller(call, true).Key.User;
            var input = call.Json<GetAuditRecordsInput>() ?? new GetAuditRecordsInput();
            var passed = records.Where(r => r.Item1 == user).Select(r => r.Item2)
                .Where(r => (input.Filters ?? new List<DssRestAuditFilter>()).All(f => Passes(r, f)))
                .OrderByDescending(r => r.Id)
                .ToList();
            return Reply.Json(new DssAuditRecordsResponse
            {
                Records = passed.Skip(input.StartPosition).Take(Math.Max(0, input.EndPosition - input.StartPosition)).ToList(),
                AffectedCount = passed.Count
            });
        }

        private static bool Passes(DssAuditRecord record, DssRestAuditFilter filter)
        {
            IComparable value;
            IComparable wanted;
            switch (filter.Column)
            {
                case DssAuditColumn.ID:
                    value = record.Id;
                    wanted = int.Parse(filter.FilterValue);
                    break;
                case DssAuditColumn.EventCode:
                    if (filter.Operation == FilterOperation.InSet)
                        return filter.FilterValue.Split(',').Select(v => int.Parse(v.Trim())).Contains(record.EventCode);
                    value = record.EventCode;
                    wanted = int.Parse(filter.FilterValue);
                    break;
                case DssAuditColumn.Date:
                    value = DateTimeOffset.Parse(record.Date, CultureInfo.InvariantCulture);
                    wanted = DateTimeOffset.Parse(filter.FilterValue, CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new ReplyException(400, "invalid_filter", filter.Column.ToString());
            }
            switch (filter.Operation)
            {
                case FilterOperation.Equal:
                    return value.CompareTo(wanted) == 0;
                case FilterOperation.Greater:
                    return value.CompareTo(wanted) > 0;
                case FilterOperation.Less:
                    return value.CompareTo(wanted) < 0;
                default:
                    throw new ReplyException(400, "invalid_filter", filter.Operation.ToString());
            }
        }
    }
}
