/*
 * String constants naming two formats, printable and raw.
 */
namespace NortaVio.DSS.MyDss.ApiGateway.Data
{
    public static class FormatTypes
    {
        public const string Printable = "printable";

        public const string Raw = "raw";
    }
}
