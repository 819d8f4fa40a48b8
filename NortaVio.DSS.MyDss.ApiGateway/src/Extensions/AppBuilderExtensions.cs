/*
 * Reads the host-supplied application name from the OWIN properties and shortens it to two path
 * segments.
 */
using System;
using Owin;

namespace NortaVio.DSS.MyDss.ApiGateway.Extensions
{
    public static class AppBuilderExtensions
    {
        public static string GetApplicationName(this IAppBuilder app)
        {
            object value = null;
            if (!app.Properties.TryGetValue("host.AppName", out value))
            {
                throw new InvalidOperationException("Вызывающий хост не передал название приложения.");
            }
            string appName = (string)value;
            string[] split = appName.Split('/');
            // Keeps segments 3 and 5: "/a/b/7/c/site" gives "7/site". A name with fewer than six
            // segments throws.
            return split[3] + "/" + split[5];
        }
    }
}
