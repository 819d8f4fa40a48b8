/*
 * Contract for objects that expose a settable Stream as their content.
 */
using System.IO;

namespace NortaVio.DSS.DocumentStore.WebApi.Documents.Infrastructure
{
    public interface IStreamedContent
    {
        Stream ContentStream { get; set; }
    }
}
