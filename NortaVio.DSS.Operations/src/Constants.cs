/*
 * String names of the states and statuses of operations and their actions. Each constant's value
 * is its own identifier text via nameof, so the stored values equal the member names.
 */
namespace NortaVio.DSS.Operations
{
    public static class Constants
    {
        /// <summary>
        /// OperationManager uses Created when no state is given. Confirmed, Completed and Error
        /// also stamp times when an update sets them.
        /// </summary>
        public static class OperationStates
        {
            public const string Created = nameof(Created);

            public const string Challenged = nameof(Challenged);

            public const string Cancelled = nameof(Cancelled);

            public const string Declined = nameof(Declined);

            public const string Confirmed = nameof(Confirmed);

            public const string Completed = nameof(Completed);

            public const string Error = nameof(Error);

            public const string Running = nameof(Running);
        }

        /// <summary>
        /// Every action created by OperationManager starts as Pending.
        /// </summary>
        public static class OperationActionStates
        {
            public const string Pending = nameof(Pending);

            public const string Executing = nameof(Executing);

            public const string Executed = nameof(Executed);

            public const string Error = nameof(Error);
        }

        /// <summary>
        /// New actions start as Considering. Updates replace an action's status with the string
        /// sent in the input.
        /// </summary>
        public static class OperationActionStatuses
        {
            public const string Considering = nameof(Considering);

            public const string Approved = nameof(Approved);

            public const string Declined = nameof(Declined);

            public const string Postponed = nameof(Postponed);
        }
    }
}
