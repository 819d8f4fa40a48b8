/*
 * Base for gateway requests, carrying the caller principal whose access tokens downstream clients
 * use.
 */
using System.Security.Principal;

namespace NortaVio.DSS.MyDss.ApiGateway.Common.Dtos
{
    public abstract class MdagRequest
    {
        public IPrincipal Subject { get; set; }
    }
}
