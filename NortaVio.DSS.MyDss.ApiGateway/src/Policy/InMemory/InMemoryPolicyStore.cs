/*
 * Serves one AgPolicy held in memory, built by the parameterless constructor or supplied by the
 * caller; GetPolicy returns that same instance every time.
 */
using System;
using NortaVio.DSS.MyDss.ApiGateway.Policy.Entities;

namespace NortaVio.DSS.MyDss.ApiGateway.Policy.InMemory
{
  public class InMemoryPolicyStore : IPolicyStore
  {
    private readonly AgPolicy policy;

    #region .ctor

    public InMemoryPolicyStore()
    {
      // Only self-registration is on; the other flags stay false and KeyActivationType stays null.
      policy = new AgPolicy
      {
        SelfRegistrationEnabled = true
        
      };
    }

    public InMemoryPolicyStore(AgPolicy policy)
    {
      this.policy = policy ?? throw new ArgumentNullException(nameof(policy));
    }

    #endregion

    #region Methods

    public AgPolicy GetPolicy()
    {
      return policy;
    }

    #endregion
  }
}
