/*
 * Stand-in for SharePoint Server's utilities: localized strings read from the .resx files of a
 * resources folder, HTML encoding, the error page, and the long operation that ends with a
 * redirect to an application page under _layouts/15.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags
    {
        Default = 0,
        CheckUrl = 1,
        Trusted = 2,
        RelativeToLayoutsPage = 4,
        UseSource = 8,
        RelativeToLocalizedLayoutsPage = 16,
        DoNotEncodeUrl = 32,
        DoNotEndResponse = 64,
        Static = 128
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value) { return HttpUtility.HtmlEncode(value); }
        public static string HtmlDecode(string value) { return HttpUtility.HtmlDecode(value); }
    }

    public static class SPUtility
    {
        /// <summary>Folder holding the .resx files; the host names it.</summary>
        internal static string ResourcesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

        private static readonly Dictionary<string, Dictionary<string, string>> cache = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Resolves "$Resources:KEY" from resourceFile.resx, trying the culture of lcid, then its
        /// parent, then the neutral file. Text that is not a resource token, or a key that is
        /// found nowhere, comes back unchanged.
        /// </summary>
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            const string prefix = "$Resources:";
            if (source == null || !source.StartsWith(prefix)) return source;
            string key = source.Substring(prefix.Length).TrimEnd(';');
            string file = defaultResourceFile;
            if (key.Contains(","))
            {
                file = key.Substring(0, key.IndexOf(','));
                key = key.Substring(key.IndexOf(',') + 1);
            }
            CultureInfo culture = CultureInfo.GetCultureInfo((int)language);
            foreach (string suffix in new[] { "." + culture.Name, "." + culture.Parent.Name, "" })
            {
                string value;
                if (suffix != "." && Read(file + suffix).TryGetValue(key, out value)) return value;
            }
            return source;
        }

        private static Dictionary<string, string> Read(string name)
        {
            lock (cache)
            {
                Dictionary<string, string> values;
                if (!cache.TryGetValue(name, out values))
                {
                    values = new Dictionary<string, string>();
                    string path = Path.Combine(ResourcesFolder, name + ".resx");
                    if (File.Exists(path))
                        foreach (XElement data in XDocument.Load(path).Root.Elements("data"))
                            values[(string)data.Attribute("name")] = (string)data.Element("value");
                    cache[name] = values;
                }
                return values;
            }
        }

        /// <summary>
        /// Answers the current request with the message and ends it. Outside a request, such as in
        /// a timer job, there is no page to transfer to and nothing happens.
        /// </summary>
        public static void TransferToErrorPage(string message)
        {
            HttpContext context = HttpContext.Current;
            if (context == null) return;
            context.Response.Clear();
            context.Response.ContentType = "text/html";
            context.Response.Write("<html><head><title>Error</title></head><body><div id=\"errorMessage\">" + HttpUtility.HtmlEncode(message) + "</div></body></html>");
            EndResponse(context);
        }

        /// <summary>
        /// Sends what the response holds and ends it. Mono lets a page go on after a caught
        /// ThreadAbortException, so whatever the page writes afterwards is suppressed.
        /// </summary>
        internal static void EndResponse(HttpContext context)
        {
            context.Response.Flush();
            context.Response.SuppressContent = true;
            context.Response.End();
        }
    }
}

namespace Microsoft.SharePoint
{
    using Microsoft.SharePoint.Utilities;

    /// <summary>
    /// A long operation on an application page. The wait page is not shown; End redirects to the
    /// page under _layouts/15 of the current web with the query it is given and ends the request.
    /// </summary>
    public class SPLongOperation : IDisposable
    {
        private readonly Page page;

        public SPLongOperation(Page page) { this.page = page; }

        public string LeadingHTML { get; set; }
        public string TrailingHTML { get; set; }

        public void Begin() { }

        public void End(string strRedirectPage, SPRedirectFlags rgfRedirect, HttpContext context, string queryString)
        {
            string target = SPContext.Current.Web.ServerRelativeUrl.TrimEnd('/') + "/_layouts/15/" + strRedirectPage;
            if (!string.IsNullOrEmpty(queryString)) target += "?" + queryString;
            context.Response.Redirect(target, false);
            SPUtility.EndResponse(context);
        }

        public void Dispose() { }
    }
}
