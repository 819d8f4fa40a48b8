/*
 * Carries the key and registration policy returned by the policy endpoint; PolicyManager.GetPolicy
 * fills it from the policy the Ums client returns.
 */
using NortaVio.DSS.Identity.Models.User;

namespace NortaVio.DSS.MyDss.ApiGateway.Policy.Dtos
{
  public class GetPolicyOutput
  {
    #region Properties

    public bool SelfRegistrationEnabled { get; set; }

    public bool ExternalLoginRequired { get; set; }

    public bool KeyActivationRequired { get; set; }

    public MyDssKeyProtectionFlags KeyProtectionFlags { get; set; }

    /// <summary>
    /// Null unless KeyActivationRequired is true; then holds each available destination as a
    /// string.
    /// </summary>
    public string[] KeyActivationTypes { get; set; }

    public bool MultiusableKinit { get; set; }

    public int ActivationCodeLength { get; set; }

    #endregion
  }
}
