/*
 * Holds the CA policies and processing templates that PolicyManager.GetSignServerPolicy assigns
 * straight from the sign server policy.
 */
using System.Collections.Generic;
using NortaVio.DSS.Common.Service;

namespace NortaVio.DSS.MyDss.ApiGateway.Policy.Dtos
{
  public class GetSignServerPolicyOutput
  {
    public IList<DSSRestCAPolicy> CaPolicies { get; set; }
    public IList<ProcessingTemplateInfo> ProcessingTemplates { get; set; }
  }
}
