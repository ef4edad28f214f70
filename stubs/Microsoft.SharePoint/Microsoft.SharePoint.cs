// Stand-in for the SharePoint 2007 server object model (assembly Microsoft.SharePoint), a host
// program that can't be had here. It holds only the types and members that ConsoleApplication5
// calls, and builds the farm from the XML file named by the environment variable SPFARM_XML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Here a site collection is only a count read from the farm file, with no sites in it, unlike
    /// SharePoint's collection of SPSite objects.
    /// </summary>
    public class SPSiteCollection
    {
        public int Count { get; internal set; }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        // The setup root of the stand-in is the folder that holds this assembly.
        public static string GetGenericSetupPath(string subdirectory)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(SPUtility).Assembly.Location), subdirectory);
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum SPObjectStatus { Online, Disabled }

    public enum SPUrlZone { Default, Intranet, Internet, Custom, Extranet }

    /// <summary>
    /// This stub has only two server roles; SharePoint's SPServerRole also has Invalid and
    /// SingleServer.
    /// </summary>
    public enum SPServerRole { Application, WebFrontEnd }

    public class SPServerCollection : List<SPServer> { }

    public class SPWebApplicationCollection : List<SPWebApplication> { }

    public class SPContentDatabaseCollection : List<SPContentDatabase> { }

    public class SPPersistedObject
    {
        public Guid Id { get; private set; }
        public string Name { get; internal set; }
        public string DisplayName { get { return Name; } }
        public string TypeName { get; internal set; }
        public SPObjectStatus Status { get; internal set; }
        public SPPersistedObject Parent { get; private set; }
        public SPFarm Farm { get; private set; }
        // The attributes of the object's element in the farm file.
        public Hashtable Properties { get; private set; }

        internal void Read(XmlElement element, SPPersistedObject parent)
        {
            // Each read gives a new random Id, so an object's Id changes every time the farm is
            // loaded, unlike SharePoint, where the Id is stored in the configuration database.
            Id = Guid.NewGuid();
            Parent = parent;
            Farm = parent == null ? (SPFarm)this : parent.Farm;
            Properties = new Hashtable();
            foreach (XmlAttribute attribute in element.Attributes)
                Properties[attribute.Name] = attribute.Value;
            Name = element.GetAttribute("name");
            TypeName = GetType().Name;
            if (element.GetAttribute("status") == "Disabled")
                Status = SPObjectStatus.Disabled;
        }
    }

    public class SPPersistedUpgradableObject : SPPersistedObject
    {
        public Version BuildVersion
        {
            get { return this == Farm || Properties["buildVersion"] != null ? new Version((string)Properties["buildVersion"]) : Farm.BuildVersion; }
        }

        public bool NeedsUpgrade { get { return BuildVersion < Farm.BuildVersion; } }
    }

    public class SPProcessIdentity : SPPersistedObject
    {
        public string Username { get; internal set; }
    }

    public class SPApplicationPool : SPProcessIdentity { }

    public class SPTimerService : SPPersistedUpgradableObject
    {
        public SPProcessIdentity ProcessIdentity { get; internal set; }
    }

    public class SPService : SPPersistedUpgradableObject { }

    public class SPServiceInstance : SPPersistedUpgradableObject
    {
        public SPService Service { get; internal set; }
        public bool Hidden { get; internal set; }
    }

    public class SPServer : SPPersistedUpgradableObject
    {
        public string Address { get; internal set; }
        public List<SPServiceInstance> ServiceInstances { get; private set; }

        public SPServerRole Role
        {
            // The stub derives the role from the server's service instances, unlike SharePoint,
            // which stores each server's role in the farm configuration.
            get
            {
                foreach (SPServiceInstance instance in ServiceInstances)
                    if (instance.Service.TypeName == "Windows SharePoint Services Web Application")
                        return SPServerRole.WebFrontEnd;
                return SPServerRole.Application;
            }
        }

        internal SPServer(XmlElement element, SPFarm farm)
        {
            Read(element, farm);
            Address = Name = element.GetAttribute("address");
            ServiceInstances = new List<SPServiceInstance>();
            foreach (XmlElement child in element.SelectNodes("ServiceInstance"))
            {
                // The farm file names an instance's type as the configuration store records it,
                // e.g. the search service instance of Microsoft.Office.Server.Search.
                SPServiceInstance instance = child.HasAttribute("type")
                    ? (SPServiceInstance)Activator.CreateInstance(Type.GetType(child.GetAttribute("type"), true))
                    : new SPServiceInstance();
                instance.Read(child, this);
                instance.Hidden = child.GetAttribute("hidden") == "true";
                instance.Service = new SPService();
                instance.Service.Read(child, farm);
                instance.Service.TypeName = child.GetAttribute("service");
                ServiceInstances.Add(instance);
            }
        }
    }

    public class SPAlternateUrl
    {
        public SPUrlZone UrlZone { get; internal set; }
        public string IncomingUrl { get; internal set; }
    }

    public class SPContentDatabase : SPPersistedUpgradableObject
    {
        public string Server { get; internal set; }
        public SPSiteCollection Sites { get; internal set; }
    }

    public class SPWebApplication : SPPersistedUpgradableObject
    {
        public bool IsAdministrationWebApplication { get { return this is SPAdministrationWebApplication; } }
        public SPApplicationPool ApplicationPool { get; private set; }
        public SPContentDatabaseCollection ContentDatabases { get; private set; }
        public List<SPAlternateUrl> AlternateUrls { get; private set; }

        internal void Read(XmlElement element, SPWebService service)
        {
            Read(element, (SPPersistedObject)service);
            ApplicationPool = new SPApplicationPool();
            ApplicationPool.Read(element, this);
            ApplicationPool.Name = element.GetAttribute("appPool");
            ApplicationPool.Username = element.GetAttribute("appPoolAccount");
            AlternateUrls = new List<SPAlternateUrl>();
            foreach (XmlElement child in element.SelectNodes("AlternateUrl"))
            {
                SPAlternateUrl url = new SPAlternateUrl();
                url.UrlZone = (SPUrlZone)Enum.Parse(typeof(SPUrlZone), child.GetAttribute("zone"));
                url.IncomingUrl = child.GetAttribute("url");
                AlternateUrls.Add(url);
            }
            ContentDatabases = new SPContentDatabaseCollection();
            foreach (XmlElement child in element.SelectNodes("ContentDatabase"))
            {
                SPContentDatabase db = new SPContentDatabase();
                db.Read(child, this);
                db.Server = child.GetAttribute("server");
                db.Sites = new SPSiteCollection();
                db.Sites.Count = int.Parse(child.GetAttribute("sites"));
                ContentDatabases.Add(db);
            }
        }
    }

    public class SPAdministrationWebApplication : SPWebApplication { }

    public class SPWebService : SPPersistedUpgradableObject
    {
        public SPWebApplicationCollection WebApplications { get; private set; }

        public static SPWebService ContentService { get { return SPFarm.Local.ContentService; } }

        public static SPWebService AdministrationService { get { return SPFarm.Local.AdministrationService; } }

        internal SPWebService(XmlElement farmElement, SPFarm farm, bool administration)
        {
            Read(farmElement, farm);
            WebApplications = new SPWebApplicationCollection();
            foreach (XmlElement child in farmElement.SelectNodes("WebApplication"))
            {
                if ((child.GetAttribute("admin") == "true") != administration)
                    continue;
                SPWebApplication webapp = administration ? new SPAdministrationWebApplication() : new SPWebApplication();
                webapp.Read(child, this);
                WebApplications.Add(webapp);
            }
        }
    }

    public class SPFarm : SPPersistedUpgradableObject
    {
        static SPFarm local;

        public SPServerCollection Servers { get; private set; }
        public SPTimerService TimerService { get; private set; }
        internal SPWebService ContentService, AdministrationService;

        public static SPFarm Local
        {
            get
            {
                // The stub always builds a farm from the file, unlike SharePoint, where Local is
                // null on a machine that has not joined a farm.
                if (local == null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Environment.GetEnvironmentVariable("SPFARM_XML"));
                    local = new SPFarm(doc.DocumentElement);
                }
                return local;
            }
        }

        SPFarm(XmlElement element)
        {
            Read(element, null);
            TimerService = new SPTimerService();
            TimerService.Read(element, this);
            TimerService.ProcessIdentity = new SPProcessIdentity();
            TimerService.ProcessIdentity.Read(element, TimerService);
            TimerService.ProcessIdentity.Username = element.GetAttribute("timerAccount");
            Servers = new SPServerCollection();
            foreach (XmlElement child in element.SelectNodes("Server"))
                Servers.Add(new SPServer(child, this));
            ContentService = new SPWebService(element, this, false);
            AdministrationService = new SPWebService(element, this, true);
        }
    }
}
