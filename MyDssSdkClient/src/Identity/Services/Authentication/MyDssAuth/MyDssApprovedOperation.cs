/*
 * Holds an operation being confirmed: its id, a long timestamp, type, caption, the lists of
 * confirmed and declined documents, and string parameters. MdagClient serializes it to JSON and
 * signs that text with the device's confirmation key.
 */
using System.Collections.Generic;

namespace NortaVio.DSS.Identity.Services.Authentication.MyDssAuth
{
    public class MyDssApprovedOperation
    {
        public string Id { get; set; }

        //OperationCreationTime
        public long TimeStamp { get; set; }

        public string Type { get; set; }

        public string Caption { get; set; }

        public IList<MyDssConfirmedDocument> ConfirmedDocuments { get; set; }

        public IList<MyDssDeclinedDocument> DeclinedDocuments { get; set; }

        public IDictionary<string, string> Parameters { get; set; }
    }
}
