// The settings file of application and per-user properties (first commit lacks the class).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Keeps properties in an XML file: &lt;settings&gt;&lt;application&gt;&lt;property name=".."&gt;value&lt;/property&gt;...
    /// &lt;user id=".."&gt;&lt;property name=".."&gt;value or &lt;entry name=".." value=".."/&gt; items&lt;/property&gt;.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IDataStorage))]
    public class DataStorage : IDataStorage
    {
        /// <summary>
        /// File name that the parameterless constructor resolves through OeProductInfo into the
        /// application data directory.
        /// </summary>
        public const string DefaultSettingsFileName = "settings.xml";

        /// <summary>
        /// Static, so every instance shares one lock whatever its path; it serializes access within
        /// this process only.
        /// </summary>
        private static readonly object LockObject = new object();
        private readonly string path;

        public DataStorage()
            : this(OeProductInfo.Instance.MakeFullPathInAppDataDirectory(DefaultSettingsFileName))
        {
        }

        public DataStorage(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Every call loads the whole file, changes it and saves it under the lock; nothing is
        /// cached between calls.
        /// </summary>
        public void SetApplicationProperty(string propertyName, string value) => Change(d => SetProperty(d.Root.Element("application"), propertyName, value));

        /// <summary>
        /// A missing property gives null; a property that holds entries gives their concatenated
        /// text, as XElement.Value does.
        /// </summary>
        public string GetApplicationProperty(string propertyName) => Read(d => Property(d.Root.Element("application"), propertyName)?.Value);

        public void DeleteApplicationProperty(string propertyName) => Change(d => Property(d.Root.Element("application"), propertyName)?.Remove());

        /// <summary>
        /// Setting creates the user element if needed. Reading and deleting never create it, so for
        /// an unknown user they give null or do nothing.
        /// </summary>
        public void SetUserProperty(string userId, string propertyName, string value) => Change(d => SetProperty(User(d, userId, true), propertyName, value));

        public string GetUserProperty(string userId, string propertyName) => Read(d => Property(User(d, userId, false), propertyName)?.Value);

        public void DeleteUserProperty(string userId, string propertyName) => Change(d => Property(User(d, userId, false), propertyName)?.Remove());

        public void AddUserPropertyEntry(string userId, string propertyName, string entryName, string value)
        {
            Change(d =>
            {
                var user = User(d, userId, true);
                // Existing entries are never checked, so adding the same name and value twice
                // stores two entries.
                var property = Property(user, propertyName) ?? AddProperty(user, propertyName);
                property.Add(new XElement("entry", new XAttribute("name", entryName), new XAttribute("value", value ?? string.Empty)));
            });
        }

        public void RemoveUserPropertyEntry(string userId, string propertyName, string entryName, string value)
        {
            // Removes every entry that matches both name and value. For an unknown user or
            // property the ?. ends the whole chain and nothing changes, though the file is still
            // saved.
            Change(d => Property(User(d, userId, false), propertyName)?.Elements("entry")
                .Where(e => (string)e.Attribute("name") == entryName && (string)e.Attribute("value") == value).Remove());
        }

        public List<string> GetAllUserPropertyEntries(string userId, string propertyName, string entryName)
        {
            // An unknown user or property gives an empty list rather than null.
            return Read(d => Property(User(d, userId, false), propertyName)?.Elements("entry")
                .Where(e => (string)e.Attribute("name") == entryName).Select(e => (string)e.Attribute("value")).ToList()) ?? new List<string>();
        }

        public List<string> GetAllUserSids()
        {
            // Ids of all user elements in file order; an element without an id attribute gives
            // null.
            return Read(d => d.Root.Elements("user").Select(u => (string)u.Attribute("id")).ToList());
        }

        private static XElement User(XDocument document, string userId, bool create)
        {
            // The first user element with that id wins.
            var user = document.Root.Elements("user").FirstOrDefault(u => (string)u.Attribute("id") == userId);
            if (user == null && create)
                document.Root.Add(user = new XElement("user", new XAttribute("id", userId)));
            return user;
        }

        private static XElement Property(XElement parent, string name)
        {
            // A null parent gives null, so callers can chain from a missing user.
            return parent?.Elements("property").FirstOrDefault(p => (string)p.Attribute("name") == name);
        }

        private static XElement AddProperty(XElement parent, string name)
        {
            var property = new XElement("property", new XAttribute("name", name));
            parent.Add(property);
            return property;
        }

        /// <summary>
        /// Setting Value replaces any entry children with the text; null is stored as an empty
        /// string.
        /// </summary>
        private static void SetProperty(XElement parent, string name, string value)
        {
            (Property(parent, name) ?? AddProperty(parent, name)).Value = value ?? string.Empty;
        }

        private T Read<T>(System.Func<XDocument, T> read)
        {
            lock (LockObject)
                return read(Load());
        }

        private void Change(System.Action<XDocument> change)
        {
            lock (LockObject)
            {
                var document = Load();
                change(document);
                // The folder is created before saving, so the first save into a new application
                // data directory works.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                document.Save(path);
            }
        }

        private XDocument Load()
        {
            // A missing file reads as an empty settings document and is written only on the first
            // Change. A malformed file throws from XDocument.Load.
            var document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("settings"));
            // The application element is put first when it is missing, so application property
            // calls always find a parent.
            if (document.Root.Element("application") == null)
                document.Root.AddFirst(new XElement("application"));
            return document;
        }
    }
}
