/*
 * Turns a failed HTTP response from a downstream service into a typed exception and returns
 * quietly on success. The body is read synchronously. A JSON object with an "Error" key becomes an
 * MdagResultException tagged with the caller's source, and other JSON is flattened into a message.
 * An empty body falls back to the reason phrase, and an unreadable body surfaces as the HTTP
 * client's own status exception. Otherwise the status code picks the exception type.
 */
using NortaVio.DSS.Common.Clients.Rest;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace NortaVio.DSS.MyDss.ApiGateway.Common.Clients
{
    public static class MdagClientUtils
    {
        public static void ThrowIfError(HttpResponseMessage response, MdagErrorSources source)
        {
            if (response.IsSuccessStatusCode)
                return;

            var message = string.Empty;

            try
            {
                var responseData = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (string.IsNullOrEmpty(responseData))
                {
                    message = response.ReasonPhrase;
                }
                else
                {
                    var json = JObject.Parse(responseData);

                    // A structured error takes priority over every other key, and its description
                    // is optional (null when "ErrorDescription" is absent).
                    if (json.ContainsKey("Error"))
                    {
                        var error = json["Error"].Value<string>();
                        var details = json.ContainsKey("ErrorDescription")
                                    ? json["ErrorDescription"].Value<string>()
                                    : null;

                        throw new MdagResultException(new MdagResult(source, error, details));
                    }

                    var messageErrorProperties = new List<string>();

                    // Each key present is rendered as "name: value", e.g.
                    // {"Message":"x","StackTrace":"y"} yields "Message: x", a blank line, then
                    // "StackTrace: y"; a body with none of these keys leaves the message empty.
                    foreach (var property in new[] { "error", "error_description", "Message", "MessageDetail", "Error", "ErrorDescription", "ExceptionMessage", "ExceptionType", "StackTrace" })
                    {
                        if (json.ContainsKey(property))
                            messageErrorProperties.Add(property + ": " + json[property].Value<string>());
                    }

                    message = string.Join("\n\n", messageErrorProperties);
                }
            }
            catch (MdagResultException)
            {
                throw;
            }
            catch
            {
                // Non-JSON bodies, non-object JSON or non-string values land here; the status is
                // already known to be unsuccessful, so this call throws and the switch is not
                // reached.
                response.EnsureSuccessStatusCode();
            }

            // Only 404 and 400 get dedicated types; an empty message selects the parameterless
            // constructor.
            switch (response.StatusCode)
            {
                case System.Net.HttpStatusCode.NotFound:
                    throw string.IsNullOrEmpty(message) ? new DssClientNotFoundException() : new DssClientNotFoundException(message);
                case System.Net.HttpStatusCode.BadRequest:
                    throw string.IsNullOrEmpty(message) ? new DssClientBadRequestException() : new DssClientBadRequestException(message);
                default:
                    throw string.IsNullOrEmpty(message) ? new DssClientException() : new DssClientException(message);
            }
        }
    }
}
