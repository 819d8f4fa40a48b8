/*
 * Options of the enumkey verb, which lists the emulator's keys.
 */
using CommandLine;

namespace NortaVio.DSS.Test.MyDssSdkClient.Tasks
{
    [Verb("enumkey", HelpText = "Перечислить ключи эмулятора.")]
    internal class EnumKeysTask
    {
        /// <summary>
        /// Holds true when the option is not given.
        /// </summary>
        [Option("state", Required = false, Default = true, HelpText = "Проверить статус ключа на сервере.")]
        public bool? UpdateState { get; set; }
    }
}
