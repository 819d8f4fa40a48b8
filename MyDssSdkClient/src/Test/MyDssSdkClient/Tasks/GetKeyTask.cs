/*
 * Options of the getkey verb, whose help text describes initializing the emulator: registering the
 * device, creating the account, confirming the device and issuing a certificate.
 */
using CommandLine;
using CommandLine.Text;

namespace NortaVio.DSS.Test.MyDssSdkClient.Tasks
{
    [Verb("getkey", HelpText = "Инициализировать эмулятор: зарегистрировать устройство, создать УЗ, подтвердить устройство, выпустить сертификат")]
    internal class GetKeyTask
    {
        [Option("username", Required = true, HelpText = "Логин пользователя")]
        public string UserName { get; set; }

        [Option("phone", Required = false, HelpText = "Номер телефона пользователя")]
        public string PhoneNumber { get; set; }

        /// <summary>
        /// A plain switch, false unless given.
        /// </summary>
        [Option("cert", Required = false, Default = false, HelpText = "Выпустить сертификат пользователю")]
        public bool EnrollCertificate { get; set; }
    }
}
