/*
 * Fetches policy from back-end clients that the MdagManager base creates for the input, and maps
 * it to gateway DTOs wrapped in MdagResult. Both methods follow one pattern: get a client, await
 * its policy, build the output and return Succeeded. An MdagResultException keeps its own result,
 * retyped to the method's output type, while any other exception thrown inside the try becomes an
 * InternalError result carrying the exception message, so failures come back as results rather
 * than exceptions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NortaVio.DSS.MyDss.ApiGateway.Common;
using NortaVio.DSS.MyDss.ApiGateway.Configuration;
using NortaVio.DSS.MyDss.ApiGateway.Policy.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Policy
{
  public class PolicyManager : MdagManager
  {
    #region .ctor

    public PolicyManager(MdagConfigurationManager configurationManager) : base(configurationManager)
    {
    }

    #endregion

    #region Methods

    public async Task<MdagResult<GetPolicyOutput>> GetPolicy(GetPolicyInput input)
    {
      try
      {
        var client = GetUmsClient(input);

        var policy = await client.GetPolicy();

        var res = new GetPolicyOutput
        {
          ExternalLoginRequired = false,
          KeyActivationRequired = policy.MyDssActivationRequirements.ActivationRequired,
          KeyProtectionFlags = policy.MyDssKeyProtectionFlags,
          SelfRegistrationEnabled = policy.MyDssSelfRegEnabled,
          MultiusableKinit = policy.MyDssMultiusableKInit,
          ActivationCodeLength = policy.MyDssActivationCodeLength
        };

        // Destinations are listed only when activation is required; otherwise KeyActivationTypes
        // stays null. Each destination is turned into its ToString name.
        if (policy.MyDssActivationRequirements.ActivationRequired)
          res.KeyActivationTypes = policy.MyDssActivationRequirements.AvailableDestinations
            .Select(ad => ad.ToString()).ToArray();

        return Succeeded(res);
      }
      catch (MdagResultException e)
      {
        // OfType gives the failure this method's result type without changing its error.
        return e.MdagResult.OfType<GetPolicyOutput>();
      }
      catch (Exception e)
      {
        return new MdagResult<GetPolicyOutput>(MdagErrorCodes.InternalError, e.Message);
      }
    }

    public async Task<MdagResult<GetSignServerPolicyOutput>> GetSignServerPolicy(GetSignServerPolicyInput input)
    {
      try
      {
        var client = GetSignServerClient(input);

        var policy = await client.GetPolicyAsync();

        // The lists are passed on as the client returned them, with no filtering.
        return Succeeded(new GetSignServerPolicyOutput
        {
          CaPolicies = policy.CAPolicy,
          ProcessingTemplates = policy.ProcessingTemplates
        });
      }
      catch (MdagResultException e)
      {
        return e.MdagResult.OfType<GetSignServerPolicyOutput>();
      }
      catch (Exception e)
      {
        return new MdagResult<GetSignServerPolicyOutput>(MdagErrorCodes.InternalError, e.Message);
      }
    }

    #endregion


  }
}
