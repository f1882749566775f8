/*
 * Stand-in for SharePoint Server's object model: site collections, webs, the current user,
 * site users and groups, permission levels and role assignments (kept, not enforced), features
 * and the request context. Everything lives in memory in the farm of SPFarm.Local. An SPSite or
 * SPWeb is a view opened for one user over the shared data, as SharePoint opens them per user.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    /// <summary>Shared data of one site collection.</summary>
    internal class SiteData
    {
        internal Guid Id = Guid.NewGuid();
        internal string ServerRelativeUrl;
        internal SPWebApplication WebApplication;
        internal WebData RootWeb;
        internal List<SPUser> Users = new List<SPUser>();
        internal List<GroupData> Groups = new List<GroupData>();
        internal List<SPRoleDefinition> RoleDefinitions = new List<SPRoleDefinition>();
        internal List<SPFeature> Features = new List<SPFeature>();
        internal int NextPrincipalId = 1;
        internal SPUser SystemAccount = new SPUser(1073741823, "SHAREPOINT\\system", "", "System Account", true);
        /// <summary>The storage quota in bytes (0: none) and the bytes its files and attachments take.</summary>
        internal long StorageQuota, StorageUsed;

        internal SiteData(SPWebApplication webApplication, string serverRelativeUrl, string title)
        {
            WebApplication = webApplication;
            ServerRelativeUrl = serverRelativeUrl;
            RootWeb = new WebData(this, serverRelativeUrl, title);
            // Only three permission levels are created in this stub. A SharePoint site collection
            // starts with more, such as Design and Edit, so GetByType for those role types
            // (WebDesigner, Editor) throws here but succeeds there.
            foreach (var level in new[] { Tuple.Create("Full Control", SPRoleType.Administrator, SPBasePermissions.FullMask),
                Tuple.Create("Contribute", SPRoleType.Contributor, SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewPages | SPBasePermissions.Open),
                Tuple.Create("Read", SPRoleType.Reader, SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewPages | SPBasePermissions.Open) })
            {
                RoleDefinitions.Add(new SPRoleDefinition { Name = level.Item1, Type = level.Item2, BasePermissions = level.Item3 });
            }
        }

        /// <summary>Counts the bytes a file or attachment adds; refuses them beyond the quota.</summary>
        internal void Store(long bytes)
        {
            if (StorageQuota > 0 && StorageUsed + bytes > StorageQuota)
                throw new SPException("Your changes could not be saved because this SharePoint Web site has exceeded the storage quota limit.");
            StorageUsed += bytes;
        }

        /// <summary>Every securable object of the site collection: its webs and their lists.</summary>
        internal IEnumerable<ISecurable> Securables()
        {
            yield return RootWeb;
            foreach (SPList list in RootWeb.Lists) yield return list;
        }
    }

    internal interface ISecurable
    {
        SPRoleAssignmentCollection RoleAssignments { get; }
    }

    /// <summary>Shared data of one web.</summary>
    internal class WebData : ISecurable
    {
        internal Guid Id = Guid.NewGuid();
        internal SiteData Site;
        internal string ServerRelativeUrl;
        internal string Title;
        internal SPListCollection Lists;
        public SPRoleAssignmentCollection RoleAssignments { get; } = new SPRoleAssignmentCollection(null);

        internal WebData(SiteData site, string serverRelativeUrl, string title)
        {
            Site = site;
            ServerRelativeUrl = serverRelativeUrl;
            Title = title;
            Lists = new SPListCollection(this);
        }
    }

    public class SPSite : IDisposable
    {
        internal readonly SiteData Data;
        internal readonly SPUser User;
        private SPWeb rootWeb;

        /// <summary>Opens the site collection at a server-relative or absolute URL as the system account.</summary>
        public SPSite(string url) : this(SPFarm.Local.WebApplication.FindSite(url), null) { }

        public SPSite(Guid id) : this(SPFarm.Local.WebApplication.FindSite(id), null) { }

        internal SPSite(SiteData data, SPUser user)
        {
            if (data == null) throw new SPException("The site collection could not be found.");
            Data = data;
            User = user ?? data.SystemAccount;
        }

        public Guid ID { get { return Data.Id; } }
        public string Url { get { return Data.WebApplication.Url + Data.ServerRelativeUrl.TrimEnd('/'); } }
        public string ServerRelativeUrl { get { return Data.ServerRelativeUrl; } }
        /// <summary>
        /// AllowUnsafeUpdates is stored but never checked in this stub, on SPSite or SPWeb. In
        /// SharePoint, updates made during a GET request without it set are refused with a security
        /// validation error.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }
        public SPWebApplication WebApplication { get { return Data.WebApplication; } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(this); } }

        public SPWeb RootWeb { get { return rootWeb ?? (rootWeb = new SPWeb(Data.RootWeb, this)); } }

        public SPWeb OpenWeb(Guid id)
        {
            // Only the root web exists in this stub, so any other ID throws. SharePoint opens any
            // web of the site collection by its ID.
            if (Data.RootWeb.Id != id) throw new System.IO.FileNotFoundException("There is no Web with the ID " + id + ".");
            return new SPWeb(Data.RootWeb, this);
        }

        /// <summary>
        /// Disposing does nothing in this stub, so the cached RootWeb stays usable afterwards. In
        /// SharePoint, disposing an SPSite also closes the webs opened from it.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal readonly WebData Data;
        private readonly SPSite site;
        private bool disposed;

        internal SPWeb(WebData data, SPSite site)
        {
            Data = data;
            this.site = site;
        }

        public Guid ID { get { return Data.Id; } }
        public string Title { get { return Data.Title; } }
        public string ServerRelativeUrl { get { return Data.ServerRelativeUrl; } }
        public string Url { get { return site.Data.WebApplication.Url + Data.ServerRelativeUrl.TrimEnd('/'); } }
        public SPSite Site { get { return site; } }
        public bool AllowUnsafeUpdates { get; set; }
        public SPUser CurrentUser { get { return site.User; } }
        public bool UserIsSiteAdmin { get { return CurrentUser.IsSiteAdmin; } }
        public SPListCollection Lists { get { return Live.Lists; } }
        public SPUserCollection SiteUsers { get { return new SPUserCollection(site.Data.Users); } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(site.Data, site.Data.Groups, CurrentUser); } }
        public SPRoleDefinitionCollection RoleDefinitions { get { return new SPRoleDefinitionCollection(site.Data); } }
        public SPRoleAssignmentCollection RoleAssignments { get { return Data.RoleAssignments; } }

        /// <summary>The groups that hold a role assignment on this web.</summary>
        public SPGroupCollection Groups
        {
            get
            {
                var ids = Data.RoleAssignments.Select(a => a.Member.ID);
                return new SPGroupCollection(site.Data, site.Data.Groups.Where(g => ids.Contains(g.Id)).ToList(), CurrentUser);
            }
        }

        public SPFolder GetFolder(string url)
        {
            string relative = ToWebRelative(url);
            foreach (SPList list in Live.Lists)
            {
                SPFolder found = list.RootFolder == null ? null : list.RootFolder.Find(relative);
                if (found != null) return found;
            }
            return new SPFolder(relative);
        }

        public SPFile GetFile(string url)
        {
            string relative = ToWebRelative(url);
            int slash = relative.LastIndexOf('/');
            SPFolder folder = GetFolder(slash < 0 ? "" : relative.Substring(0, slash));
            SPFile file = folder.Exists ? folder.Files.FirstOrDefault(f => f.Name.Equals(relative.Substring(slash + 1), StringComparison.OrdinalIgnoreCase)) : null;
            return file ?? new SPFile(relative);
        }

        /// <summary>Turns an absolute, server-relative or web-relative URL into a web-relative one.</summary>
        internal string ToWebRelative(string url)
        {
            if (url == null) throw new ArgumentNullException("url");
            if (url.StartsWith(Url, StringComparison.OrdinalIgnoreCase)) url = url.Substring(Url.Length);
            else if (url.StartsWith("/") && url.StartsWith(Data.ServerRelativeUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase)) url = url.Substring(Data.ServerRelativeUrl.TrimEnd('/').Length);
            return url.Trim('/');
        }

        /// <summary>The web's data, while the web is not disposed; its ID, URLs and title stay readable.</summary>
        private WebData Live
        {
            get
            {
                if (disposed) throw new InvalidOperationException("Trying to use an SPWeb object that has been closed or disposed and is no longer valid.");
                return Data;
            }
        }

        /// <summary>
        /// Update does nothing in this stub, since WebData is changed in place. SharePoint saves an
        /// SPWeb's property changes only on Update.
        /// </summary>
        public void Update() { }
        public void Dispose() { disposed = true; }
    }

    public sealed class SPContext
    {
        /// <summary>The context of the request being served; the host sets it for each request.</summary>
        public static SPContext Current { get; internal set; }

        internal SPContext(SPWeb web) { Web = web; }

        public SPWeb Web { get; private set; }
        public SPSite Site { get { return Web.Site; } }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>Permissions are not enforced here, so the code simply runs.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    public abstract class SPMember
    {
        public int ID { get; internal set; }
    }

    public abstract class SPPrincipal : SPMember
    {
        public abstract string Name { get; }
    }

    public class SPUser : SPPrincipal
    {
        private readonly string name;

        internal SPUser(int id, string loginName, string email, string name, bool isSiteAdmin)
        {
            ID = id;
            LoginName = loginName;
            Email = email;
            this.name = name;
            IsSiteAdmin = isSiteAdmin;
        }

        public string LoginName { get; private set; }
        public string Email { get; set; }
        public override string Name { get { return name; } }
        public bool IsSiteAdmin { get; set; }
    }

    public class SPUserCollection : IEnumerable<SPUser>
    {
        private readonly IEnumerable<SPUser> users;

        internal SPUserCollection(IEnumerable<SPUser> users) { this.users = users; }

        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = users.FirstOrDefault(u => u.LoginName.Equals(loginName, StringComparison.OrdinalIgnoreCase));
                if (user == null) throw new SPException("User cannot be found.");
                return user;
            }
        }

        public int Count { get { return users.Count(); } }
        public IEnumerator<SPUser> GetEnumerator() { return users.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal class GroupData
    {
        internal int Id;
        internal string Name;
        internal string Description;
        internal List<SPUser> Members = new List<SPUser>();
    }

    /// <summary>A site group as seen by the user who opened the web it came from.</summary>
    public class SPGroup : SPPrincipal
    {
        internal readonly GroupData Data;
        private readonly SPUser viewer;

        internal SPGroup(GroupData data, SPUser viewer)
        {
            Data = data;
            this.viewer = viewer;
            ID = data.Id;
        }

        public override string Name { get { return Data.Name; } }
        public string Description { get { return Data.Description; } }
        public SPUserCollection Users { get { return new SPUserCollection(Data.Members); } }
        public bool ContainsCurrentUser { get { return Data.Members.Any(u => u.ID == viewer.ID); } }

        public void AddUser(SPUser user)
        {
            if (!Data.Members.Any(u => u.ID == user.ID)) Data.Members.Add(user);
        }

        public void Update() { }
    }

    public class SPGroupCollection : IEnumerable<SPGroup>
    {
        private readonly SiteData site;
        private readonly List<GroupData> groups;
        private readonly SPUser viewer;

        internal SPGroupCollection(SiteData site, List<GroupData> groups, SPUser viewer)
        {
            this.site = site;
            this.groups = groups;
            this.viewer = viewer;
        }

        public SPGroup this[string name] { get { return GetByName(name); } }

        public SPGroup GetByName(string name)
        {
            GroupData data = groups.FirstOrDefault(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (data == null) throw new SPException("Group cannot be found.");
            return new SPGroup(data, viewer);
        }

        /// <summary>
        /// The owner argument is ignored in this stub, and the new group is not returned. In
        /// SharePoint, owner becomes the group's owner.
        /// </summary>
        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            if (site.Groups.Any(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("The specified name is already in use.");
            GroupData data = new GroupData { Id = site.NextPrincipalId++, Name = name, Description = description };
            if (defaultUser != null) data.Members.Add(defaultUser);
            site.Groups.Add(data);
        }

        /// <summary>Removes the group and every role assignment it holds in the site collection.</summary>
        public void Remove(string name)
        {
            SPGroup group = GetByName(name);
            site.Groups.Remove(group.Data);
            foreach (ISecurable securable in site.Securables()) securable.RoleAssignments.Remove(group);
        }

        public int Count { get { return groups.Count; } }
        public IEnumerator<SPGroup> GetEnumerator() { return groups.Select(g => new SPGroup(g, viewer)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum SPRoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6
    }

    public class SPRoleDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public SPBasePermissions BasePermissions { get; set; }
        public SPRoleType Type { get; internal set; }
    }

    public class SPRoleDefinitionCollection : IEnumerable<SPRoleDefinition>
    {
        private readonly SiteData site;

        internal SPRoleDefinitionCollection(SiteData site) { this.site = site; }

        public SPRoleDefinition this[string name]
        {
            get
            {
                SPRoleDefinition definition = site.RoleDefinitions.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (definition == null) throw new SPException("Permission level cannot be found.");
                return definition;
            }
        }

        public SPRoleDefinition GetByType(SPRoleType type)
        {
            return site.RoleDefinitions.First(d => d.Type == type);
        }

        public void Add(SPRoleDefinition definition)
        {
            if (site.RoleDefinitions.Any(d => d.Name.Equals(definition.Name, StringComparison.OrdinalIgnoreCase)))
                throw new SPException("A permission level with this name already exists.");
            site.RoleDefinitions.Add(definition);
        }

        /// <summary>Deletes the level and unbinds it from every role assignment of the site collection.</summary>
        public void Delete(string name)
        {
            SPRoleDefinition definition = this[name];
            site.RoleDefinitions.Remove(definition);
            foreach (ISecurable securable in site.Securables())
                foreach (SPRoleAssignment assignment in securable.RoleAssignments) assignment.RoleDefinitionBindings.Remove(definition);
        }

        public IEnumerator<SPRoleDefinition> GetEnumerator() { return site.RoleDefinitions.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleDefinitionBindingCollection : IEnumerable<SPRoleDefinition>
    {
        private readonly List<SPRoleDefinition> bindings = new List<SPRoleDefinition>();

        public void Add(SPRoleDefinition definition)
        {
            if (!bindings.Contains(definition)) bindings.Add(definition);
        }

        internal void Remove(SPRoleDefinition definition) { bindings.Remove(definition); }

        public int Count { get { return bindings.Count; } }
        public IEnumerator<SPRoleDefinition> GetEnumerator() { return bindings.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
            RoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
        }

        public SPPrincipal Member { get; private set; }
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }
        /// <summary>
        /// Update does nothing in this stub, because bindings added to an assignment already in a
        /// collection apply at once. SharePoint saves them only on Update.
        /// </summary>
        public void Update() { }
    }

    public class SPRoleAssignmentCollection : IEnumerable<SPRoleAssignment>
    {
        private readonly List<SPRoleAssignment> assignments = new List<SPRoleAssignment>();
        private readonly SPList owner;

        internal SPRoleAssignmentCollection(SPList owner) { this.owner = owner; }

        /// <summary>Adds the assignment; for a principal that already has one, its bindings are merged.</summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            if (owner != null && !owner.HasUniqueRoleAssignments)
                throw new SPException("This operation is not allowed on an object that inherits permissions.");
            if (roleAssignment.RoleDefinitionBindings.Count == 0)
                throw new SPException("Cannot add a role assignment with empty role definition binding collection.");
            SPRoleAssignment existing = assignments.FirstOrDefault(a => a.Member.ID == roleAssignment.Member.ID);
            if (existing == null) assignments.Add(roleAssignment);
            else foreach (SPRoleDefinition definition in roleAssignment.RoleDefinitionBindings) existing.RoleDefinitionBindings.Add(definition);
        }

        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            SPRoleAssignment assignment = assignments.FirstOrDefault(a => a.Member.ID == principal.ID);
            if (assignment == null) throw new ArgumentException("Value does not fall within the expected range.");
            return assignment;
        }

        public void Remove(SPPrincipal principal) { assignments.RemoveAll(a => a.Member.ID == principal.ID); }
        internal void Clear() { assignments.Clear(); }

        public int Count { get { return assignments.Count; } }
        public IEnumerator<SPRoleAssignment> GetEnumerator() { return assignments.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0x0,
        ViewListItems = 0x1,
        AddListItems = 0x2,
        EditListItems = 0x4,
        DeleteListItems = 0x8,
        ApproveItems = 0x10,
        OpenItems = 0x20,
        ViewVersions = 0x40,
        DeleteVersions = 0x80,
        CancelCheckout = 0x100,
        ManagePersonalViews = 0x200,
        ManageLists = 0x800,
        ViewFormPages = 0x1000,
        Open = 0x10000,
        ViewPages = 0x20000,
        AddAndCustomizePages = 0x40000,
        ApplyThemeAndBorder = 0x80000,
        ApplyStyleSheets = 0x100000,
        ViewUsageData = 0x200000,
        CreateSSCSite = 0x400000,
        ManageSubwebs = 0x800000,
        CreateGroups = 0x1000000,
        ManagePermissions = 0x2000000,
        BrowseDirectories = 0x4000000,
        BrowseUserInfo = 0x8000000,
        AddDelPrivateWebParts = 0x10000000,
        UpdatePersonalWebParts = 0x20000000,
        ManageWeb = 0x40000000,
        FullMask = 0x7FFFFFFFFFFFFFFF
    }

    public class SPFeatureDefinition
    {
        internal SPFeatureDefinition(Guid id, string displayName, Version version)
        {
            Id = id;
            DisplayName = displayName;
            Version = version;
        }

        public Guid Id { get; private set; }
        public string DisplayName { get; private set; }
        public Version Version { get; private set; }
    }

    public class SPFeature
    {
        internal SPFeature(SPFeatureDefinition definition, object parent)
        {
            Definition = definition;
            Parent = parent;
            Version = definition.Version;
        }

        public SPFeatureDefinition Definition { get; private set; }
        public Guid DefinitionId { get { return Definition.Id; } }
        public object Parent { get; private set; }
        public Version Version { get; internal set; }
    }

    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly SPSite site;

        internal SPFeatureCollection(SPSite site) { this.site = site; }

        /// <summary>The activated feature with this definition id, or null.</summary>
        public SPFeature this[Guid featureId]
        {
            get
            {
                SPFeature feature = site.Data.Features.FirstOrDefault(f => f.DefinitionId == featureId);
                return feature == null ? null : new SPFeature(feature.Definition, site) { Version = feature.Version };
            }
        }

        internal SPFeature Add(SPFeatureDefinition definition)
        {
            if (this[definition.Id] != null) throw new SPException("Feature '" + definition.Id + "' is already activated at scope '" + site.Url + "'.");
            site.Data.Features.Add(new SPFeature(definition, null));
            return this[definition.Id];
        }

        internal void Remove(Guid featureId) { site.Data.Features.RemoveAll(f => f.DefinitionId == featureId); }

        public int Count { get { return site.Data.Features.Count; } }
        public IEnumerator<SPFeature> GetEnumerator() { return site.Data.Features.Select(f => this[f.DefinitionId]).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
        public SPFeatureDefinition Definition { get { return Feature.Definition; } }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUpgrading(SPFeatureReceiverProperties properties, string upgradeActionName, IDictionary<string, string> parameters) { }
    }
}
