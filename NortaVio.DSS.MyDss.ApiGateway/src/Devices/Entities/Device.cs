/*
 * Stored device entity with two key blobs. Its validity window is held as DateTime values, unlike
 * the long values in the DTOs.
 */
using System;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Entities
{
	public class Device
	{
		public string Kid { get; set; }
		public string Uid { get; set; }
		public string DeviceName { get; set; }
		public byte[] AuthKeyBlob { get; set; }
		public byte[] ConfirmKeyBlob { get; set; }
		public DateTime NotBefore { get; set; }
		public DateTime NotAfter { get; set; }
		public string State { get; set; }
	}
}
