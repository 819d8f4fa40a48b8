/*
 * Confirmation request with no fields beyond the inherited request data.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class ConfirmDeviceInput : MdagRequest
	{
	}
}
