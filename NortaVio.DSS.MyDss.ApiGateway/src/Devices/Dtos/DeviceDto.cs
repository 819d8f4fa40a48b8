/*
 * Full device record returned by registration calls. It holds raw key material as byte arrays and
 * keeps the validity window as long values rather than dates.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class DeviceDto
	{
		public string Kid { get; set; }
		public string Uid { get; set; }
		public string UserName { get; set; }
		public string Alias { get; set; }

		public byte[] PublicKey { get; set; }
		public byte[] EncryptedBlobs { get; set; }
		public byte[] Seed { get; set; }

		public long NotBefore { get; set; }
		public long NotAfter { get; set; }
		public string State { get; set; }
		public bool ActivationRequired { get; set; }
		public string ServiceUrl { get; set; }
		public bool NonceRequired { get; set; }

	}
}
