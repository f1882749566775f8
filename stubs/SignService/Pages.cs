// Stand-in for the e-signature service's REST API v5: the human-facing HTML pages under /public/
// (send, sign, recall, template authoring and the user's agreement list).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace SignService
{
    public sealed partial class SignServer
    {
        /// <summary>
        /// Who is acting comes only from the email in the query or the posted form, and no sign-in
        /// is checked, so anyone who knows the sender's or the current signer's address can recall
        /// or sign. The hosted e-signature service it imitates ties these actions to an
        /// authenticated sender or to the signer's own signing link.
        /// </summary>
        private Response RoutePage(Request request, string[] p)
        {
            string route = request.Method + " " + p[0] + (p.Length == 2 ? "/{id}" : p.Length > 2 ? "/..." : "");
            string id = p.Length == 2 ? p[1] : null;
            var form = request.Method == "POST" ? ParseForm(Encoding.UTF8.GetString(request.Body)) : new List<KeyValuePair<string, string>>();
            string Field(string name) => form.Where(f => f.Key == name).Select(f => f.Value).FirstOrDefault();
            switch (route)
            {
                case "GET send/{id}": return SendPage(FindAgreement(id));
                case "POST send/{id}": return Send(FindAgreement(id), Field("recipients"));
                case "GET sign/{id}":
                    request.Query.TryGetValue("email", out string email);
                    return SignPage(FindAgreement(id), email);
                case "POST sign/{id}": return Sign(FindAgreement(id), Field("email"), form.Where(f => f.Key != "email").ToList());
                case "POST recall/{id}": return Recall(FindAgreement(id), Field("email"));
                case "GET authoring/{id}": return AuthoringPage(id);
                case "GET agreements":
                    request.Query.TryGetValue("user", out string user);
                    return AgreementListPage(user);
                default: throw NotFound(request);
            }
        }

        private static ServiceException BadPage(string message) => new ServiceException(400, "BAD_REQUEST", message);

        private static string H(string s) => WebUtility.HtmlEncode(s ?? "");

        private static Response Page(int status, string title, string body) => new Response
        {
            Status = status,
            ContentType = "text/html; charset=utf-8",
            Body = Encoding.UTF8.GetBytes("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + H(title) + "</title></head>\n<body><h1>"
                + H(title) + "</h1>\n" + body + "\n</body></html>\n"),
        };

        private static Response ErrorPage(ServiceException ex) => Page(ex.Status, "Error", "<p class=\"error\">" + H(ex.Message) + "</p>");

        private static string DocumentList(IEnumerable<StoredDocument> documents) =>
            "<ul>" + string.Concat(documents.Select(d => "<li>" + H(d.Name) + "</li>")) + "</ul>";

        private static Response SendPage(Agreement a)
        {
            if (a.Status != Agreement.Draft) throw BadPage("Agreement '" + a.Name + "' has already been sent or recalled (" + a.Status + ").");
            return Page(200, "Send " + a.Name,
                "<p>Sender: " + H(a.Sender) + "</p><p>Message: " + H(a.Message) + "</p>\n<h2>Documents</h2>" + DocumentList(a.Documents)
                + "\n<form method=\"post\" action=\"/public/send/" + H(a.Id) + "\">"
                + "<label>Recipients, in signing order: <textarea name=\"recipients\"></textarea></label> <button type=\"submit\">Send</button></form>");
        }

        private static Response Send(Agreement a, string recipientText)
        {
            if (a.Status != Agreement.Draft) throw BadPage("Agreement '" + a.Name + "' has already been sent or recalled (" + a.Status + ").");
            List<string> recipients = (recipientText ?? "").Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (recipients.Count == 0) throw BadPage("No recipients were given.");
            string bad = recipients.FirstOrDefault(r => !IsEmail(r));
            if (bad != null) throw BadPage("Not a valid email address: " + bad);
            a.Send(recipients, DateTime.UtcNow);
            return Page(200, "Agreement sent",
                "<p>Agreement '" + H(a.Name) + "' was sent for signature to " + H(string.Join(", ", recipients)) + ". Waiting for " + H(a.CurrentSigner) + " to sign.</p>");
        }

        private static void CheckTurn(Agreement a, string email)
        {
            if (a.Status != Agreement.OutForSignature) throw BadPage("Agreement '" + a.Name + "' is not out for signature (" + a.Status + ").");
            if (!Agreement.SameEmail(email, a.CurrentSigner)) throw BadPage("It is not the turn of '" + email + "' to sign agreement '" + a.Name + "'.");
        }

        private static Response SignPage(Agreement a, string email)
        {
            CheckTurn(a, email);
            return Page(200, "Sign " + a.Name,
                "<p>Signer: " + H(email) + "</p><p>Message: " + H(a.Message) + "</p>\n<h2>Documents</h2>" + DocumentList(a.Documents)
                + "\n<form method=\"post\" action=\"/public/sign/" + H(a.Id) + "\"><input type=\"hidden\" name=\"email\" value=\"" + H(email) + "\">"
                + string.Concat(a.MergeFields.Select(f => "<p><label>" + H(f.Key) + " <input name=\"" + H(f.Key) + "\" value=\"" + H(f.Value) + "\"></label></p>"))
                + "<button type=\"submit\">Sign</button></form>");
        }

        private static Response Sign(Agreement a, string email, List<KeyValuePair<string, string>> values)
        {
            CheckTurn(a, email);
            a.Sign(a.CurrentSigner, values, DateTime.UtcNow);
            string after = a.Status == Agreement.Signed ? "All recipients have signed; the agreement is complete." : "Waiting for " + a.CurrentSigner + " to sign.";
            return Page(200, "Agreement signed", "<p>" + H(email) + " signed agreement '" + H(a.Name) + "'. " + H(after) + "</p>");
        }

        private static Response Recall(Agreement a, string email)
        {
            if (!Agreement.SameEmail(email, a.Sender)) throw BadPage("Only the sender may recall agreement '" + a.Name + "'.");
            if (a.Status != Agreement.Draft && a.Status != Agreement.OutForSignature) throw BadPage("Agreement '" + a.Name + "' can no longer be recalled (" + a.Status + ").");
            a.Recall(a.Sender, DateTime.UtcNow);
            return Page(200, "Agreement recalled", "<p>Agreement '" + H(a.Name) + "' was recalled by " + H(a.Sender) + ".</p>");
        }

        private Response AuthoringPage(string id)
        {
            if (id == null || !libraryDocuments.TryGetValue(id, out LibraryDocument template))
                throw new ServiceException(404, "INVALID_LIBRARY_DOCUMENT_ID", "There is no library template '" + id + "'.");
            return Page(200, "Template " + template.Name,
                "<p>Owner: " + H(template.Owner) + "</p><p>Sharing: " + H(template.SharingMode) + "</p>\n<h2>Documents</h2>" + DocumentList(template.Documents));
        }

        private Response AgreementListPage(string user)
        {
            if (string.IsNullOrEmpty(user)) throw BadPage("The user query parameter is required.");
            return Page(200, "Agreements of " + user,
                "<table><tr><th>Name</th><th>Status</th></tr>"
                + string.Concat(agreements.Where(a => a.Involves(user)).Select(a => "<tr><td>" + H(a.Name) + "</td><td>" + H(a.Status) + "</td></tr>"))
                + "</table>");
        }
    }
}
