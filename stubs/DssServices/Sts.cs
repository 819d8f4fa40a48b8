// Part of the DssServices stand-in: the identity service's STS part (/idp/api/mydss), written from
// StsClient and MdagStsClient, and the transactions app's sign-document call (/tts). Operations are
// kept through NortaVio.DSS.Operations' OperationManager over an in-memory store; ConfirmationTimeoutSec gives
// their expiry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NortaVio.DSS.DocumentStore.WebApi.Common;
using Newtonsoft.Json.Linq;
using NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos;
using NortaVio.DSS.Operations;
using NortaVio.DSS.Operations.Dto;
using NortaVio.DSS.Operations.Models;
using States = NortaVio.DSS.Operations.Constants.OperationStates;
using Statuses = NortaVio.DSS.Operations.Constants.OperationActionStatuses;

namespace DssServices
{
    /// <summary>
    /// The operations, in memory for the life of the process.
    /// </summary>
    public class MemoryOperationStore : IOperationStore
    {
        /// <summary>
        /// Operations start in the Created state, either from the mydss POST or from the
        /// transactions app's sign call, with one action for the given document and a description
        /// built from the document's name. The GET lists only Created operations, each with its
        /// documents' hash and the hash of their user-friendly preview, or null where there is
        /// none. Confirm accepts a message only when its HMAC over the key's kid, fingerprint and
        /// JSON matches and every action's document is listed with unchanged hashes. A present
        /// DeclinedDocuments array is searched instead of ConfirmedDocuments and declines each
        /// action. Complete sets a found operation to Completed.
        /// </summary>
        private readonly Dictionary<string, Operation> operations = new Dictionary<string, Operation>();

        public Task<string> CreateAsync(Operation operation)
        {
            operations[operation.Id] = operation;
            return Task.FromResult(operation.Id);
        }

        public Task UpdateAsync(Operation operation)
        {
            operations[operation.Id] = operation;
            return Task.CompletedTask;
        }

        public Task<Operation> FindByIdAsync(string id) => Task.FromResult(operations.TryGetValue(id, out var operation) ? operation : null);

        public Task<IList<Operation>> FindByUserIdAsync(string userId)
            => Task.FromResult<IList<Operation>>(operations.Values.Where(o => o.UserId == userId).OrderBy(o => o.CreatedAt).ToList());
    }

    public class Sts
    {
        public const string SigningType = "Signing";

        private readonly Identity identity;
        private readonly DocumentStore documentStore;
        private readonly Analytics analytics;

        public Sts(Settings settings, Identity identity, DocumentStore documentStore, Analytics analytics)
        {
            this.identity = identity;
            this.documentStore = documentStore;
            this.analytics = analytics;
            Operations = new OperationManager(new OperationManagerOptions { ConfirmationTimeoutSec = settings.Int("ConfirmationTimeoutSec") }, new MemoryOperationStore());

            identity.Idp.Add("GET", "api/mydss/operations", List);
            identity.Idp.Add("POST", "api/mydss/operations", c => Reply.Json(Create(Caller(c).User, JsonConvert.DeserializeAnonymousType(c.Text, new { DocumentId = "" }).DocumentId)));
            identity.Idp.Add("POST", "api/mydss/message", Confirm);
            identity.Tts.Add("POST", "users/(?<username>[^/]+)/documents/(?<docId>[^/]+)/sign", SignDocument);
        }

        public OperationManager Operations { get; }

        private Key Caller(Call call) => identity.Caller(call, true).Key;

        /// <summary>
        /// A signing operation for the user over one of the user's documents.
        /// </summary>
        public string Create(User user, string documentId)
        {
            var document = documentStore.Find(user, documentId);
            return Operations.CreateOperationAsync(new CreateOperationInput
            {
                UserId = user.Id,
                Type = SigningType,
                Description = "Подписание документа " + document.Info.Name,
                Actions = new List<CreateOperationActionInput> { new CreateOperationActionInput { DocumentId = documentId } }
            }).GetAwaiter().GetResult().Id;
        }

        /// <summary>
        /// The user's operation, signed by the sign server, is completed.
        /// </summary>
        public void Complete(User user, string operationId)
        {
            if (Operations.GetAsync(new GetOperationInput { Id = operationId ?? string.Empty, UserId = user.Id }).GetAwaiter().GetResult().Operations.Count == 0)
                throw new ReplyException(404, "transaction_not_found");
            Operations.UpdateOperationAsync(new UpdateOperationInput { Id = operationId, State = States.Completed }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The caller's operations that wait for confirmation, or the one with opId.
        /// </summary>
        private Reply List(Call call)
        {
            var key = Caller(call);
            var found = Operations.GetAsync(new GetOperationInput { Id = call.Query["opId"], UserId = key.User.Id }).GetAwaiter().GetResult();
            return Reply.Json(new NortaVio.DSS.MyDss.ApiGateway.Operations.Dtos.GetOperationOutput
            {
                Operations = found.Operations.Where(o => o.State == States.Created).Select(o => new OperationInfoDto
                {
                    TransactionId = o.Id,
                    DocumentCount = o.Actions.Count,
                    ExpiresAt = o.ConfirmBefore,
                    Description = new OperationDescriptionDto { Type = o.Type, Caption = o.Description },
                    Documents = o.Actions.Select(a => Document(key.User, a.DocumentId)).ToList()
                }).ToList()
            });
        }

        private OperationDocumentDto Document(User user, string documentId)
        {
            var document = documentStore.Find(user, documentId);
            var snippet = DocumentStore.Preview(document, PreviewFormat.UserFriendly);
            return new OperationDocumentDto
            {
                Id = documentId,
                Name = document.Info.Name,
                DocumentHash = document.Info.Hash,
                SnippetHash = snippet == null ? null : DocumentStore.Hash(snippet)
            };
        }

        /// <summary>
        /// The approved operation, checked with the confirmation HMAC (kid, fingerprint, the JSON,
        /// with the confirm key): its confirmed documents approve it, its declined ones decline it.
        /// </summary>
        private Reply Confirm(Call call)
        {
            var key = Caller(call);
            var message = JsonConvert.DeserializeAnonymousType(call.Text, new { approvedOperation = "", hmac = new byte[0] });
            var expected = KeyCrypto.Hmac(key.ConfirmKey, Encoding.UTF8.GetBytes(key.Kid + (key.Fingerprint ?? string.Empty) + message.approvedOperation));
            if (message.hmac == null || !expected.SequenceEqual(message.hmac))
                throw new ReplyException(400, "invalid_confirmation", "The confirmation HMAC is wrong.");

            var approved = JObject.Parse(message.approvedOperation);
            var operation = Operations.GetAsync(new GetOperationInput { Id = (string)approved["Id"], UserId = key.User.Id }).GetAwaiter().GetResult().Operations.SingleOrDefault()
                ?? throw new ReplyException(404, "transaction_not_found");
            if (operation.State != States.Created)
                throw new ReplyException(400, "wrong_operation", "The operation is " + operation.State + ".");

            bool decline = approved["DeclinedDocuments"]?.Type == JTokenType.Array;
            var documents = (approved[decline ? "DeclinedDocuments" : "ConfirmedDocuments"] as JArray ?? new JArray()).ToList();
            var actions = new List<UpdateOperationActionInput>();
            foreach (var action in operation.Actions)
            {
                var document = documents.FirstOrDefault(d => (string)d["Id"] == action.DocumentId);
                var stored = Document(key.User, action.DocumentId);
                if (document == null || (string)document["Hash"] != stored.DocumentHash || (string)document["SnippetHash"] != stored.SnippetHash)
                    throw new ReplyException(400, "invalid_confirmation", "Document " + action.DocumentId + " is missing or changed.");
                actions.Add(new UpdateOperationActionInput { Id = action.Id, Status = decline ? Statuses.Declined : Statuses.Approved });
            }

            Operations.UpdateOperationAsync(new UpdateOperationInput
            {
                Id = operation.Id,
                State = decline ? States.Declined : States.Confirmed,
                Actions = actions
            }).GetAwaiter().GetResult();
            analytics.Record(key.User, decline ? Analytics.OperationDeclined : Analytics.OperationConfirmed, (decline ? "Отклонена операция " : "Подтверждена операция ") + operation.Description);
            return Reply.Json(new { });
        }

        /// <summary>
        /// The transactions app asks the user to sign one of the user's documents: an operation
        /// is made and its id comes back as the QR code's data.
        /// </summary>
        private Reply SignDocument(Call call)
        {
            var user = identity.FindUser(call["username"]);
            var opId = Create(user, call["docId"]);
            return Reply.QrCode(new { data = new { opId } });
        }
    }
}
