/*
 * Carries a key id and a key type, the data, HMAC and nonce bytes, and the allowed key states as a
 * string.
 */
namespace NortaVio.DSS.Identity.Services.Authentication.MyDssAuth
{
	public class QuaziJws
	{
		public string KeyId { get; set; }

		public string KeyType { get; set; }

		public byte[] Data { get; set; }

		public byte[] Hmac { get; set; }

		public byte[] Nonce { get; set; }

		public string AllowedKeyStates { get; set; }
	}
}
