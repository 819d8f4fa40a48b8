/*
 * Verification request whose nonce and profile HMAC are forwarded unchanged to the verify call.
 */
using System.ComponentModel.DataAnnotations;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Devices.Dtos
{
    public class VerifyDeviceInput : MdagRequest
    {
        public string Nonce { get; set; }
        public string ProfileHmac { get; set; }
    }
}
