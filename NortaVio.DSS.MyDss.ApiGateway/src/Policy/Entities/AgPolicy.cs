namespace NortaVio.DSS.MyDss.ApiGateway.Policy.Entities
{
  /// <summary>
  /// Policy entity kept by IPolicyStore. Unset flags are false and KeyActivationType is null.
  /// </summary>
  public class AgPolicy
  {
    #region Properties

    public bool SelfRegistrationEnabled { get; set; }

    /// <summary>
    /// Включен ли вход с внешним провайдером.
    /// </summary>
    public bool ExternalLoginRequired {get; set;}

    public bool KeyActivationRequired { get; set; }

    public string KeyActivationType { get; set; }

    #endregion
  }
}
