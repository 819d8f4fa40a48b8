using System;
using System.Linq;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using NortaVio.DSS.DocumentStore.WebApi.Documents.Infrastructure;

namespace NortaVio.DSS.MyDss.ApiGateway.Infrastructure
{
    /// <summary>
    /// An attribute that change content-type to binary and make data-provider parameter in header.
    /// </summary>
    /// <seealso cref="System.Attribute" />
    /// <seealso cref="System.Web.Http.Controllers.IControllerConfiguration" />
    [AttributeUsage(AttributeTargets.Class)]
    public class StreamContentWithHeaderAttribute : Attribute, IControllerConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StreamContentWithHeaderAttribute"/> class.
        /// </summary>
        /// <param name="headerName">Header name.</param>
        /// <param name="modelType">Parameter model type.</param>
        /// <exception cref="ArgumentNullException">
        /// headerName
        /// or
        /// modelType
        /// </exception>
        /// <exception cref="System.ArgumentNullException">headerName
        /// or
        /// modelType</exception>
        public StreamContentWithHeaderAttribute(string headerName, Type modelType)
        {
            // Both arguments are required, since the formatter uses the header name for lookup and
            // the model type for deserialization.
            this.HeaderName = headerName ?? throw new ArgumentNullException("headerName");
            ModelType = modelType ?? throw new ArgumentNullException("modelType");

            // modelType must implement IStreamedContent. Otherwise the formatter's cast would
            // always give null.
            if (!typeof(IStreamedContent).IsAssignableFrom(modelType))
            {
                throw new InvalidOperationException("Type " + modelType.Name + " must be assignable from " + typeof(IStreamedContent).Name);
            }
        }

        /// <summary>
        /// Gets the Data-Provider header name.
        /// </summary>
        /// <value>
        /// The header name.
        /// </value>
        public string HeaderName { get; }

        /// <summary>
        /// Gets the client params model type.
        /// </summary>
        /// <value>
        /// The type of the model.
        /// </value>
        public Type ModelType { get; }

        /// <summary>
        /// Called during controller selection process to add a media-type formatter which makes data-provider parameter from header.
        /// </summary>
        /// <param name="controllerSettings">The controller settings.</param>
        /// <param name="controllerDescriptor">The controller descriptor.</param>
        public void Initialize(HttpControllerSettings controllerSettings, HttpControllerDescriptor controllerDescriptor)
        {
            // Runs once per controller type and affects only that controller. It is appended last,
            // and none of the default Web API formatters declare application/octet-stream.
            controllerSettings.Formatters.Add(new StreamContentMediaTypeFormatter(HeaderName, ModelType));
        }
    }
}
