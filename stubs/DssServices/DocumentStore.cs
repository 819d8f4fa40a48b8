// Part of the DssServices stand-in: the document store (/documentstore), written from
// DocumentStoreClient. Documents keep their name, bytes and SHA-256 hash per user; the snippet
// (UserFriendly) and printable previews are the templates given at upload with "{name}" and
// "{size}" filled in, and exist only when their template was given. The converted content is the
// stored bytes (a renderer is not rebuilt); a page is 60 lines of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using NortaVio.DSS.DocumentStore.WebApi.Common;
using NortaVio.DSS.DocumentStore.WebApi.Documents.Models;

namespace DssServices
{
    public class DocumentStore
    {
        public const int PageLines = 60;

        public class Document
        {
            public DocumentInfo Info;
            public User User;
            public byte[] Content;
            public string SnippetTemplate;
            public string DocumentTemplate;
        }

        private readonly Identity identity;
        private readonly Analytics analytics;
        private readonly Dictionary<string, Document> documents = new Dictionary<string, Document>();

        public DocumentStore(Identity identity, Analytics analytics)
        {
            this.identity = identity;
            this.analytics = analytics;
            Router = new Router();
            Router.Add("POST", "api/documents", Upload);
            Router.Add("GET", "api/documents/(?<id>[^/]+)", c => Reply.Json(Find(c).Info));
            Router.Add("GET", "api/documents/(?<id>[^/]+)/content", c => Reply.Bytes(Find(c).Content));
            Router.Add("GET", "api/documents/(?<id>[^/]+)/preview/(?<format>\\w+)", Preview);
            Router.Add("GET", "api/documents/(?<id>[^/]+)/converted", Converted);
        }

        public Router Router { get; }

        public static string Hash(byte[] data)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(data));
        }

        public Document Find(User user, string id)
        {
            return documents.TryGetValue(id, out var document) && document.User == user
                ? document
                : throw new ReplyException(404, "document_not_found");
        }

        private Document Find(Call call) => Find(identity.Caller(call, true).Key.User, call["id"]);

        private Reply Upload(Call call)
        {
            var user = identity.Caller(call, true).Key.User;
            var content = new ByteArrayContent(call.Body);
            content.Headers.ContentType = MediaTypeHeaderValue.Parse(call.Headers["Content-Type"]);
            var parts = content.ReadAsMultipartAsync().GetAwaiter().GetResult().Contents;
            var info = JObject.Parse(parts.Single(p => p.Headers.ContentDisposition.Name.Trim('"') == "info").ReadAsStringAsync().Result);
            var bytes = parts.Single(p => p.Headers.ContentDisposition.Name.Trim('"') == "content").ReadAsByteArrayAsync().Result;

            var document = Add(user, info["Name"]?.Value<string>(), bytes, info["SnippetTemplate"]?.Value<string>(), info["DocumentTemplate"]?.Value<string>());
            return Reply.Json(new PostDocumentResult { DocumentId = document.Info.Id });
        }

        public Document Add(User user, string name, byte[] bytes, string snippetTemplate, string documentTemplate)
        {
            var document = new Document
            {
                User = user,
                Content = bytes,
                SnippetTemplate = snippetTemplate,
                DocumentTemplate = documentTemplate,
                Info = new DocumentInfo { Id = Guid.NewGuid().ToString("N"), Name = name, FileSize = bytes.Length, Hash = Hash(bytes) }
            };
            documents[document.Info.Id] = document;
            analytics.Record(user, Analytics.DocumentUploaded, "Загружен документ " + name);
            return document;
        }

        public static byte[] Preview(Document document, PreviewFormat format)
        {
            var template = format == PreviewFormat.UserFriendly ? document.SnippetTemplate : document.DocumentTemplate;
            return template == null ? null : Encoding.UTF8.GetBytes(template
                .Replace("{name}", document.Info.Name)
                .Replace("{size}", document.Info.FileSize.ToString()));
        }

        private Reply Preview(Call call)
        {
            var document = Find(call);
            if (!Enum.TryParse(call["format"], out PreviewFormat format))
                throw new ReplyException(400, "invalid_format");
            var preview = Preview(document, format) ?? throw new ReplyException(404, "preview_not_found", "No template for the " + format + " preview.");
            var reply = Reply.Bytes(preview, "text/html");
            reply.Headers["X-Content-Hash"] = Hash(preview);
            return reply;
        }

        private Reply Converted(Call call)
        {
            var document = Find(call);
            if (call.Query["first"] == null)
                return Reply.Bytes(document.Content);

            var lines = Encoding.UTF8.GetString(document.Content).Split('\n');
            int pages = (lines.Length + PageLines - 1) / PageLines;
            int first = int.Parse(call.Query["first"]), count = int.Parse(call.Query["count"] ?? "1");
            if (first < 1 || count < 1)
                throw new ReplyException(400, "invalid_params", "Pages are counted from 1.");
            var text = string.Join("\n", lines.Skip((first - 1) * PageLines).Take(count * PageLines));
            var reply = Reply.Bytes(Encoding.UTF8.GetBytes(text));
            reply.Headers["X-Page-Count"] = pages.ToString();
            return reply;
        }
    }
}
