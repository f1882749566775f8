// Stand-in for the e-signature service's REST API v5: HTTP listener on 127.0.0.1, request parsing,
// routing and shared state (guarded by one lock). API handlers are in Api.cs, HTML pages in Pages.cs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SignService
{
    internal sealed class ServiceException : Exception
    {
        public readonly int Status;
        public readonly string Code;

        public ServiceException(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }
    }

    internal sealed class Request
    {
        public string Method, ContentType;
        public string[] Segments;
        public Dictionary<string, string> Query;
        public NameValueCollection Headers;
        public byte[] Body;
    }

    internal sealed class Response
    {
        public int Status;
        public string ContentType;
        public byte[] Body;
    }

    public sealed partial class SignServer : IDisposable
    {
        private readonly object gate = new object();
        private readonly HttpListener listener = new HttpListener();
        private readonly string integrationKey;
        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, StoredDocument> transientDocuments = new Dictionary<string, StoredDocument>();
        private readonly List<Agreement> agreements = new List<Agreement>();
        private readonly Dictionary<string, LibraryDocument> libraryDocuments = new Dictionary<string, LibraryDocument>();
        private bool disposed;

        public SignServer(int port, string integrationKey, IEnumerable<string> userEmails)
        {
            Port = port;
            this.integrationKey = integrationKey ?? throw new ArgumentNullException(nameof(integrationKey));
            foreach (string email in userEmails ?? Enumerable.Empty<string>())
                users.Add(new User { Id = NewId(), Email = email });
        }

        /// <summary>The listening port (the chosen free port once started, when 0 was given).</summary>
        public int Port { get; private set; }

        /// <summary>http://127.0.0.1:port/ with a trailing slash.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        /// <summary>
        /// Serves plain HTTP on the loopback address only, unlike the hosted service, which is
        /// reached over HTTPS. Clients of this stub therefore have to be pointed at BaseUrl and
        /// must run on the same machine.
        /// </summary>
        public void Start()
        {
            if (Port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "SignServer" }.Start();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            listener.Close();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // listener stopped
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            Response response;
            try
            {
                Request request = ReadRequest(context.Request);
                lock (gate) response = Route(request);
            }
            catch (Exception ex)
            {
                response = ErrorJson(new ServiceException(500, "INTERNAL_ERROR", ex.Message));
            }
            try
            {
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (Exception) { } // client went away
        }

        private static Request ReadRequest(HttpListenerRequest r)
        {
            var body = new MemoryStream();
            r.InputStream.CopyTo(body);
            string raw = r.RawUrl;
            int q = raw.IndexOf('?');
            string path = q < 0 ? raw : raw.Substring(0, q);
            return new Request
            {
                Method = r.HttpMethod.ToUpperInvariant(),
                ContentType = r.ContentType,
                // Splitting drops empty segments, which collapses repeated slashes.
                Segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray(),
                Query = ParseForm(q < 0 ? "" : raw.Substring(q + 1))
                    .GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First().Value, StringComparer.OrdinalIgnoreCase),
                Headers = r.Headers,
                Body = body.ToArray(),
            };
        }

        private Response Route(Request request)
        {
            string[] s = request.Segments;
            bool api = s.Length > 3 && s[0] == "api" && s[1] == "rest" && s[2] == "v5";
            try
            {
                if (api) return RouteApi(request, s.Skip(3).ToArray());
                if (s.Length > 1 && s[0] == "public") return RoutePage(request, s.Skip(1).ToArray());
                throw NotFound(request);
            }
            catch (ServiceException ex)
            {
                return api || ex.Code == "NOT_FOUND" ? ErrorJson(ex) : ErrorPage(ex);
            }
        }

        // ---- shared helpers ----

        private static ServiceException NotFound(Request request) =>
            new ServiceException(404, "NOT_FOUND", "No such resource: " + request.Method + " /" + string.Join("/", request.Segments));

        private static string NewId() => Guid.NewGuid().ToString("N");

        private static string Iso(DateTime time) => time.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);

        private static bool IsEmail(string s) => s != null && Regex.IsMatch(s, @"^[^@\s,;<>""]+@[^@\s,;<>""]+\.[^@\s,;<>"".]+$");

        private User FindUser(string email) => users.FirstOrDefault(u => Agreement.SameEmail(u.Email, email));

        private static List<KeyValuePair<string, string>> ParseForm(string s)
        {
            var pairs = new List<KeyValuePair<string, string>>();
            foreach (string pair in s.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                pairs.Add(new KeyValuePair<string, string>(
                    WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq)),
                    WebUtility.UrlDecode(eq < 0 ? "" : pair.Substring(eq + 1))));
            }
            return pairs;
        }

        private static Response Json(int status, JToken json) =>
            new Response { Status = status, ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None)) };

        private static Response ErrorJson(ServiceException ex) =>
            Json(ex.Status, new JObject { ["code"] = ex.Code, ["message"] = ex.Message });

        private static Response Pdf(IEnumerable<string> lines) =>
            new Response { Status = 200, ContentType = "application/pdf", Body = SignService.Pdf.Render(lines) };
    }
}
