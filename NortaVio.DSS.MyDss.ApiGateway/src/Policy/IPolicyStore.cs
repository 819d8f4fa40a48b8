/*
 * Returns an AgPolicy through a single parameterless GetPolicy call.
 */
using NortaVio.DSS.MyDss.ApiGateway.Policy.Entities;

namespace NortaVio.DSS.MyDss.ApiGateway.Policy
{
    public interface IPolicyStore
    {
        AgPolicy GetPolicy();
    }
}
