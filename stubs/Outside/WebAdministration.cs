// Stand-in for Microsoft.Web.Administration (IIS is not rebuilt): sites, applications and
// configuration sections kept in one XML file, with "Default Web Site" as site 1. The file is
// MDAG_APPLICATIONHOST, or MdagHost/applicationHost.config in the common application data folder.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Every wrapper reads and writes the one XDocument loaded here, so edits made through sites,
    /// applications and sections stay in memory until CommitChanges saves the whole document; a
    /// ServerManager made later rereads the file.
    /// </summary>
    public class ServerManager : IDisposable
    {
        private readonly string path;
        private readonly XDocument document;

        public ServerManager()
        {
            path = Environment.GetEnvironmentVariable("MDAG_APPLICATIONHOST")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MdagHost", "applicationHost.config");
            document = File.Exists(path)
                ? XDocument.Load(path)
                : new XDocument(new XElement("applicationHost", new XElement("site", new XAttribute("id", 1), new XAttribute("name", "Default Web Site"))));
            Sites = new SiteCollection(document.Root);
        }

        public SiteCollection Sites { get; }

        public Configuration GetApplicationHostConfiguration() => new Configuration(document.Root);

        public void CommitChanges()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            document.Save(path);
        }

        /// <summary>
        /// Empty here and holds nothing open, while Microsoft.Web.Administration's ServerManager
        /// releases its IIS configuration objects.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SiteCollection : System.Collections.Generic.IEnumerable<Site>
    {
        private readonly XElement root;

        internal SiteCollection(XElement root)
        {
            this.root = root;
        }

        /// <summary>
        /// The site of that name, or null.
        /// </summary>
        public Site this[string name] => this.FirstOrDefault(s => s.Name == name);

        public System.Collections.Generic.IEnumerator<Site> GetEnumerator() => root.Elements("site").Select(e => new Site(e)).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Site
    {
        private readonly XElement element;

        internal Site(XElement element)
        {
            this.element = element;
        }

        public long Id => (long)element.Attribute("id");

        public string Name => (string)element.Attribute("name");

        public ApplicationCollection Applications => new ApplicationCollection(element);
    }

    public class ApplicationCollection
    {
        private readonly XElement site;

        internal ApplicationCollection(XElement site)
        {
            this.site = site;
        }

        /// <summary>
        /// The application at that path ("/mydss"), or null.
        /// </summary>
        public Application this[string path] => site.Elements("application").Where(e => (string)e.Attribute("path") == path).Select(e => new Application(e)).FirstOrDefault();

        public Application Add(string path, string physicalPath)
        {
            if (this[path] != null)
                throw new InvalidOperationException($"Приложение {path} уже существует.");
            var element = new XElement("application", new XAttribute("path", path), new XAttribute("physicalPath", physicalPath));
            site.Add(element);
            return new Application(element);
        }

        public void Remove(Application application)
        {
            site.Elements("application").Where(e => (string)e.Attribute("path") == application.Path).Remove();
        }
    }

    public class Application
    {
        private readonly XElement element;

        internal Application(XElement element)
        {
            this.element = element;
        }

        public string Path => (string)element.Attribute("path");

        public string PhysicalPath => (string)element.Attribute("physicalPath");

        public string ApplicationPoolName
        {
            get => (string)element.Attribute("applicationPool");
            set => element.SetAttributeValue("applicationPool", value);
        }
    }

    public class Configuration
    {
        private readonly XElement root;

        internal Configuration(XElement root)
        {
            this.root = root;
        }

        /// <summary>
        /// The section at that location ("Default Web Site/mydss"), made when missing.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            // Any location and section name is made on request, with no check against the IIS
            // configuration schema.
            var location = root.Elements("location").FirstOrDefault(e => (string)e.Attribute("path") == locationPath);
            if (location == null)
                root.Add(location = new XElement("location", new XAttribute("path", locationPath)));
            var section = location.Elements("section").FirstOrDefault(e => (string)e.Attribute("name") == sectionPath);
            if (section == null)
                location.Add(section = new XElement("section", new XAttribute("name", sectionPath)));
            return new ConfigurationSection(section);
        }

        public void RemoveLocationPath(string locationPath)
        {
            root.Elements("location").Where(e => (string)e.Attribute("path") == locationPath).Remove();
        }
    }

    public class ConfigurationSection
    {
        private readonly XElement element;

        internal ConfigurationSection(XElement element)
        {
            this.element = element;
        }

        public object this[string attributeName]
        {
            // Values come back as strings, or null when unset, where Microsoft.Web.Administration
            // gives values typed by the schema.
            get => (string)element.Attribute(attributeName);
            set => element.SetAttributeValue(attributeName, value);
        }
    }
}
