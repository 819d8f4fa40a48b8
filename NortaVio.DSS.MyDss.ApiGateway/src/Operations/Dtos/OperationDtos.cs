using System.Collections.Generic;
using NortaVio.DSS.MyDss.ApiGateway.Common.Dtos;

namespace NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos
{
    /// <summary>
    /// The caller's waiting operations, or the one with OpId.
    /// </summary>
    public class GetOperationsInput : MdagRequest
    {
        public string OpId { get; set; }
    }

    public class GetOperationOutput
    {
        public IList<OperationInfoDto> Operations { get; set; }
    }

    /// <summary>
    /// An operation waiting for the user: ExpiresAt is Unix time.
    /// </summary>
    public class OperationInfoDto
    {
        public string TransactionId { get; set; }

        public int DocumentCount { get; set; }

        public long ExpiresAt { get; set; }

        public OperationDescriptionDto Description { get; set; }

        public IList<OperationDocumentDto> Documents { get; set; }
    }

    public class OperationDescriptionDto
    {
        public string Type { get; set; }

        public string Caption { get; set; }
    }

    /// <summary>
    /// A document of an operation with the hashes the user confirms.
    /// </summary>
    public class OperationDocumentDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string DocumentHash { get; set; }

        public string SnippetHash { get; set; }
    }

    /// <summary>
    /// The approved operation's JSON (MyDssApprovedOperation) and its HMAC under the confirm key.
    /// </summary>
    public class ApproveRequestInput : MdagRequest
    {
        public string ApprovedOperation { get; set; }

        public byte[] Hmac { get; set; }
    }

    /// <summary>
    /// Signing of one of the caller's documents with a certificate and a signing template.
    /// </summary>
    public class SignRequestInput : MdagRequest
    {
        public string DocId { get; set; }

        public string CertId { get; set; }

        public string SignTemplateId { get; set; }

        public string PinCode { get; set; }
    }

    public class SignRequestOutput
    {
        public string OpId { get; set; }

        public string SignedDocId { get; set; }
    }
}
