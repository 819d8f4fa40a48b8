/*
 * Tags for where an error came from; Mdag is 0 and the others count up from 1.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Common
{
    public enum MdagErrorSources
    {
        Mdag = 0,
        Sts,
        SelfUms,
        SignServer,
        DocumentStore,
        Audit
    }
}
