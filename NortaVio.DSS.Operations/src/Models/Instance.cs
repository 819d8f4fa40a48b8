using System;

namespace NortaVio.DSS.Operations.Models
{
    /// <summary>
    /// Name, type and account of a service instance; the file name differs from the class name.
    /// </summary>
    public class Instance
    {
        /// <summary>
        /// Имя экземпляра.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Тип экземпляра.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Имя аккаунта.
        /// </summary>
        public string AccountName { get; set; }
    }
}
