/*
 * The SharePoint stand-in host's commands, run inside the ASP.NET application domain that holds
 * the in-memory farm. Set-up commands do what a farm administrator or site owner would; the
 * others do SharePoint's part: activating, deactivating and upgrading the feature from its
 * manifest, serving a page request for a user, routing the status service, running the timer
 * jobs, and showing what a site collection holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SharePointHost
{
    public class Interpreter : MarshalByRefObject
    {
        private const string Usage = @"commands:
  site <url> [title]                          create a site collection and work on it
  use <url>                                   work on another site collection
  user <login> <email|-> <admin|member> <display name>   add a site user
  group <group> <login>                       add a site user to a SharePoint group
  newlist <title> <list|library> [Field:Type ...]        create a list or document library
  upload <local file> <folder url>            upload a file into a library folder
  quota <bytes>                               the site collection's storage quota (0: none)
  item <list> [id] Field=Value ...            add an item, or edit the item with that id
  activate | deactivate | upgrade <action>    the feature of this site collection
  get <server-relative url> as <login>        one request as that user
  job                                         run the timer jobs now
  list <title>                                a list's items, a library's files
  show                                        users, groups, permissions, lists, features, jobs
";
        private static readonly XNamespace Sp = "http://schemas.microsoft.com/sharepoint/";
        private SPSite site;

        public override object InitializeLifetimeService() { return null; }

        public string Execute(string line, string directory)
        {
            StringWriter output = new StringWriter();
            try
            {
                List<string> words = Tokenize(line);
                if (words.Count > 0 && !words[0].StartsWith("#")) Run(words, directory, output);
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                output.WriteLine("error: " + ex.Message);
            }
            return output.ToString();
        }

        private void Run(List<string> words, string directory, TextWriter output)
        {
            string command = words[0].ToLowerInvariant();
            if (command == "site")
            {
                site = new SPSite(SPFarm.Local.WebApplication.AddSite(words[1], words.Count > 2 ? words[2] : words[1]), null);
                output.WriteLine("site collection {0}, web id {1}", site.Url, site.RootWeb.ID);
                return;
            }
            if (command == "job")
            {
                RunJobs(output);
                return;
            }
            if (command == "get")
            {
                if (words.Count != 4 || words[2] != "as") throw new ArgumentException("usage: get <server-relative url> as <login>");
                Get(words[1], words[3], output);
                return;
            }
            if (command == "use")
            {
                site = new SPSite(words[1]);
                if (site.ServerRelativeUrl != words[1].TrimEnd('/') && site.ServerRelativeUrl != words[1]) throw new ArgumentException("no site collection at " + words[1]);
                output.WriteLine("site collection {0}", site.Url);
                return;
            }
            if (command == "help" || site == null)
            {
                output.Write(site == null && command != "help" ? "create a site collection first\n" + Usage : Usage);
                return;
            }
            SPWeb web = site.RootWeb;
            switch (command)
            {
                case "user":
                    if (web.SiteUsers.Any(u => u.LoginName.Equals(words[1], StringComparison.OrdinalIgnoreCase))) throw new ArgumentException("user exists: " + words[1]);
                    SPUser user = new SPUser(site.Data.NextPrincipalId++, words[1], words[2] == "-" ? "" : words[2], string.Join(" ", words.Skip(4)), words[3] == "admin");
                    site.Data.Users.Add(user);
                    output.WriteLine("user {0} ({1})", user.LoginName, user.ID);
                    break;
                case "group":
                    web.SiteGroups[words[1]].AddUser(web.SiteUsers[words[2]]);
                    output.WriteLine("{0} is in {1}", words[2], words[1]);
                    break;
                case "newlist":
                    SPList list = web.Lists.GetList(web.Lists.Add(words[1], "", words[2] == "library" ? SPListTemplateType.DocumentLibrary : SPListTemplateType.GenericList), false);
                    foreach (string field in words.Skip(3))
                        list.Fields.Add(field.Split(':')[0], (SPFieldType)Enum.Parse(typeof(SPFieldType), field.Split(':')[1], true), false);
                    output.WriteLine("list {0}, id {1}", list.Title, list.ID);
                    break;
                case "upload":
                    SPFolder folder = EnsureFolder(web, words[2]);
                    using (FileStream content = File.OpenRead(Path.Combine(directory, words[1])))
                    {
                        SPFile file = folder.Files.Add(Path.GetFileName(words[1]), content, true);
                        output.WriteLine("file {0}, item {1}", file.ServerRelativeUrl, file.Item.ID);
                    }
                    break;
                case "quota":
                    site.Data.StorageQuota = long.Parse(words[1]);
                    output.WriteLine("storage quota {0} bytes, {1} used", site.Data.StorageQuota, site.Data.StorageUsed);
                    break;
                case "item":
                    EditItem(web.Lists[words[1]], words.Skip(2).ToList(), output);
                    break;
                case "activate":
                case "deactivate":
                case "upgrade":
                    RunFeature(command, words.Count > 1 ? words[1] : null, output);
                    break;
                case "list":
                    PrintList(web.Lists[words[1]], output);
                    break;
                case "show":
                    Show(output);
                    break;
                default:
                    output.Write("unknown command " + words[0] + "\n" + Usage);
                    break;
            }
        }

        /// <summary>Splits a line at spaces; double quotes keep spaces inside a word.</summary>
        private static List<string> Tokenize(string line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; word = word ?? new StringBuilder(); }
                else if (char.IsWhiteSpace(c) && !quoted) { if (word != null) words.Add(word.ToString()); word = null; }
                else (word = word ?? new StringBuilder()).Append(c);
            }
            if (word != null) words.Add(word.ToString());
            return words;
        }

        private static SPFolder EnsureFolder(SPWeb web, string url)
        {
            string[] names = web.ToWebRelative(url).Split('/');
            SPList library = web.Lists.FirstOrDefault(l => l.RootFolder != null && l.RootFolder.Url.Equals(names[0], StringComparison.OrdinalIgnoreCase));
            if (library == null) throw new ArgumentException("no document library at " + names[0]);
            SPFolder folder = library.RootFolder;
            foreach (string name in names.Skip(1)) folder = folder.SubFolders.Add(name);
            return folder;
        }

        private void EditItem(SPList list, List<string> words, TextWriter output)
        {
            int id;
            SPListItem item = words.Count > 0 && int.TryParse(words[0], out id) ? list.GetItemById(id) : list.Items.Add();
            foreach (string assignment in words.Where(w => w.Contains("=")))
            {
                string name = assignment.Substring(0, assignment.IndexOf('='));
                string value = assignment.Substring(name.Length + 1);
                switch (list.Fields.GetField(name).Type)
                {
                    case SPFieldType.Boolean: item[name] = new[] { "true", "yes", "1" }.Contains(value.ToLowerInvariant()); break;
                    case SPFieldType.Number: item[name] = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
                    case SPFieldType.Integer: item[name] = int.Parse(value); break;
                    case SPFieldType.User:
                        SPUser user = site.RootWeb.SiteUsers[value];
                        item[name] = user.ID + ";#" + user.Name;
                        break;
                    default: item[name] = value; break;
                }
            }
            item.Update();
            output.WriteLine("{0} item {1}", list.Title, item.ID);
        }

        private void RunFeature(string command, string action, TextWriter output)
        {
            // Real SharePoint finds a feature by its id among all installed feature definitions.
            // Here, the one Feature.xml under the deployed Features folder is taken as the
            // feature, and Single throws if that folder holds none or more than one.
            string manifestPath = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Features"), "Feature.xml", SearchOption.AllDirectories).Single();
            XElement manifest = XDocument.Load(manifestPath).Root;
            SPFeatureDefinition definition = new SPFeatureDefinition(new Guid((string)manifest.Attribute("Id")), (string)manifest.Attribute("Title"), new Version((string)manifest.Attribute("Version")));
            SPFeatureReceiver receiver = (SPFeatureReceiver)Activator.CreateInstance(Type.GetType(manifest.Attribute("ReceiverClass").Value + ", " + manifest.Attribute("ReceiverAssembly").Value, true));
            SPFeature feature = site.Features[definition.Id];
            if (command == "activate")
            {
                if (feature != null) throw new InvalidOperationException("the feature is already active on " + site.Url);
                foreach (XElement elementManifest in manifest.Descendants(Sp + "ElementManifest"))
                    Provision(XDocument.Load(Path.Combine(Path.GetDirectoryName(manifestPath), elementManifest.Attribute("Location").Value)).Root);
                feature = site.Features.Add(definition);
                receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = feature });
                output.WriteLine("activated {0} {1} on {2}", definition.DisplayName, definition.Version, site.Url);
                return;
            }
            if (feature == null) throw new InvalidOperationException("the feature is not active on " + site.Url);
            if (command == "deactivate")
            {
                receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Feature = feature });
                site.Features.Remove(definition.Id);
                output.WriteLine("deactivated {0} on {1}", definition.DisplayName, site.Url);
                return;
            }
            // SharePoint calls FeatureUpgrading once for each CustomUpgradeAction in the
            // manifest's UpgradeActions when the installed version is newer, passing that action's
            // parameters. Here it is called once, with the action named on the command line (null
            // if none was given) and an empty parameter dictionary.
            receiver.FeatureUpgrading(new SPFeatureReceiverProperties { Feature = feature }, action, new Dictionary<string, string>());
            output.WriteLine("upgraded {0} on {1} with {2}", definition.DisplayName, site.Url, action);
        }

        /// <summary>Creates the element manifest's list instances, with the fields of the content types bound to them.</summary>
        private void Provision(XElement elements)
        {
            SPWeb web = site.RootWeb;
            foreach (XElement instance in elements.Elements(Sp + "ListInstance"))
            {
                string title = (string)instance.Attribute("Title");
                if (web.Lists.TryGetList(title) != null) continue;
                SPList list = web.Lists.GetList(web.Lists.Add(title, (string)instance.Attribute("Description") ?? "", (SPListTemplateType)(int)instance.Attribute("TemplateType")), false);
                list.Hidden = (string)instance.Attribute("Hidden") == "TRUE";
                list.OnQuickLaunch = (string)instance.Attribute("OnQuickLaunch") == "TRUE";
                foreach (XElement binding in elements.Elements(Sp + "ContentTypeBinding").Where(b => (string)b.Attribute("ListUrl") == (string)instance.Attribute("Url")))
                {
                    XElement contentType = elements.Elements(Sp + "ContentType").Single(c => (string)c.Attribute("ID") == (string)binding.Attribute("ContentTypeId"));
                    foreach (XElement fieldRef in contentType.Descendants(Sp + "FieldRef"))
                    {
                        XElement field = elements.Elements(Sp + "Field").Single(f => (string)f.Attribute("ID") == (string)fieldRef.Attribute("ID"));
                        list.Fields.Add((string)field.Attribute("Name"), (SPFieldType)Enum.Parse(typeof(SPFieldType), (string)field.Attribute("Type")), false);
                    }
                }
                list.Update();
            }
        }

        private void Get(string url, string login, TextWriter output)
        {
            string path = url.Split('?')[0];
            string query = url.Length > path.Length ? url.Substring(path.Length + 1) : "";
            SPSite requestSite = new SPSite(path);
            SPUser user = requestSite.RootWeb.SiteUsers[login];
            SPContext.Current = new SPContext(new SPSite(requestSite.Data, user).RootWeb);
            try
            {
                string page = path.Substring(requestSite.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/');
                Match service = Regex.Match(page, @"^_vti_bin/AdobeSign/UpdateAgreementUsingExternalId\.svc/UpdateAgreementStatusUsingExternalId\((.*)\)$");
                if (service.Success)
                {
                    // SharePoint serves this .svc through WCF over HTTP, with its own
                    // authentication and verbs. Here the service method is called directly on this
                    // thread with the unescaped text between the parentheses. The status is always
                    // 200, and the result's JSON, or null, is wrapped under the method's Result
                    // name.
                    object result = new Adobe.SharePoint.WCF.UpdateAgreementUsingExternalId().UpdateAgreementStatusUsingExternalId(Uri.UnescapeDataString(service.Groups[1].Value));
                    string json = "null";
                    if (result != null)
                    {
                        MemoryStream buffer = new MemoryStream();
                        new DataContractJsonSerializer(result.GetType()).WriteObject(buffer, result);
                        json = Encoding.UTF8.GetString(buffer.ToArray());
                    }
                    output.WriteLine("200");
                    output.WriteLine();
                    output.WriteLine("{\"UpdateAgreementStatusUsingExternalIdResult\":" + json + "}");
                    return;
                }
                StringWriter body = new StringWriter();
                HostWorkerRequest request = new HostWorkerRequest(page, query, body);
                // A thread of its own: the ends of responses abort the thread that serves them.
                new Thread(() => HttpRuntime.ProcessRequest(request)).Start();
                request.Done.WaitOne();
                output.WriteLine(request.Status);
                if (request.Location != null) output.WriteLine("Location: " + request.Location);
                output.WriteLine();
                output.WriteLine(body.ToString().Trim());
            }
            finally
            {
                SPContext.Current = null;
            }
        }

        private static void RunJobs(TextWriter output)
        {
            foreach (SPJobDefinition job in SPFarm.Local.WebApplication.JobDefinitions)
            {
                // SharePoint's timer service runs each job when its schedule comes due, in its own
                // process, and passes a target instance id such as a content database's. Here
                // every job of the web application runs at once, one after another, in this
                // application domain, with Guid.Empty. The host records LastRunTime itself.
                job.Execute(Guid.Empty);
                job.LastRunTime = DateTime.Now;
                output.WriteLine("ran {0}", job.DisplayName);
            }
        }

        private static void PrintList(SPList list, TextWriter output)
        {
            output.WriteLine("{0} ({1}, id {2})", list.Title, list.BaseTemplate, list.ID);
            foreach (SPListItem item in list.Items)
            {
                IEnumerable<string> values = list.Fields.Where(f => item[f.InternalName] != null).Select(f => f.InternalName + "=" + item[f.InternalName]);
                if (item.File != null) values = new[] { "file=" + item.File.Url + " (" + item.File.Length + " bytes)" }.Concat(values);
                if (item.Attachments.Count > 0) values = values.Concat(new[] { "attachments=" + string.Join(", ", item.Attachments.Select(a => item.Attachments.UrlPrefix + a)) });
                output.WriteLine("  #{0} {1}", item.ID, string.Join("; ", values));
            }
        }

        private void Show(TextWriter output)
        {
            SPWeb web = site.RootWeb;
            output.WriteLine("site collection {0}, web id {1}", site.Url, web.ID);
            foreach (SPUser user in web.SiteUsers)
                output.WriteLine("  user {0} <{1}> {2}{3}", user.LoginName, user.Email, user.Name, user.IsSiteAdmin ? " (site admin)" : "");
            foreach (SPGroup group in web.SiteGroups)
                output.WriteLine("  group {0}: {1}", group.Name, string.Join(", ", group.Users.Select(u => u.LoginName)));
            foreach (SPRoleDefinition level in web.RoleDefinitions)
                output.WriteLine("  permission level {0}: 0x{1:X} {2}", level.Name, (ulong)level.BasePermissions, level.BasePermissions);
            output.WriteLine("  web permissions: {0}", Assignments(web.RoleAssignments));
            foreach (SPFeature feature in site.Features)
                output.WriteLine("  feature {0} {1} {2}", feature.DefinitionId, feature.Definition.DisplayName, feature.Version);
            foreach (SPList list in web.Lists)
            {
                output.WriteLine("  list {0} ({1}{2}, read security {3}, write security {4})", list.Title, list.BaseTemplate, list.Hidden ? ", hidden" : "", list.ReadSecurity, list.WriteSecurity);
                output.WriteLine("    fields: {0}", string.Join(", ", list.Fields.Select(f => f.InternalName + ":" + f.Type)));
                output.WriteLine("    permissions: {0}", list.HasUniqueRoleAssignments ? Assignments(list.RoleAssignments) : "inherited");
            }
            foreach (SPJobDefinition job in site.WebApplication.JobDefinitions)
                output.WriteLine("  timer job {0} \"{1}\" {2}, last run {3}", job.Name, job.DisplayName, job.Schedule, job.LastRunTime == DateTime.MinValue ? "never" : job.LastRunTime.ToString("s"));
        }

        private static string Assignments(SPRoleAssignmentCollection assignments)
        {
            return string.Join("; ", assignments.Select(a => a.Member.Name + " = " + string.Join(", ", a.RoleDefinitionBindings.Select(d => d.Name))));
        }

        /// <summary>A request served in this domain that keeps the status, the Location header and the end of the request.</summary>
        private class HostWorkerRequest : SimpleWorkerRequest
        {
            internal readonly ManualResetEvent Done = new ManualResetEvent(false);
            internal int Status = 200;
            internal string Location;

            private readonly string page;

            internal HostWorkerRequest(string page, string query, TextWriter output) : base(page, query, output) { this.page = page; }

            public override string GetFilePath() { return "/" + page; }
            public override string GetPathInfo() { return ""; }
            public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, page); }

            public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }

            public override void SendKnownResponseHeader(int index, string value)
            {
                if (index == HeaderLocation) Location = value;
                base.SendKnownResponseHeader(index, value);
            }

            public override void EndOfRequest()
            {
                base.EndOfRequest();
                Done.Set();
            }
        }
    }
}
