/*
 * Options of the regdev verb, which registers an anonymous device.
 */
using CommandLine;

namespace NortaVio.DSS.Test.MyDssSdkClient.Tasks
{
    [Verb("regdev", HelpText = "Зарегистрировать анонимное устройство.")]
    internal class RegDeviceTask
    {
        [Option("alias", Required = false, HelpText = "Идентификатор устройства")]
        public string Alias { get; set; }

        /// <summary>
        /// Nullable with a default of true, so it holds true when omitted.
        /// </summary>
        [Option("confirm", Required = false, Default = true, HelpText = "Подтвердить установку ключей на устройство")]
        public bool? Confirm { get; set; }
    }
}
