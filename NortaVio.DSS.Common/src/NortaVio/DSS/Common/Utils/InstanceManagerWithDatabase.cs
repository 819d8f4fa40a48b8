namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Менеджер экземпляра, у которого есть своя база данных.
    /// </summary>
    public abstract class InstanceManagerWithDatabase : InstanceManagerBase
    {
        /// <summary>
        /// Удалять базу данных вместе с экземпляром.
        /// </summary>
        public bool DropDB { get; set; }
    }
}
