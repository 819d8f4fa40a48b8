/*
 * Exposes two versioned GET endpoints that pass the request input to PolicyManager and turn its
 * result into HTTP: the value with 200 OK on success, a fault response built from the result
 * otherwise. The general policy route uses service authentication against the Usms resource, while
 * the sign server route uses user authentication with a set of allowed key states.
 */
using System.Threading.Tasks;
using System.Web.Http;
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.MyDss.ApiGateway.Authentication;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Infrastructure;
using NortaVio.DSS.MyDss.ApiGateway.Policy.Dtos;
using Microsoft.Web.Http;

namespace NortaVio.DSS.MyDss.ApiGateway.Policy
{
  [ApiVersion("1.0")]
  [ValidateModel]
  public class PolicyController : MdagApiController
  {
    #region Fields

    private readonly PolicyManager policyManager;

    #endregion

    #region .ctor

    /// <summary>
    /// The manager is resolved from the container where Startup registers it.
    /// </summary>
    public PolicyController(PolicyManager policyManager)
    {
      this.policyManager = policyManager;
    }

    #endregion

    #region Methods

    [Route("v{version:apiVersion}/policy", Name = "v1-policy-get")]
    [MdagServiceAuthenticate(MyDssResources.Usms)]
    [MdagRequest]
    public async Task<IHttpActionResult> Get([MdagRequestInit]  GetPolicyInput input)
    {
      var result = await policyManager.GetPolicy(input);

      if (!result.Succeeded) return CreateFaultResponse(result);

      return Ok(result.Value);
    }

    [Route("v{version:apiVersion}/policy/signserver", Name = "v1-policy-signserver-get")]
    [MdagAuthenticate(AllowedKeyStates = MyDssKeyState.KeyActivationAvailable | MyDssKeyState.KeyExpired | MyDssKeyState.MaxKeyActivationTriesExceeded)]
    [MdagRequest]
    public async Task<IHttpActionResult> GetSignServerPolicy([MdagRequestInit] GetSignServerPolicyInput input)
    {
      var result = await policyManager.GetSignServerPolicy(input);

      if (!result.Succeeded)
        return CreateFaultResponse(result);

      return Ok(result.Value);
    }


    #endregion
  }
}
