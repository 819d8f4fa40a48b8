/*
 * Adds to the shared device fields a Uid that is sent as UserIdentifier.
 */
using System.ComponentModel.DataAnnotations;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
	public class AddNewDeviceInput : InitDeviceInputBase
	{
		public string Uid { get; set; }
    }
}
