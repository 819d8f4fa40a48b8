/*
 * Base for managers that call downstream services on behalf of the request's subject. Each
 * Get*Client call builds a fresh client from a configured base address, the current request
 * context and an access token for that service's resource. ExtractAccessToken pulls that token
 * from the subject. A missing input, subject or token surfaces as MdagResultException before any
 * client exists. The result factory methods come from MdagResultProvider.
 */
using NortaVio.DSS.Common.Utils.Middleware;
using NortaVio.DSS.MyDss.ApiGateway.Common.Clients;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Extensions;

namespace NortaVio.DSS.MyDss.ApiGateway.Common
{
    public abstract class MdagManager : MdagResultProvider
    {
        protected readonly MdagConfigurationManager configurationManager;

        /// <summary>
        /// Settable after construction; when null, clients receive a null context rather than
        /// failing.
        /// </summary>
        public RequestContextAccessor RequestContext { get; set; }

        protected MdagManager(MdagConfigurationManager configurationManager)
        {
            this.configurationManager = configurationManager;
        }

        protected MdagSelfUmsClient GetUmsClient(MdagRequest input)
        {
            // The self-service UMS client and the STS client share the IdP address and the
            // IdpResource token; only the UMS client appends "/self".
            return new MdagSelfUmsClient($"{configurationManager.IdpBaseAddress}/self", RequestContext?.Current, ExtractAccessToken(input, configurationManager.IdpResource));
        }

        protected MdagStsClient GetStsClient(MdagRequest input)
        {
            return new MdagStsClient(configurationManager.IdpBaseAddress, RequestContext?.Current, ExtractAccessToken(input, configurationManager.IdpResource));
        }

        protected MdagSignServerClient GetSignServerClient(MdagRequest input)
        {
            return new MdagSignServerClient($"{configurationManager.SignServerBaseAddress}/rest/api", RequestContext?.Current, ExtractAccessToken(input, configurationManager.SignServerResource));
        }

        protected MdagDocumentStoreClient GetDocumentStoreClient(MdagRequest input)
        {
            return new MdagDocumentStoreClient(configurationManager.DocumentStoreBaseAddress, RequestContext?.Current, ExtractAccessToken(input, configurationManager.DocumentStoreResource));
        }

        /// <summary>
        /// Checks run in order: null input gives IvalidInput with no description, while a missing
        /// subject or a null or empty token gives InternalError with a description of the problem,
        /// the latter naming the resource.
        /// </summary>
        private string ExtractAccessToken(MdagRequest input, string resource)
        {
            if (input == null)
                throw new MdagResultException(new MdagResult(MdagErrorCodes.IvalidInput, null));

            if (input.Subject == null)
                throw new MdagResultException(new MdagResult(MdagErrorCodes.InternalError, "Отсутствует информация о субъекте (input.Subject)"));

            var accessToken = input.Subject.GetAccessTokenForResource(resource);

            if (string.IsNullOrEmpty(accessToken))
                throw new MdagResultException(new MdagResult(MdagErrorCodes.InternalError, $"Не удалось получить access token для ресурса {resource}"));

            return accessToken;
        }
    }
}
