/*
 * Stand-in for SharePoint Server's lists: lists and document libraries found by title or id,
 * typed fields, items with field values and attachments, and a library's folders and files.
 * All of it lives in memory inside the web that holds the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType
    {
        GenericList = 100,
        DocumentLibrary = 101
    }

    public enum SPFieldType
    {
        Invalid = 0,
        Integer = 1,
        Text = 2,
        Note = 3,
        DateTime = 4,
        Counter = 5,
        Choice = 6,
        Lookup = 7,
        Boolean = 8,
        Number = 9,
        Currency = 10,
        URL = 11,
        User = 20
    }

    public class SPListCollection : IEnumerable<SPList>
    {
        private readonly WebData web;
        private readonly List<SPList> lists = new List<SPList>();

        internal SPListCollection(WebData web) { this.web = web; }

        public SPList this[string title]
        {
            get
            {
                SPList list = TryGetList(title);
                if (list == null) throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.ServerRelativeUrl + "'.");
                return list;
            }
        }

        public SPList TryGetList(string listTitle)
        {
            return lists.FirstOrDefault(l => l.Title.Equals(listTitle, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// fetchMetadata is ignored in this stub and the list is found by ID alone. In SharePoint
        /// this argument decides whether the list's metadata is loaded with it.
        /// </summary>
        public SPList GetList(Guid listId, bool fetchMetadata)
        {
            SPList list = lists.FirstOrDefault(l => l.ID == listId);
            if (list == null) throw new SPException("List does not exist.");
            return list;
        }

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null)
                throw new SPException("A list, survey, discussion board, or document library with the specified title already exists in this Web site.");
            SPList list = new SPList(web, title, description, templateType);
            lists.Add(list);
            return list.ID;
        }

        public void Delete(Guid id) { lists.Remove(GetList(id, false)); }

        public int Count { get { return lists.Count; } }
        public IEnumerator<SPList> GetEnumerator() { return lists.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPList : ISecurable
    {
        internal readonly WebData Web;
        internal readonly List<SPListItem> StoredItems = new List<SPListItem>();
        internal int NextItemId = 1;

        internal SPList(WebData web, string title, string description, SPListTemplateType templateType)
        {
            Web = web;
            ID = Guid.NewGuid();
            Title = title;
            Description = description;
            BaseTemplate = templateType;
            ReadSecurity = 1;
            WriteSecurity = 1;
            Fields = new SPFieldCollection();
            Fields.Add("Title", SPFieldType.Text, false);
            RoleAssignments = new SPRoleAssignmentCollection(this);
            Url = templateType == SPListTemplateType.DocumentLibrary ? title : "Lists/" + title;
            if (templateType == SPListTemplateType.DocumentLibrary) RootFolder = new SPFolder(this, null, title);
        }

        public Guid ID { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public SPListTemplateType BaseTemplate { get; private set; }
        public bool Hidden { get; set; }
        public bool OnQuickLaunch { get; set; }
        /// <summary>
        /// ReadSecurity and WriteSecurity are stored but never consulted in this stub, so every
        /// item stays readable and writable. In SharePoint, a value of 2 limits users to the items
        /// they created.
        /// </summary>
        public int ReadSecurity { get; set; }
        public int WriteSecurity { get; set; }
        public SPFieldCollection Fields { get; private set; }
        public SPFolder RootFolder { get; private set; }
        public bool HasUniqueRoleAssignments { get; private set; }
        public SPRoleAssignmentCollection RoleAssignments { get; private set; }
        /// <summary>The list's URL relative to its web, such as "Lists/Contracts" or "Shared Documents".</summary>
        internal string Url { get; private set; }

        public SPListItemCollection Items { get { return new SPListItemCollection(this); } }

        public SPListItem GetItemById(int id)
        {
            SPListItem item = StoredItems.FirstOrDefault(i => i.ID == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return item;
        }

        /// <summary>The item, with fields named by display or internal name; an unknown name throws.</summary>
        public SPListItem GetItemByIdSelectedFields(int id, params string[] fields)
        {
            foreach (string field in fields) Fields.GetField(field);
            return GetItemById(id);
        }

        /// <summary>Gives the list its own role assignments; does nothing when it already has them.</summary>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            if (HasUniqueRoleAssignments) return;
            HasUniqueRoleAssignments = true;
            if (copyRoleAssignments)
                foreach (SPRoleAssignment assignment in Web.RoleAssignments) RoleAssignments.Add(assignment);
        }

        public void ResetRoleInheritance()
        {
            HasUniqueRoleAssignments = false;
            RoleAssignments.Clear();
        }

        /// <summary>
        /// Update does nothing in this stub, because property changes take effect at once in
        /// memory. SharePoint saves an SPList's changes only when Update is called.
        /// </summary>
        public void Update() { }
    }

    public class SPField
    {
        internal SPField(string title, SPFieldType type)
        {
            Title = title;
            InternalName = title;
            Type = type;
        }

        public string Title { get; private set; }
        public string InternalName { get; private set; }
        public SPFieldType Type { get; set; }
        /// <summary>
        /// Update does nothing in this stub, so a new Type applies at once. SharePoint saves field
        /// changes only on Update.
        /// </summary>
        public void Update() { }
    }

    public class SPFieldCollection : IEnumerable<SPField>
    {
        private readonly List<SPField> fields = new List<SPField>();

        public SPField this[string displayName] { get { return GetField(displayName); } }

        /// <summary>Finds a field by display name or internal name.</summary>
        public SPField GetField(string name)
        {
            SPField field = fields.FirstOrDefault(f => f.Title == name || f.InternalName == name);
            if (field == null) throw new ArgumentException("Field '" + name + "' does not exist.");
            return field;
        }

        private bool ContainsField(string name) { return fields.Any(f => f.Title == name || f.InternalName == name); }

        /// <summary>
        /// The required flag is dropped in this stub, and the display name comes back as the
        /// internal name. SharePoint sets the field's Required property, and the internal name it
        /// returns can differ, for example with spaces encoded as _x0020_.
        /// </summary>
        public string Add(string displayName, SPFieldType type, bool required)
        {
            if (ContainsField(displayName)) throw new SPException("A duplicate field name \"" + displayName + "\" was found.");
            fields.Add(new SPField(displayName, type));
            return displayName;
        }

        public int Count { get { return fields.Count; } }
        public IEnumerator<SPField> GetEnumerator() { return fields.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPList list;

        internal SPListItemCollection(SPList list) { this.list = list; }

        /// <summary>A new item, stored in the list by its first Update.</summary>
        public SPListItem Add() { return new SPListItem(list, null); }

        public int Count { get { return list.StoredItems.Count; } }
        public IEnumerator<SPListItem> GetEnumerator() { return list.StoredItems.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPListItem
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SPListItem(SPList list, SPFile file)
        {
            ParentList = list;
            File = file;
            Attachments = new SPAttachmentCollection(this);
        }

        public int ID { get; private set; }
        public SPList ParentList { get; private set; }
        public SPFile File { get; private set; }
        public SPAttachmentCollection Attachments { get; private set; }
        public string Name { get { return File != null ? File.Name : ID + "_.000"; } }
        public string Url { get { return File != null ? File.Url : ParentList.Url + "/" + ID + "_.000"; } }

        public object this[string fieldName]
        {
            get
            {
                if (fieldName == "ID") return ID;
                object value;
                return values.TryGetValue(ParentList.Fields.GetField(fieldName).InternalName, out value) ? value : null;
            }
            set { values[ParentList.Fields.GetField(fieldName).InternalName] = value; }
        }

        public void Update()
        {
            if (ID != 0) return;
            ID = ParentList.NextItemId++;
            ParentList.StoredItems.Add(this);
        }

        public void Delete() { ParentList.StoredItems.Remove(this); }
    }

    public class SPAttachmentCollection : IEnumerable<string>
    {
        private readonly SPListItem item;
        internal readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

        internal SPAttachmentCollection(SPListItem item) { this.item = item; }

        public string UrlPrefix { get { return item.ParentList.Url + "/Attachments/" + item.ID + "/"; } }

        /// <summary>Stores the attachment at once and returns its URL relative to the web.</summary>
        public string AddNow(string fileName, byte[] data)
        {
            if (Files.ContainsKey(fileName)) throw new SPException("A file with the name \"" + fileName + "\" already exists.");
            item.ParentList.Web.Site.Store(data.Length);
            Files[fileName] = data;
            return UrlPrefix + fileName;
        }

        public int Count { get { return Files.Count; } }
        public IEnumerator<string> GetEnumerator() { return Files.Keys.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFolder
    {
        private readonly SPList list;
        internal readonly List<SPFolder> Children = new List<SPFolder>();
        internal readonly List<SPFile> StoredFiles = new List<SPFile>();

        internal SPFolder(SPList list, SPFolder parent, string name)
        {
            this.list = list;
            ParentFolder = parent;
            Name = name;
            Exists = true;
        }

        /// <summary>A folder that does not exist at this web-relative URL.</summary>
        internal SPFolder(string url)
        {
            Name = url.Substring(url.LastIndexOf('/') + 1);
            missingUrl = url;
        }

        private readonly string missingUrl;

        public string Name { get; private set; }
        public bool Exists { get; private set; }
        public SPFolder ParentFolder { get; private set; }
        public string Url { get { return missingUrl ?? (ParentFolder == null ? Name : ParentFolder.Url + "/" + Name); } }
        public string ServerRelativeUrl { get { return (list == null ? "" : list.Web.ServerRelativeUrl.TrimEnd('/')) + "/" + Url; } }
        public SPFolderCollection SubFolders { get { return new SPFolderCollection(this, list); } }
        public SPFileCollection Files { get { return new SPFileCollection(this, list); } }

        /// <summary>The folder at a web-relative URL within this folder's tree, or null.</summary>
        internal SPFolder Find(string url)
        {
            if (url.Equals(Url, StringComparison.OrdinalIgnoreCase)) return this;
            return url.StartsWith(Url + "/", StringComparison.OrdinalIgnoreCase)
                ? Children.Select(c => c.Find(url)).FirstOrDefault(f => f != null) : null;
        }
    }

    public class SPFolderCollection : IEnumerable<SPFolder>
    {
        private readonly SPFolder parent;
        private readonly SPList list;

        internal SPFolderCollection(SPFolder parent, SPList list)
        {
            this.parent = parent;
            this.list = list;
        }

        public SPFolder this[string name]
        {
            get
            {
                SPFolder folder = parent.Children.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (folder == null) throw new ArgumentException("Value does not fall within the expected range.");
                return folder;
            }
        }

        public SPFolder Add(string name)
        {
            SPFolder folder = parent.Children.FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (folder == null)
            {
                folder = new SPFolder(list, parent, name);
                parent.Children.Add(folder);
            }
            return folder;
        }

        public int Count { get { return parent.Children.Count; } }
        public IEnumerator<SPFolder> GetEnumerator() { return parent.Children.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFileCollection : IEnumerable<SPFile>
    {
        private readonly SPFolder folder;
        private readonly SPList list;

        internal SPFileCollection(SPFolder folder, SPList list)
        {
            this.folder = folder;
            this.list = list;
        }

        /// <summary>Stores the file and its list item; an existing file is replaced only with overwrite.</summary>
        public SPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            MemoryStream content = new MemoryStream();
            file.CopyTo(content);
            SPFile existing = folder.StoredFiles.FirstOrDefault(f => f.Name.Equals(urlOfFile, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                if (!overwrite) throw new SPException("A file with the name " + existing.Url + " already exists.");
                list.Web.Site.Store(content.Length - existing.Content.Length);
                existing.Content = content.ToArray();
                return existing;
            }
            list.Web.Site.Store(content.Length);
            SPFile added = new SPFile(folder, urlOfFile, content.ToArray());
            folder.StoredFiles.Add(added);
            added.Item = new SPListItem(list, added);
            added.Item.Update();
            return added;
        }

        public int Count { get { return folder.StoredFiles.Count; } }
        public IEnumerator<SPFile> GetEnumerator() { return folder.StoredFiles.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFile
    {
        private readonly string missingUrl;
        internal byte[] Content;

        internal SPFile(SPFolder folder, string name, byte[] content)
        {
            ParentFolder = folder;
            Name = name;
            Content = content;
        }

        /// <summary>A file that does not exist at this web-relative URL.</summary>
        internal SPFile(string url)
        {
            missingUrl = url;
            Name = url.Substring(url.LastIndexOf('/') + 1);
        }

        public string Name { get; private set; }
        public bool Exists { get { return Content != null; } }
        public SPFolder ParentFolder { get; private set; }
        public SPListItem Item { get; internal set; }
        public string Url { get { return missingUrl ?? ParentFolder.Url + "/" + Name; } }
        public string ServerRelativeUrl { get { return ParentFolder.ServerRelativeUrl + "/" + Name; } }

        public long Length
        {
            get
            {
                if (!Exists) throw new FileNotFoundException("File Not Found.", missingUrl);
                return Content.Length;
            }
        }

        public byte[] OpenBinary()
        {
            if (!Exists) throw new FileNotFoundException("File Not Found.", missingUrl);
            return Content;
        }

        /// <summary>
        /// Update does nothing in this stub; content is already stored by SPFileCollection.Add.
        /// SharePoint saves changes to file properties only on Update.
        /// </summary>
        public void Update() { }
    }
}
