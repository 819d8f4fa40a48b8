/*
 * Backend resources that an authentication attribute can list for an action.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Authentication
{
	public enum MyDssResources
	{
		SignServer,
		Usms,
		DocumentStore,
		Analytics
	}
}
