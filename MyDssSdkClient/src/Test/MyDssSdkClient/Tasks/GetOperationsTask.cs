/*
 * Options of the enumop verb, which lists operations; kid and opid are optional, and verbose also
 * has the short form -v.
 */
using CommandLine;
using CommandLine.Text;

namespace NortaVio.DSS.Test.MyDssSdkClient.Tasks
{
    [Verb("enumop", HelpText = "Получить список операций.")]
    internal class GetOperationsTask
    {
        [Option("kid", Required = false, HelpText = "Идентификатор ключа аутентификации")]
        public string Kid { get; set; }

        [Option('v', "verbose", Required = false, HelpText = "Вывод подробных данных")]
        public bool Verbose { get; set; }

        /// <summary>
        /// Optional operation identifier; null when omitted.
        /// </summary>
        [Option("opid", Required = false, HelpText = "Идентификатор операции")]
        public string OpID { get; set; }
    }
}
