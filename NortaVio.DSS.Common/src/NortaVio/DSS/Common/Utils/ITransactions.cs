namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Объект, регистрирующий шаги отката в переданном менеджере транзакции.
    /// </summary>
    public interface ITransactions
    {
        /// <summary>
        /// Подключает менеджер транзакции, в который объект помещает свои шаги отката.
        /// </summary>
        void Attach(DSSTransactionManager transMgr);
    }
}
