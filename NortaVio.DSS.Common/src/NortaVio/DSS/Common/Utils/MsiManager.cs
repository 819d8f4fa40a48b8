using System;

namespace NortaVio.DSS.Common.Utils
{
    /// <summary>
    /// Сведения об установленном продукте линейки DSS.
    /// </summary>
    public class MsiManager
    {
        /// <summary>
        /// Продукты линейки DSS.
        /// </summary>
        public enum ProductType
        {
            MyDssApiGateway
        }

        public MsiManager(ProductType productType)
        {
            Product = productType;
        }

        public ProductType Product { get; }

        /// <summary>
        /// Папка установки продукта (с разделителем в конце): папка, из которой запущен установщик.
        /// </summary>
        public string InstallDirectory => AppDomain.CurrentDomain.BaseDirectory;
    }
}
