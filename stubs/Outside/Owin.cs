// Stand-in for the Owin package (not served here): the application builder that Startup is given.
using System;
using System.Collections.Generic;

namespace Owin
{
    /// <summary>
    /// Builds the request pipeline: middleware types in the order they are added.
    /// </summary>
    public interface IAppBuilder
    {
        /// <summary>
        /// Host properties, such as "host.AppName".
        /// </summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>
        /// Adds a middleware: a Microsoft.Owin.OwinMiddleware type, constructed with the next
        /// middleware followed by args.
        /// </summary>
        IAppBuilder Use(object middleware, params object[] args);
    }
}
