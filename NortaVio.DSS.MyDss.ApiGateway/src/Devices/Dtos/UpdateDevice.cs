/*
 * Update request with phone and email, plus an output holding the full device record.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class UpdateDeviceOutput
	{
		public DeviceDto Device { get; set; }
	}

	public class UpdateDeviceInput : MdagRequest
	{
		public string Phone { get; set; }
		public string Email { get; set; }
	}
}
