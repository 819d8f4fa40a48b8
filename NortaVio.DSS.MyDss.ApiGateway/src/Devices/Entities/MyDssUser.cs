/*
 * Stored user: a Uid and the list of that user's devices.
 */
using System.Collections.Generic;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Entities
{
	public class MyDssUser
	{
		public string Uid { get; set; }
		public IList<Device> Devices { get; set; }
	}
}
