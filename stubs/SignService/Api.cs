// Stand-in for the e-signature service's REST API v5: JSON/PDF/CSV handlers under /api/rest/v5/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SignService
{
    public sealed partial class SignServer
    {
        private Response RouteApi(Request request, string[] p)
        {
            // Only this one integration key is accepted, whereas the service also takes OAuth
            // access tokens in the Access-Token header.
            if (request.Headers["Access-Token"] != integrationKey)
                throw new ServiceException(401, "INVALID_ACCESS_TOKEN", "Access token provided is invalid or has expired");
            string route = request.Method + " " + string.Join("/", p.Select((s, i) => i == 1 && p[0] == "agreements" ? "{id}" : s));
            string id = p.Length > 1 ? p[1] : null;
            switch (route)
            {
                case "GET base_uris": return Json(200, new JObject { ["apiAccessPoint"] = BaseUrl, ["webAccessPoint"] = BaseUrl });
                case "POST users": return CreateUser(ReadJson(request));
                case "POST transientDocuments": ActingUser(request); return CreateTransientDocument(request);
                case "POST agreements": return CreateAgreement(ReadJson(request), ActingUser(request));
                case "GET agreements": return ListAgreements(request, ActingUser(request));
                case "GET agreements/{id}": ActingUser(request); return GetAgreement(FindAgreement(id));
                case "GET agreements/{id}/combinedDocument": ActingUser(request); return CombinedDocument(FindAgreement(id), request);
                case "GET agreements/{id}/formData": ActingUser(request); return FormData(FindAgreement(id));
                case "GET agreements/{id}/auditTrail": ActingUser(request); return Pdf(AuditLines(FindAgreement(id)));
                case "POST libraryDocuments": return CreateLibraryDocument(ReadJson(request), ActingUser(request));
                case "POST views/agreementAssetList":
                    return Json(201, new JObject { ["viewURL"] = BaseUrl + "public/agreements?user=" + WebUtility.UrlEncode(ActingUser(request)) });
                default: throw NotFound(request);
            }
        }

        /// <summary>The account user named by x-api-user ("email:address"), else the first account user.</summary>
        private string ActingUser(Request request)
        {
            string header = request.Headers["x-api-user"];
            // When there is no x-api-user header, the first account user acts, whereas the service
            // acts as the user who owns the token.
            if (header == null && users.Count > 0) return users[0].Email;
            string email = (header ?? "").Trim();
            if (email.StartsWith("email:", StringComparison.OrdinalIgnoreCase)) email = email.Substring(6).Trim();
            User user = FindUser(email);
            if (user == null) throw new ServiceException(401, "INVALID_USER", "Invalid user: '" + email + "' is not a user of this account");
            return user.Email;
        }

        private Agreement FindAgreement(string id) =>
            agreements.FirstOrDefault(a => a.Id == id) ?? throw new ServiceException(404, "INVALID_AGREEMENT_ID", "Agreement '" + id + "' does not exist");

        private static JObject ReadJson(Request request)
        {
            try
            {
                var reader = new JsonTextReader(new StringReader(Encoding.UTF8.GetString(request.Body))) { DateParseHandling = DateParseHandling.None };
                return JObject.Load(reader);
            }
            catch (JsonException ex)
            {
                throw new ServiceException(400, "INVALID_JSON", "Request body is not a JSON object: " + ex.Message);
            }
        }

        private static JToken Prop(JToken token, string name) => (token as JObject)?[name];

        private static string Text(JToken token) => token is JValue v && v.Value != null ? Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture) : null;

        private List<StoredDocument> TransientDocuments(JToken fileInfos)
        {
            var documents = new List<StoredDocument>();
            foreach (JToken fileInfo in (fileInfos as JArray) ?? new JArray())
            {
                string id = Text(Prop(fileInfo, "transientDocumentId"));
                if (id == null || !transientDocuments.TryGetValue(id, out StoredDocument document))
                    throw new ServiceException(400, "INVALID_DOCUMENT_ID", "Transient document '" + id + "' does not exist");
                documents.Add(document);
            }
            return documents;
        }

        private Response CreateUser(JObject body)
        {
            string email = Text(body["email"]);
            if (!IsEmail(email)) throw new ServiceException(400, "INVALID_EMAIL", "Invalid email address: '" + email + "'");
            if (FindUser(email) != null) throw new ServiceException(400, "USER_ALREADY_EXISTS", "User '" + email + "' already exists");
            var user = new User { Id = NewId(), Email = email, FirstName = Text(body["firstName"]), LastName = Text(body["lastName"]) };
            users.Add(user);
            return Json(201, new JObject { ["userId"] = user.Id, ["userStatus"] = "ACTIVE" });
        }

        private Response CreateTransientDocument(Request request)
        {
            List<FormPart> parts = Multipart.Parse(request.ContentType, request.Body);
            FormPart Part(string partName) => parts.FirstOrDefault(x => string.Equals(x.Name, partName, StringComparison.OrdinalIgnoreCase));
            FormPart file = Part("File") ?? throw new ServiceException(400, "MISSING_REQUIRED_PARAM", "The multipart part 'File' is required");
            string name = Part("File-Name")?.Text;
            string mime = Part("Mime-Type")?.Text;
            var document = new StoredDocument
            {
                Id = NewId(),
                Name = string.IsNullOrEmpty(name) ? file.FileName : name,
                MimeType = string.IsNullOrEmpty(mime) ? file.ContentType ?? "application/octet-stream" : mime,
                Bytes = file.Data,
            };
            transientDocuments[document.Id] = document;
            return Json(201, new JObject { ["transientDocumentId"] = document.Id });
        }

        private Response CreateAgreement(JObject body, string sender)
        {
            JToken info = Prop(body, "documentCreationInfo") as JObject
                ?? throw new ServiceException(400, "MISSING_REQUIRED_PARAM", "documentCreationInfo is required");
            DateTime now = DateTime.UtcNow;
            // The recipient settings in documentCreationInfo are never read, so the agreement is
            // created as an unsent draft with no recipients, whereas the service takes the
            // recipients from this request and sends the agreement to them.
            var agreement = new Agreement
            {
                Id = NewId(),
                Name = Text(Prop(info, "name")),
                Message = Text(Prop(info, "message")),
                ExternalId = Text(Prop(Prop(info, "externalId"), "id")),
                Sender = sender,
                Created = now,
                Documents = TransientDocuments(Prop(info, "fileInfos")),
            };
            foreach (JToken field in (Prop(info, "mergeFieldInfo") as JArray) ?? new JArray())
                agreement.MergeFields.Add(new KeyValuePair<string, string>(Text(Prop(field, "fieldName")) ?? "", Text(Prop(field, "defaultValue")) ?? ""));
            agreement.AddEvent(now, "Created by " + sender);
            agreements.Add(agreement);
            return Json(201, new JObject
            {
                ["agreementId"] = agreement.Id,
                ["url"] = BaseUrl + "public/send/" + agreement.Id,
                ["expiration"] = Iso(now.AddDays(3)),
                ["embeddedCode"] = JValue.CreateNull(),
            });
        }

        private Response ListAgreements(Request request, string user)
        {
            request.Query.TryGetValue("externalId", out string externalId);
            var list = new JArray(agreements
                .Where(a => a.Sent != null && Agreement.SameEmail(a.Sender, user) && (externalId == null || a.ExternalId == externalId))
                .OrderBy(a => a.Sent)
                .Select(a => new JObject { ["agreementId"] = a.Id, ["name"] = a.Name, ["displayDate"] = Iso(a.Sent.Value), ["status"] = a.Status }));
            return Json(200, list.Count == 0 ? new JObject() : new JObject { ["userAgreementList"] = list });
        }

        private static Response GetAgreement(Agreement a)
        {
            var sets = a.ParticipantSets().Select(s => new JObject
            {
                ["participantSetMemberInfos"] = new JArray(new JObject { ["email"] = s.Email }),
                ["roles"] = new JArray(s.Roles),
                ["status"] = s.Status,
            });
            string next = a.CurrentSigner;
            var nextSets = new JArray();
            if (next != null) nextSets.Add(new JObject { ["nextParticipantSetMemberInfos"] = new JArray(new JObject { ["email"] = next }) });
            return Json(200, new JObject
            {
                ["agreementId"] = a.Id,
                ["name"] = a.Name,
                ["status"] = a.Status,
                ["participantSetInfos"] = new JArray(sets),
                ["nextParticipantSetInfos"] = nextSets,
            });
        }

        private static Response CombinedDocument(Agreement a, Request request)
        {
            var lines = new List<string> { "Agreement: " + a.Name, "Status: " + a.Status, "" };
            // Only text/plain documents add content, as lines of text; any other document adds
            // just its name, whereas the service renders every document into the combined PDF.
            foreach (StoredDocument document in a.Documents)
            {
                lines.Add("Document: " + document.Name);
                if (document.IsText) lines.Add(Encoding.UTF8.GetString(document.Bytes).TrimStart('\uFEFF').TrimEnd('\r', '\n'));
                lines.Add("");
            }
            lines.Add("Signatures:");
            lines.AddRange(a.Signatures.Select(s => "Signed by " + s.Email + " on " + Iso(s.Time)));
            lines.Add("");
            lines.Add("Form fields:");
            lines.AddRange(a.FormValues().Select(f => f.Key + ": " + f.Value));
            if (request.Query.TryGetValue("auditReport", out string audit) && audit.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                lines.Add("");
                lines.AddRange(AuditLines(a));
            }
            return Pdf(lines);
        }

        private static IEnumerable<string> AuditLines(Agreement a) =>
            new[] { "Audit report", "Agreement: " + a.Name, "Agreement ID: " + a.Id, "Status: " + a.Status, "" }
                .Concat(a.Events.Select(e => Iso(e.Time) + "  " + e.Text));

        private static Response FormData(Agreement a)
        {
            List<KeyValuePair<string, string>> fields = a.FormValues();
            string Csv(string v) => v.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? v : "\"" + v.Replace("\"", "\"\"") + "\"";
            string csv = string.Join(",", fields.Select(f => Csv(f.Key))) + "\r\n" + string.Join(",", fields.Select(f => Csv(f.Value))) + "\r\n";
            return new Response { Status = 200, ContentType = "text/csv; charset=utf-8", Body = Encoding.UTF8.GetBytes(csv) };
        }

        private Response CreateLibraryDocument(JObject body, string owner)
        {
            JToken info = Prop(body, "libraryDocumentCreationInfo") as JObject
                ?? throw new ServiceException(400, "MISSING_REQUIRED_PARAM", "libraryDocumentCreationInfo is required");
            var template = new LibraryDocument
            {
                Id = NewId(),
                Name = Text(Prop(info, "name")),
                Owner = owner,
                SharingMode = Text(Prop(info, "librarySharingMode")),
                TemplateTypes = ((Prop(info, "libraryTemplateTypes") as JArray) ?? new JArray()).Select(Text).ToList(),
                Documents = TransientDocuments(Prop(info, "fileInfos")),
            };
            libraryDocuments[template.Id] = template;
            return Json(201, new JObject
            {
                ["libraryDocumentId"] = template.Id,
                ["url"] = BaseUrl + "public/authoring/" + template.Id,
                ["expiration"] = Iso(DateTime.UtcNow.AddDays(3)),
                ["embeddedCode"] = JValue.CreateNull(),
            });
        }
    }
}
