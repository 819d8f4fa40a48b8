/*
 * Options of the verify verb, which confirms that a device is attached to an account.
 */
using CommandLine;

namespace NortaVio.DSS.Test.MyDssSdkClient.Tasks
{
    [Verb("verify", HelpText = "Подтвердить присоединение устройства к УЗ.")]
    internal class VerifyDeviceTask
    {
        [Option("kid", Required = false, HelpText = "Идентификатор ключа аутентификации")]
        public string Kid { get; set; }
    }
}
