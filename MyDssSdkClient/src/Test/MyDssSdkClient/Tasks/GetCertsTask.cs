/*
 * Options of the enumcerts verb, which, per its help text, lists the user's certificates.
 */
using CommandLine;
using CommandLine.Text;

namespace NortaVio.DSS.Test.MyDssSdkClient.Tasks
{
    [Verb("enumcerts", HelpText = "Получить список сертификатов пользователя.")]
    internal class GetCertsTask
    {
        /// <summary>
        /// Optional; null when not passed.
        /// </summary>
        [Option("kid", Required = false, HelpText = "Идентификатор ключа аутентификации")]
        public string Kid { get; set; }
    }
}
