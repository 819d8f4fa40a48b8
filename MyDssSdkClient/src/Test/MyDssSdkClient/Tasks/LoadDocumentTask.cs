/*
 * Options of the loaddoc verb, which uploads a file to the server.
 */
using CommandLine;
using CommandLine.Text;

namespace NortaVio.DSS.Test.MyDssSdkClient.Tasks
{
    [Verb("loaddoc", HelpText = "Загрузить документ на сервер.")]
    internal class LoadDocumentTask
    {
        [Option("kid", Required = false, HelpText = "Идентификатор ключа аутентификации")]
        public string Kid { get; set; }

        /// <summary>
        /// Required, so parsing fails when --path is missing.
        /// </summary>
        [Option("path", Required = true, HelpText = "Путь к файлу для загрузки на сервер")]
        public string Path { get; set; }
    }
}
