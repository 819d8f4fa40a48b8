/*
 * Rejection request carrying only the Kid passed to the reject call.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class RejectDeviceInput : MdagRequest
	{
		public string Kid { get; set; }
	}
}
