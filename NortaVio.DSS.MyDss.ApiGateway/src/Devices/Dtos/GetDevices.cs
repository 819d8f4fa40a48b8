/*
 * Request and response shapes for listing devices and for one device's status. DeviceInfoDto is
 * the lighter device view without key material, and both outputs share it.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;
using System.Collections.Generic;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class GetDevicesInput : MdagRequest
    {
		/// <summary>
		/// Optional filter; null or empty lists every device.
		/// </summary>
		public string kid { get; set; }
	}

	public class GetNewDeviceStatusOutput
	{
		public DeviceInfoDto Device { get; set; }
	}

	public class GetDevicesOutput
	{
		public IList<DeviceInfoDto> Devices { get; set; }
	}

	public class DeviceInfoDto
	{
		public string Kid { get; set; }
		public string Uid { get; set; }
		public string UserName { get; set; }
		public string Profile { get; set; }
		public string DeviceName { get; set; }
		public long NotBefore { get; set; }
		public long NotAfter { get; set; }
		public string State { get; set; }
		public bool NonceRequired { get; set; }
	}
}
