/*
 * Stand-in for SharePoint Server's administration objects: the local farm with one web
 * application holding the site collections, timer job definitions with their schedules and last
 * run time, and the diagnostics (ULS) service base class. Trace lines go to the file named by the
 * SHAREPOINT_ULS_LOG environment variable, or to standard error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPPersistedObject
    {
        public string Name { get; set; }
    }

    public sealed class SPFarm : SPPersistedObject
    {
        public static SPFarm Local { get; } = new SPFarm();

        /// <summary>
        /// This stub gives a fixed build version, whereas SharePoint reports the build installed on
        /// the farm.
        /// </summary>
        public Version BuildVersion { get; } = new Version(15, 0, 5023, 1000);

        /// <summary>The farm's one web application.</summary>
        internal SPWebApplication WebApplication { get; } = new SPWebApplication("http://localhost");
    }

    public class SPServer : SPPersistedObject { }

    public class SPWebApplication : SPPersistedObject
    {
        internal readonly List<SiteData> SiteData = new List<SiteData>();
        internal readonly List<SPJobDefinition> Jobs = new List<SPJobDefinition>();

        internal SPWebApplication(string url) { Url = url; }

        internal string Url { get; private set; }

        public SPSiteCollection Sites { get { return new SPSiteCollection(this); } }
        public SPJobDefinitionCollection JobDefinitions { get { return new SPJobDefinitionCollection(Jobs); } }

        internal SiteData AddSite(string serverRelativeUrl, string title)
        {
            if (SiteData.Any(s => s.ServerRelativeUrl.Equals(serverRelativeUrl, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("Another site already exists at " + serverRelativeUrl + ".");
            SiteData site = new SiteData(this, serverRelativeUrl, title);
            SiteData.Add(site);
            return site;
        }

        /// <summary>The site collection whose URL is the longest prefix of an absolute or server-relative URL.</summary>
        internal SiteData FindSite(string url)
        {
            if (url.StartsWith(Url, StringComparison.OrdinalIgnoreCase)) url = url.Substring(Url.Length);
            if (!url.StartsWith("/")) url = "/" + url;
            return SiteData.Where(s => s.ServerRelativeUrl == "/" || url.Equals(s.ServerRelativeUrl, StringComparison.OrdinalIgnoreCase)
                    || url.StartsWith(s.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(s => s.ServerRelativeUrl.Length).FirstOrDefault();
        }

        internal SiteData FindSite(Guid id) { return SiteData.FirstOrDefault(s => s.Id == id); }
    }

    public class SPSiteCollection : IEnumerable<SPSite>
    {
        private readonly SPWebApplication webApplication;

        internal SPSiteCollection(SPWebApplication webApplication) { this.webApplication = webApplication; }

        public int Count { get { return webApplication.SiteData.Count; } }

        /// <summary>Each enumeration opens new SPSite objects, which the caller disposes.</summary>
        public IEnumerator<SPSite> GetEnumerator() { return webApplication.SiteData.Select(s => new SPSite(s, null)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum SPJobLockType
    {
        None = 0,
        ContentDatabase = 1,
        Job = 2
    }

    public abstract class SPSchedule { }

    public class SPDailySchedule : SPSchedule
    {
        public int BeginHour { get; set; }
        public int BeginMinute { get; set; }
        public int BeginSecond { get; set; }
        public int EndHour { get; set; }
        public int EndMinute { get; set; }
        public int EndSecond { get; set; }

        public override string ToString()
        {
            return string.Format("daily between {0:00}:{1:00}:{2:00} and {3:00}:{4:00}:{5:00}", BeginHour, BeginMinute, BeginSecond, EndHour, EndMinute, EndSecond);
        }
    }

    public class SPJobDefinition : SPPersistedObject
    {
        public SPJobDefinition() { }

        /// <summary>
        /// The server and lock type arguments are ignored in this stub, whereas SharePoint keeps
        /// them on the job definition.
        /// </summary>
        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            Name = name;
            Parent = webApplication;
        }

        public string Title { get; set; }
        public string DisplayName { get { return string.IsNullOrEmpty(Title) ? Name : Title; } }
        public SPPersistedObject Parent { get; private set; }
        public SPSchedule Schedule { get; set; }
        /// <summary>When the job last ran; DateTime.MinValue before its first run.</summary>
        public DateTime LastRunTime { get; internal set; }

        public virtual void Execute(Guid targetInstanceId) { }

        protected virtual bool HasAdditionalUpdateAccess() { return false; }

        /// <summary>Stores the job in its web application, replacing a stored job of the same name.</summary>
        public virtual void Update()
        {
            List<SPJobDefinition> jobs = ((SPWebApplication)Parent).Jobs;
            jobs.RemoveAll(j => j.Name == Name && j != this);
            if (!jobs.Contains(this)) jobs.Add(this);
        }

        public virtual void Delete() { ((SPWebApplication)Parent).Jobs.Remove(this); }
    }

    public class SPJobDefinitionCollection : IEnumerable<SPJobDefinition>
    {
        private readonly List<SPJobDefinition> jobs;

        internal SPJobDefinitionCollection(List<SPJobDefinition> jobs) { this.jobs = jobs; }

        public SPJobDefinition this[string name] { get { return jobs.FirstOrDefault(j => j.Name == name); } }
        public int Count { get { return jobs.Count; } }
        public IEnumerator<SPJobDefinition> GetEnumerator() { return jobs.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum TraceSeverity
    {
        None = 0,
        Unexpected = 10,
        Monitorable = 15,
        High = 20,
        Medium = 50,
        Verbose = 100,
        VerboseEx = 200
    }

    public enum EventSeverity
    {
        None = 0,
        ErrorCritical = 1,
        Error = 2,
        Warning = 3,
        Information = 4,
        Verbose = 5
    }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
            TraceSeverity = traceDefault;
            EventSeverity = eventDefault;
        }

        public string Name { get; private set; }
        public TraceSeverity TraceSeverity { get; private set; }
        public EventSeverity EventSeverity { get; private set; }
        public SPDiagnosticsArea Area { get; internal set; }
    }

    public class SPDiagnosticsCategoryCollection : IEnumerable<SPDiagnosticsCategory>
    {
        private readonly List<SPDiagnosticsCategory> categories;

        internal SPDiagnosticsCategoryCollection(IEnumerable<SPDiagnosticsCategory> categories) { this.categories = categories.ToList(); }

        public SPDiagnosticsCategory this[string name] { get { return categories.FirstOrDefault(c => c.Name == name); } }
        public IEnumerator<SPDiagnosticsCategory> GetEnumerator() { return categories.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            Categories = new SPDiagnosticsCategoryCollection(categories);
            foreach (SPDiagnosticsCategory category in Categories) category.Area = this;
        }

        public string Name { get; private set; }
        public SPDiagnosticsCategoryCollection Categories { get; private set; }
    }

    public class SPDiagnosticsAreaCollection : IEnumerable<SPDiagnosticsArea>
    {
        private readonly List<SPDiagnosticsArea> areas;

        internal SPDiagnosticsAreaCollection(IEnumerable<SPDiagnosticsArea> areas) { this.areas = areas.ToList(); }

        public SPDiagnosticsArea this[string name] { get { return areas.FirstOrDefault(a => a.Name == name); } }
        public IEnumerator<SPDiagnosticsArea> GetEnumerator() { return areas.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Base of a diagnostics service: its areas and categories, and trace writing.</summary>
    public abstract class SPDiagnosticsServiceBase : SPPersistedObject
    {
        private static readonly object writeLock = new object();
        private SPDiagnosticsAreaCollection areas;

        protected SPDiagnosticsServiceBase() { }

        /// <summary>
        /// The farm argument is ignored in this stub, whereas SharePoint makes the farm the parent
        /// of the persisted service.
        /// </summary>
        protected SPDiagnosticsServiceBase(string name, SPFarm farm) { Name = name; }

        protected abstract IEnumerable<SPDiagnosticsArea> ProvideAreas();

        public SPDiagnosticsAreaCollection Areas { get { return areas ?? (areas = new SPDiagnosticsAreaCollection(ProvideAreas())); } }

        /// <summary>
        /// SharePoint records id as the trace's event id in the ULS log; this stub leaves id out of
        /// the line it writes.
        /// </summary>
        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1,-12} {2,-8} {3,-10} {4}", DateTime.Now,
                category != null && category.Area != null ? category.Area.Name : "", category != null ? category.Name : "", severity,
                data != null && data.Length > 0 ? string.Format(output, data) : output);
            lock (writeLock)
            {
                string file = Environment.GetEnvironmentVariable("SHAREPOINT_ULS_LOG");
                if (string.IsNullOrEmpty(file)) Console.Error.WriteLine(line);
                else File.AppendAllText(file, line + Environment.NewLine);
            }
        }
    }
}
