/*
 * Registration input that adds the UserName forwarded by self-registration.
 */
using System.ComponentModel.DataAnnotations;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
    public class InitDeviceInput : InitDeviceInputBase
    {
        public string UserName { get; set; }
    }
}
