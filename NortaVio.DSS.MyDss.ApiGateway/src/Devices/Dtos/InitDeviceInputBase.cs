/*
 * Shared device description for the three registration-style requests. DeviceManager copies these
 * fields into its client requests, but only self-registration copies Alias.
 */
using NortaVio.DSS.Common.UserManagementService;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;
using System.ComponentModel.DataAnnotations;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class InitDeviceInputBase : MdagRequest
	{
		public string DeviceFingerprint { get; set; }
		public string PushAddress { get; set; }
		public int OsType { get; set; }
		public string OsVersion { get; set; }
		public string DeviceModel { get; set; }

		public string DeviceName { get; set; }
		public string Locale { get; set; }
		public int TimeZoneUtcOffset { get; set; }
		public string AppVersion { get; set; }
		public string Phone { get; set; }
		public string Email { get; set; }

		/// <summary>
		/// Raw public key bytes, forwarded by all three registration paths.
		/// </summary>
		public byte[] PublicKey { get; set; }

		public string Alias { get; set; }

	}
}
