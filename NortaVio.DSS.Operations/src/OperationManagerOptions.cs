/*
 * Settings read by OperationManager: the clock and the relative deadlines applied at creation.
 */
using System;

namespace NortaVio.DSS.Operations
{
    public class OperationManagerOptions
    {
        /// <summary>
        /// 0 leaves the deadlines of new operations at 0 instead of a time after creation.
        /// </summary>
        public int CompletionTimeoutSec { get; set; } = 0;
        public int ConfirmationTimeoutSec { get; set; } = 0;
        /// <summary>
        /// The clock can be replaced; OperationManager converts its value to Unix seconds.
        /// </summary>
        public Func<DateTimeOffset> UtcNow { get; set; } = () => DateTimeOffset.UtcNow;
    }
}
