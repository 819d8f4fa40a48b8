/*
 * Key types Kauth, Kconf and Kinit, chosen per action through the KeyType setting of the
 * authentication attribute.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Authentication
{
	public enum MyDssKeyTypes
	{
		Kauth,
		Kconf,
		Kinit
	}
}
