/*
 * Writes two values under a registry key for each name and, once a transaction manager is
 * attached, registers removal of that key as the rollback step.
 */
using Microsoft.Win32;

namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Регистрация поставщика событий продукта: его GUID и путь к сборке манифеста, в разделе
    /// реестра HKLM\SOFTWARE\NortaVio\DSS\EventSources\{имя}. Регистрация откатывается через
    /// менеджер транзакции.
    /// </summary>
    public class EventSourceManager : ITransactions
    {
        private readonly string path;
        private DSSTransactionManager transactionMgr;

        public EventSourceManager(string eventSourceName)
        {
            path = @"SOFTWARE\NortaVio\DSS\EventSources\" + eventSourceName;
        }

        public bool IsRegistered
        {
            get
            {
                using (var key = Registry.LocalMachine.OpenSubKey(path))
                    return key != null;
            }
        }

        public void Attach(DSSTransactionManager transMgr)
        {
            // A null manager is ignored, and the one attached before stays.
            if (transMgr != null)
                transactionMgr = transMgr;
        }

        public void Deploy(string eventSourceGuid, string manifestDllPath)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue("Guid", eventSourceGuid);
                key.SetValue("ManifestDll", manifestDllPath);
            }
            // This step is pushed only after both values are written; rollback deletes the whole
            // key, including any values it held before Deploy.
            transactionMgr?.Push(Remove);
        }

        public void Remove()
        {
            // Passing false makes removing an absent key a no-op, so both rollback and Remove can
            // run.
            Registry.LocalMachine.DeleteSubKeyTree(path, false);
        }
    }
}
