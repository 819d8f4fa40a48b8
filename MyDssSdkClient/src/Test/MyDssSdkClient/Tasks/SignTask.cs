/*
 * Options of the sign verb, which confirms an operation, or declines it or sends an invalid code
 * when those switches are set; the Usage examples feed the parser's generated help text.
 */
using CommandLine;
using CommandLine.Text;
using System.Collections.Generic;

namespace NortaVio.DSS.Test.MyDssSdkClient.Tasks
{
    [Verb("sign", HelpText = "Подписать.")]
    internal class SignTask
    {
        [Option("kid", Required = false, HelpText = "Идентификатор ключа аутентификации")]
        public string Kid { get; set; }

        /// <summary>
        /// Optional; the help text calls it the transaction identifier.
        /// </summary>
        [Option("opid", Required = false, HelpText = "Идентификатор транзакции")]
        public string OpId { get; set; }

        [Option("decline", Required = false, HelpText = "Отклонить операцию")]
        public bool Decline { get; set; }

        [Option("invalid", Required = false, HelpText = "Отправить невалидный код")]
        public bool Invalid { get; set; }

        [Option('v', "verbose", Required = false, HelpText = "Вывод подробных данных")]
        public bool Verbose { get; set; }

        /// <summary>
        /// The parser renders each example as a command line built from the options set on its
        /// SignTask instance, so the empty instance shows the bare verb.
        /// </summary>
        [Usage]
        public static IEnumerable<Example> Examples
        {
            get
            {
                yield return new Example("Confirm operation", new SignTask());
                yield return new Example("Confirm specific operation", new SignTask { OpId = "6ac719be-4542-414a-b8c4-26ef3fa05a13" });
                yield return new Example("Decline operation", new SignTask { Decline = true });
                yield return new Example("Send invalid operation code", new SignTask { Invalid = true });
            }
        }
    }
}
