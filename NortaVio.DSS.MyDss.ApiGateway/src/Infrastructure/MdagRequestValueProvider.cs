using System.Web.Http.Controllers;
using System.Web.Http.ValueProviders;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    /// <summary>
    /// Провайдер значения для MDAG запроса
    /// http://stackoverflow.com/a/30409406
    /// </summary>
    public class MdagRequestValueProvider : IValueProvider, IUriValueProviderFactory
    {
        /// <summary>
        /// Determines whether the value provider contains an entry with the specified prefix.
        /// </summary>
        /// <param name="prefix">The prefix.</param>
        /// <returns>
        /// true if value provider contains an entry with the <param name="prefix" /> key some non-null value; otherwise, false.
        /// </returns>
        public bool ContainsPrefix(string prefix)
        {
            // Claiming only the empty prefix makes the binder treat the model as present at the
            // root, so it is created even though no value is supplied.
            return prefix == string.Empty;
        }

        /// <summary>
        /// Retrieves a value object using the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// An IValueProvider object or null if no value object can be retrieved.
        /// </returns>
        public ValueProviderResult GetValue(string key)
        {
            // No key ever yields a value, so the model's members keep their defaults.
            return null;
        }
    }
}
