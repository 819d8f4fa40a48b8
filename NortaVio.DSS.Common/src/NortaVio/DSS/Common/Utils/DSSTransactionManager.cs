using System;
using System.Collections.Generic;

namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Шаг отката с параметрами, переданными при его регистрации.
    /// </summary>
    public delegate void RollbackAction(params object[] args);

    /// <summary>
    /// Менеджер транзакции: накапливает шаги отката и выполняет их в обратном порядке при Dispose,
    /// пока установлен EnableRollback. Сброс EnableRollback фиксирует транзакцию.
    /// </summary>
    public class DSSTransactionManager : IDisposable
    {
        private readonly Stack<Action> rollbackSteps = new Stack<Action>();
        private bool disposed;

        /// <summary>
        /// Выполнять откат при Dispose (по умолчанию включено).
        /// </summary>
        public bool EnableRollback { get; set; } = true;

        /// <summary>
        /// Регистрирует шаг отката без параметров.
        /// </summary>
        public void Push(Action step)
        {
            rollbackSteps.Push(step ?? throw new ArgumentNullException(nameof(step)));
        }

        /// <summary>
        /// Регистрирует шаг отката с параметрами.
        /// </summary>
        public void Push(RollbackAction step, params object[] args)
        {
            if (step == null)
                throw new ArgumentNullException(nameof(step));
            rollbackSteps.Push(() => step(args));
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;

            // Откат выполняется до конца, даже если один из шагов завершился ошибкой: исключение,
            // из-за которого откатывается транзакция, не подменяется ошибкой отката.
            while (EnableRollback && rollbackSteps.Count > 0)
            {
                try
                {
                    rollbackSteps.Pop()();
                }
                catch
                {
                }
            }
            rollbackSteps.Clear();
        }
    }
}
