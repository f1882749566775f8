/*
 * Builds a SharePoint test site by replaying the example folder's site.txt command script,
 * rewriting the integration key and the signing server's address in each line, then drives the
 * site through text commands and parses their textual replies. TestSite pairs a Host with a
 * SignServer it starts in its constructor and stops in Dispose, and reaches the service's sign and
 * API endpoints over plain HTTP. LocalFarm replays the same script under numbered URLs in the test
 * process's own farm. LocalFarm's interpreter and counter are static, and the assembly attribute
 * turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using SharePointHost;
using SignService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharepointOnpremSolution.Tests
{
    /// <summary>
    /// A fresh SharePoint host with the example site collection, the feature activated and the
    /// account setting pointing at a fresh e-signature stand-in, driven by the host's commands.
    /// </summary>
    public sealed class TestSite : IDisposable
    {
        public const string Admin = "contoso\\admin", Alice = "contoso\\alice", Bob = "contoso\\bob";
        /// <summary>
        /// Climbs five folders up from the test build's output directory, so it depends on that
        /// directory's depth.
        /// </summary>
        public static readonly string ExampleFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/SharePointHost/example"));

        public readonly Host Host = new Host();
        public readonly SignServer Sign;
        public readonly string Library;
        public readonly string WebId;

        public TestSite(string integrationKey = "test-key")
        {
            // The server's key is "test-key" whatever integrationKey is, so passing another key
            // gives a site whose key differs from the server's.
            Sign = new SignServer(0, "test-key", new[] { "admin@example.org", "alice@example.org", "carol@example.org", "bob@example.org" });
            Sign.Start();
            // Each script line gets integrationKey and this server's BaseUrl swapped in before it
            // runs, so the site's account setting targets this instance's server.
            foreach (string line in File.ReadAllLines(Path.Combine(ExampleFolder, "site.txt")))
                Run(line.Replace("example-key", integrationKey).Replace("http://127.0.0.1:8443/", Sign.BaseUrl));
            Library = Id("Shared Documents");
            // Empty if the show output has no "web id" token.
            WebId = Regex.Match(Run("show"), "web id (\\S+)").Groups[1].Value;
        }

        public string Run(string line)
        {
            string output = Host.Execute(line, ExampleFolder);
            // Every command goes through here, so any output containing "error:" fails the test at
            // that command.
            Assert.DoesNotContain("error:", output);
            return output;
        }

        public string Id(string list)
        {
            // Takes the 36-character id just before ")" in the list output, or empty when none
            // matches.
            return Regex.Match(Run("list \"" + list + "\""), "id ([0-9a-f-]{36})\\)").Groups[1].Value;
        }

        public Page Get(string url, string login)
        {
            string output = Run("get " + url + " as " + login);
            // The reply must contain a blank line: "302 Found\nLocation: /x?a=1\n\nhi" gives
            // Status 302, Location "/x?a=1" and Body "hi".
            int blank = output.IndexOf("\n\n");
            // The leading "\n" keeps the first line, which holds the status, from matching.
            Match location = Regex.Match(output.Substring(0, blank), "\nLocation: (\\S+)");
            return new Page { Status = int.Parse(output.Substring(0, 3)), Location = location.Success ? location.Groups[1].Value : null, Body = output.Substring(blank + 2) };
        }

        public Page Layouts(string page, string query, string login)
        {
            // A null query leaves off the "?".
            return Get("/sites/contracts/_layouts/15/AdobeSign/" + page + (query == null ? "" : "?" + query), login);
        }

        public Page Send(string query, string login = Alice)
        {
            return Layouts("SendPage.aspx", query, login);
        }

        public string Refresh(string externalId, string login = Alice)
        {
            return Get("/sites/contracts/_vti_bin/AdobeSign/UpdateAgreementUsingExternalId.svc/UpdateAgreementStatusUsingExternalId(" + externalId + ")", login).Body;
        }

        /// <summary>The items of a list, each as its field values, by item id.</summary>
        public Dictionary<int, Dictionary<string, string>> Items(string list)
        {
            // Each item line looks like "  #1 Title=a=b; State=Out", which gives {1: {Title:
            // "a=b", State: "Out"}}; fields split at their first "=", so values may hold "=", and
            // a repeated id or field name makes ToDictionary throw.
            return Regex.Matches(Run("list \"" + list + "\""), "^  #(\\d+) (.*)$", RegexOptions.Multiline).Cast<Match>().ToDictionary(
                m => int.Parse(m.Groups[1].Value),
                m => m.Groups[2].Value.Split(new[] { "; " }, StringSplitOptions.None).ToDictionary(f => f.Substring(0, f.IndexOf('=')), f => f.Substring(f.IndexOf('=') + 1)));
        }

        public Dictionary<string, string> Agreement(int id = 1)
        {
            // Throws KeyNotFoundException when no item has that id.
            return Items("AdobeSignAgreement")[id];
        }

        /// <summary>The sender finishes the send on the service's page.</summary>
        public void Finish(string sendUrl, string recipients)
        {
            Post(sendUrl, "recipients", recipients);
        }

        public void SignAs(string agreementId, string email, params string[] fields)
        {
            Post(Sign.BaseUrl + "public/sign/" + agreementId, new[] { "email", email }.Concat(fields).ToArray());
        }

        public static string Post(string url, params string[] form)
        {
            NameValueCollection values = new NameValueCollection();
            // The form alternates names and values, as Post(url, "a", "1", "b", "2"); an odd count
            // throws on the last name.
            for (int i = 0; i < form.Length; i += 2) values.Add(form[i], form[i + 1]);
            using (WebClient client = new WebClient()) return Encoding.UTF8.GetString(client.UploadValues(url, values));
        }

        /// <summary>The body of a GET on the service's API as that user, an error's body too.</summary>
        public static string Api(SignServer server, string path, string user = "alice@example.org")
        {
            using (WebClient client = new WebClient())
            {
                client.Headers["Access-Token"] = "test-key";
                client.Headers["x-api-user"] = "email:" + user;
                try { return client.DownloadString(server.BaseUrl + "api/rest/v5/" + path); }
                catch (WebException error)
                {
                    // Returns the error response's body instead of throwing; a failure without a
                    // response has a null Response.
                    using (StreamReader reader = new StreamReader(error.Response.GetResponseStream())) return reader.ReadToEnd();
                }
            }
        }

        public void Dispose()
        {
            Sign.Dispose();
        }
    }

    /// <summary>
    /// Site collections like the example one in the test process's own farm, for the tests that
    /// call the solution's classes directly.
    /// </summary>
    public static class LocalFarm
    {
        private static readonly Interpreter interpreter = new Interpreter();
        private static int count;

        public static string Run(string line)
        {
            string output = interpreter.Execute(line, TestSite.ExampleFolder);
            Assert.DoesNotContain("error:", output);
            return output;
        }

        /// <summary>A new activated site collection; the account setting points at accessPoint.</summary>
        public static SPWeb NewSite(string accessPoint = "http://127.0.0.1:9/", string integrationKey = "test-key")
        {
            // The pre-increment makes the first site /sites/local1, and the static count keeps
            // later URLs distinct within the process.
            string url = "/sites/local" + ++count;
            foreach (string line in File.ReadAllLines(Path.Combine(TestSite.ExampleFolder, "site.txt")))
                Run(line.Replace("/sites/contracts", url).Replace("example-key", integrationKey).Replace("http://127.0.0.1:8443/", accessPoint));
            return new SPSite(url).RootWeb;
        }

        /// <summary>The web opened as the user, made the current request's context.</summary>
        public static SPWeb As(SPWeb web, string login)
        {
            // Code that reads SPContext.Current afterwards sees the web opened with this user's
            // identity.
            SPContext.Current = new SPContext(new SPSite(web.Site.Data, web.SiteUsers[login]).RootWeb);
            return SPContext.Current.Web;
        }
    }

    public class Page
    {
        public int Status;
        public string Location;
        public string Body;

        public string Query(string name)
        {
            // Location "/x?a=b%20c&d=1" and name "a" give "b c"; a missing parameter gives "", and
            // a null Location makes Regex.Match throw.
            return Uri.UnescapeDataString(Regex.Match(Location, "[?&]" + name + "=([^&]*)").Groups[1].Value);
        }
    }
}
