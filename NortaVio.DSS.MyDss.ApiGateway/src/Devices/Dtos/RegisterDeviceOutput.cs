/*
 * Output of all three registration paths, holding the full device record.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class RegisterDeviceOutput
	{
		public DeviceDto Device { get; set; }
	}
}
