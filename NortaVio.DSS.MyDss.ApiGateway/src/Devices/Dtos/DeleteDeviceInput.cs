/*
 * Deletion request whose Kid selects the key to delete.
 */
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class DeleteDeviceInput : MdagRequest
    {
		public string Kid { get; set; }
    }
}
