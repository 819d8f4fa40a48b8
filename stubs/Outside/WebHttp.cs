// Stand-in for Microsoft.AspNet.WebApi.Versioning (not served here): the version attribute of the
// controllers and the `apiVersion` route constraint.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace Microsoft.Web.Http
{
    /// <summary>
    /// The API version a controller serves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class ApiVersionAttribute : Attribute
    {
        public ApiVersionAttribute(string version)
        {
            Version = Version.Parse(version);
        }

        public Version Version { get; }
    }
}

namespace Microsoft.Web.Http.Versioning
{
    /// <summary>
    /// Matches a route value that is a version declared by the route's controller through
    /// ApiVersionAttribute ("1.0" for [ApiVersion("1.0")]).
    /// </summary>
    public class ApiVersionRouteConstraint : IHttpRouteConstraint
    {
        public bool Match(HttpRequestMessage request, IHttpRoute route, string parameterName, IDictionary<string, object> values, HttpRouteDirection routeDirection)
        {
            if (!values.TryGetValue(parameterName, out var value) || !Version.TryParse(value?.ToString(), out var version))
                return false;

            var actions = route.DataTokens != null && route.DataTokens.TryGetValue("actions", out var a) ? a as HttpActionDescriptor[] : null;
            return actions == null || actions.Any(action => action.ControllerDescriptor
                .GetCustomAttributes<ApiVersionAttribute>(true).Any(v => v.Version == version));
        }
    }
}
