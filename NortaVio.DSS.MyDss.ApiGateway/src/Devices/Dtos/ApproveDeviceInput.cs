/*
 * Approval request carrying only the Kid passed to the approve call.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class ApproveDeviceInput : MdagRequest
	{
		public string Kid { get; set; }
	}
}
