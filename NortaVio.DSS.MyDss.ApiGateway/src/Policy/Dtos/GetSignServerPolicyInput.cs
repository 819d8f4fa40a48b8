using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Policy.Dtos
{
  /// <summary>
  /// Declares no members; all request data comes from MdagRequest.
  /// </summary>
  public class GetSignServerPolicyInput : MdagRequest

  {
  }
}
