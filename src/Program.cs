/*
 * Gathers the configuration of a SharePoint farm and writes it as an HTML report in the working
 * directory. The data comes from the registry, the SharePoint server object model and the XML that
 * `stsadm -o enumssp -all` prints. Main first calls the four gathering methods, which fill public
 * fields and two-dimensional string arrays. It then calls the write methods, which stream HTML
 * into a writer opened when the object is constructed. The order of calls matters: enumWebApps
 * reads the SSP rows that enumSSPs built, the SSP section matches web apps to SSPs by a row index
 * stored in both tables, and writeExitHTML closes the writer, so it must be the last call. Each
 * gathering method prints the exception message and ends the process when anything inside it
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;

namespace ConsoleApplication5
{
    /// <summary>
    /// Holds the gathered farm data and the report writer in one object. The gathering methods
    /// reset and reuse the shared count field as their row cursor, so their calls must not be
    /// interleaved.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Configuration database connection string read from the registry; farmConfig splits it to
        /// get the server and database names.
        /// </summary>
        public string DSN;
        public string BuildVersion;
        public string confgDbName;
        public string confgDbServerName;
        public string adminDbName;
        public string adminDbServerName;
        /// <summary>
        /// Starts as null and is built up by the output handler while stsadm runs; enumSSPs parses
        /// it as XML.
        /// </summary>
        public string sspOutputText;
        public string adminURL;
        public string systemAccount;
        /// <summary>
        /// Server addresses in farm enumeration order; a row here is the same row in
        /// ServicesOnServers and m_SearchRole.
        /// </summary>
        public string[] Servers;
        /// <summary>
        /// Search role text for each server row, or null when that server has no visible search
        /// service instance whose role was read.
        /// </summary>
        public string[] m_SearchRole;
        /// <summary>
        /// Ten fixed slots, rebuilt for each server, so that the report lists known services in one
        /// set order whatever order the farm returns them in.
        /// </summary>
        public string[] tempArrayOfServices;
        public string[] ServersBuildVersion;
        /// <summary>
        /// One row per server with 50 columns: column 49 holds the total number of service
        /// instances as text, and the lower columns hold the type names of instances that are not
        /// disabled.
        /// </summary>
        public string[,] ServicesOnServers;
        /// <summary>
        /// One row per SSP: 0 row index as text, 1 default flag, 2 admin URL, 3 MySite URL, 4 name,
        /// 5 SSP database name, 6 search database name, 7 index server, 8 SSP database server, 9
        /// search database server, 10 associated web applications XML.
        /// </summary>
        public string[,] SSPDetails;
        /// <summary>
        /// One row per web app: 0 row index, 2 name, 3 content database count, 4 total site
        /// collections, 5 row index of the associated SSP in SSPDetails, 6 application pool name, 7
        /// application pool account.
        /// </summary>
        public string[,] WebAppDetails;
        /// <summary>
        /// Column 0 holds the row index; in the report, columns 2 to 5 (one for each non-default
        /// zone) add an Extended marker when they hold "true".
        /// </summary>
        public string[,] WebAppExtended;
        /// <summary>
        /// Columns 1 to 5 match the zones Default, Intranet, Internet, Custom and Extranet. Each
        /// column holds the latest URL after the first one found in that zone.
        /// </summary>
        public string[,] WebAppInternalAAMURL;
        /// <summary>
        /// Same zone columns as WebAppInternalAAMURL, holding the first URL found in each zone.
        /// </summary>
        public string[,] WebAppPublicAAM;
        public string[,] WebAppDbID;
        /// <summary>
        /// Up to 101 content database names per web app. ContentDBSitesNum holds the matching site
        /// collection counts in the same cells.
        /// </summary>
        public string[,] ContentDBs;
        public string[,] ContentDBSitesNum;
        /// <summary>
        /// count is the row cursor shared by the gathering methods, and each one resets or re-seeds
        /// it before use; tempCount is also used as a loop index in writeServerInf.
        /// </summary>
        public int count, Servernum, tempCount, SSPnum, WebAppnum, ContentDBcount,ServicesCount;
        /// <summary>
        /// XML cursors shared by enumSSPs and enumWebApps; each method overwrites them, so they
        /// only mean something during the current loop.
        /// </summary>
        private XmlNode currentNode, root, sspRoot, childNode;
        private XmlAttributeCollection sspAttributes, childNodesAttributeCollection;
        private System.Collections.IEnumerator ienum, ienum2;
        /// <summary>
        /// xDoc first holds the whole enumssp output. enumWebApps later reloads it with each SSP's
        /// associated web applications fragment. xDoc2 holds one SSP element at a time.
        /// </summary>
        public XmlDocument xDoc = new XmlDocument();
        public XmlDocument xDoc2 = new XmlDocument();
        
        /// <summary>
        /// Created when Program is constructed. This replaces any earlier report file of the same
        /// name in the current directory, even when the process exits before anything is written.
        /// </summary>
        StreamWriter sw = new StreamWriter(".\\SPSFarmReport.html");
        

        /// <summary>
        /// Fills the configuration database names, build version, timer account and Central
        /// Administration URL and database fields that writeFarmConfig prints.
        /// </summary>
        public void farmConfig()
        {
            RegistryKey regKey;
            // OpenSubKey opens the key read-only and gives null where SharePoint is not installed.
            regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\12.0\\Secure\\configdb");

            if (regKey == null)
            {
                Console.WriteLine("You will need to run this program on a server where SharePoint is installed.");
                // The process ends here, leaving the report file that the field initialiser
                // created empty.
                Environment.Exit(0);
            }
            // GetValue gives null when the DSN value is missing, which the next check catches.
            DSN = (String)regKey.GetValue("DSN");

            if (DSN == null)
            {
                Console.WriteLine("You will need to run this program on a server where SharePoint is installed.");
                Environment.Exit(0);
            }

            // Splitting on '=' and ';' alternates keys and values. For example, "Data
            // Source=S1;Initial Catalog=C1;..." gives ["Data Source","S1","Initial
            // Catalog","C1",...], so index 1 is the server and index 3 the database. This only
            // holds when those two keys come first in that order.
            confgDbServerName = DSN.Split(new[] {'=',';'})[1];
            confgDbName = DSN.Split(new[] {'=',';'})[3];
            regKey.Close();

            try
            {
                SPFarm farm = SPWebService.ContentService.Farm;
                BuildVersion = farm.BuildVersion.ToString();
                // The account the farm's timer service runs under, reported as the system account.
                systemAccount = farm.TimerService.ProcessIdentity.Username.ToString();

                SPServerCollection servers = farm.Servers;

                SPWebApplicationCollection collwebapps = SPWebService.AdministrationService.WebApplications;
                SPTimerService SPTimer = farm.TimerService;
                if (collwebapps != null)
                {
                    // Each element of the administration service's collection is cast to
                    // SPAdministrationWebApplication, and the flag check below picks out the
                    // Central Administration application.
                    foreach (SPAdministrationWebApplication webapp in collwebapps)
                    {
                        if (webapp.IsAdministrationWebApplication)
                        {
                            foreach (SPAlternateUrl sau in webapp.AlternateUrls)
                            {
                                string sInternetZone = sau.UrlZone.ToString().Trim();
                                // Only the Default zone URL is kept; if several alternate URLs are
                                // in the Default zone, the last one enumerated wins.
                                switch (sInternetZone)
                                {
                                    case ("Default"):
                                        adminURL = sau.IncomingUrl.ToString();
                                        break;
                                    default: break;
                                }
                            }

                            SPContentDatabaseCollection collContentDBs = webapp.ContentDatabases;
                            foreach (SPContentDatabase db in collContentDBs)
                            {
                                // Each content database is appended, so all of them are reported.
                                adminDbName += db.Name.ToString()+" ;";
                                // Overwritten for each database, so the server of the last
                                // database enumerated is kept.
                                adminDbServerName = db.Server.ToString();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Records each server's address, its non-disabled service types and, for search servers,
        /// the search role. writeServerInf later reads these back by row.
        /// </summary>
        public void enumServers()
        {
            try
            {
                SPFarm farm = SPWebService.ContentService.Farm;
                SPServerCollection servers = farm.Servers;
                Servernum = servers.Count;
                // Both fields are assigned the same array instance.
                ServersBuildVersion = Servers = new String[Servernum];
                m_SearchRole = new String[Servernum];
                // 50 columns per server, with column 49 reserved for the instance count that
                // writeServerInf uses as its starting column.
                ServicesOnServers = new String[Servernum, 50];
                count = 0;

                foreach (SPServer srvr in servers)
                {
                    Servers[count] = srvr.Address;
                    // ServicesCount starts at the instance count and drops by one per instance.
                    // With 3 instances, the type names go to columns 3, 2 and 1. A disabled
                    // instance still uses up its column, which stays null.
                    ServicesCount = srvr.ServiceInstances.Count;
                    ServicesOnServers[count, 49] = srvr.ServiceInstances.Count.ToString();

                    #region Build version of servers (if required)

                    object versionCollection = srvr.GetType().GetProperties().GetValue(12);

                    #endregion

                    #region populate services on servers
                    foreach (SPServiceInstance srvc in srvr.ServiceInstances)
                    {
                        // The status is compared as text, so only instances whose status prints
                        // exactly "Disabled" are skipped.
                        if (srvc.Status.ToString() != "Disabled")
                        {

                            ServicesOnServers[count, ServicesCount] = srvc.Service.TypeName;

                            #region check Search role on the servers
                            if (ServicesOnServers[count, ServicesCount].Trim() == "Office SharePoint Server Search")
                            {
                                if (!(srvc.Hidden)) // Using this check to handle the old version search server service and its associated query server service.
                                {
                                    // Loads the search assembly by its strong name and scans the
                                    // types of its first module. When a type in the search
                                    // administration namespace is found, it reads the instance's
                                    // Role property by reflection, because the object model type
                                    // exposed here does not declare that property.
                                    Module[] modules = Assembly.Load("Microsoft.Office.Server.Search, Version=12.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c").GetModules();
                                    Type[] types = modules[0].GetTypes();
                                    for (int x = 0; x < types.Length; x++)
                                    {
                                        if (types[x].Namespace != null)
                                        {
                                            if (types[x].Namespace.ToString() == "Microsoft.Office.Server.Search.Administration")
                                            {
                                                //   We are good to go and find the service
                                                object userRoleObject = srvc.GetType().GetProperty("Role").GetValue(srvc, null);
                                                m_SearchRole[count] = userRoleObject.ToString();
                                            }
                                        }
                                    }

                                }
                            }
                            #endregion
                        }
                        // Decremented for every instance, including disabled ones, so each
                        // instance keeps its own column.
                        ServicesCount = ServicesCount - 1;
                    }

                    count = count + 1;
                    #endregion
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Echoes stsadm's standard error lines to the console as they arrive.
        /// </summary>
        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Console.WriteLine(e.Data);
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // The completion banner stsadm prints after the XML would make LoadXml fail, so it is
            // dropped here. All other lines are joined without newlines into a single XML string.
            if (e.Data == "Operation completed successfully.") return;
            // At end of stream e.Data is null, and concatenating null adds nothing to the text.
            sspOutputText = sspOutputText + e.Data;
        }

        /// <summary>
        /// Runs stsadm to list all SSPs as XML, then walks that XML to fill one SSPDetails row per
        /// SSP. enumWebApps later re-parses column 10 of each row.
        /// </summary>
        public void enumSSPs()
        {
            // Builds the stsadm path from the SharePoint setup BIN folder, not from the PATH.
            string stsadmLocation = Path.Combine(SPUtility.GetGenericSetupPath("BIN"), "stsadm.exe");
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.CreateNoWindow = true;
            startInfo.FileName = stsadmLocation;
            startInfo.Arguments = " -o enumssp -all";
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardInput = true;
            // Shell execution must be off for standard output and error to be redirected.
            startInfo.UseShellExecute = false;

            bool isMySiteFound, isAdminURLFound;
            // These flags link a type attribute to a later url attribute. They are cleared only
            // after that URL is stored, so they can carry over to later elements.
            isMySiteFound = isAdminURLFound = false;
            Process process = new Process();
            try
            {
                process.ErrorDataReceived += new DataReceivedEventHandler(Process_ErrorDataReceived);
                process.OutputDataReceived += new DataReceivedEventHandler(Process_OutputDataReceived);

                // Create and start the new process
                process.StartInfo = startInfo;
                process.Start();
                // Asynchronous reads can only begin after Start, and both streams are read so that
                // neither pipe fills up and blocks stsadm.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Waiting without a timeout also waits for the redirected asynchronous output to
                // reach end of stream, so sspOutputText is complete before it is parsed.
                process.WaitForExit();
                process.Close();

                // When stsadm rejects the operation, the method returns with SSPnum still 0 and
                // SSPDetails unset. The SSP report then shows "No SSPs Found", and the SSP loop in
                // enumWebApps does not run.
                if (sspOutputText == "Missing operation name or the operation name is invalid.") return;

                // A parse failure is caught below, printed, and ends the process.
                xDoc.LoadXml(sspOutputText);
                this.root = xDoc.DocumentElement;
                ienum = root.GetEnumerator();
                // count starts at the number of SSP elements and is decremented before each use,
                // so the first SSP goes to the last row. With 3 SSPs, the rows filled are 2, 1 and
                // then 0.
                SSPnum = count = xDoc.FirstChild.ChildNodes.Count;
                SSPDetails = new String[SSPnum, 11];
                

                // outer loop FOR SSPs
                while (ienum.MoveNext())
                {
                    bool isDefaultSSP, isWSSServiceDB, isSearchDB;
                    isDefaultSSP = isWSSServiceDB = isSearchDB = false;
                    count = count - 1;
                    // Row index stored as text; enumWebApps writes this same number into
                    // WebAppDetails column 5 to link web apps to this SSP.
                    SSPDetails[count, 0] = count.ToString();
                    currentNode = (XmlNode)ienum.Current;
                    sspAttributes = currentNode.Attributes;
                    foreach (XmlAttribute attrib in sspAttributes)
                    {
                        // Attribute names are trimmed and compared case-insensitively. The default
                        // value is stored as given, and writeSSPInf compares it to "true" exactly.
                        if (attrib.Name.ToString().Trim().ToLower() == "name")
                            SSPDetails[count, 4] = attrib.Value.ToString();

                        if (attrib.Name.ToString().Trim().ToLower() == "default")
                            SSPDetails[count, 1] = attrib.Value.ToString();
                    }

                    // Copies the SSP element into a separate document so its child elements can be
                    // enumerated as the children of a root.
                    xDoc2.LoadXml(currentNode.OuterXml);
                    sspRoot = xDoc2.DocumentElement;
                    ienum2 = sspRoot.GetEnumerator();

                    while (ienum2.MoveNext())
                    {
                        // The per-element flags reset for each child element, but isAdminURLFound
                        // and isMySiteFound carry over until a URL is stored.
                        isDefaultSSP = isWSSServiceDB = isSearchDB = false;
                        childNode = (XmlNode)ienum2.Current;
                        this.childNodesAttributeCollection = childNode.Attributes;
                        foreach (XmlAttribute cTemp in childNodesAttributeCollection)
                        {
                            // Within one element, the type attribute must come before its url
                            // attribute, because the url test only succeeds after an earlier
                            // attribute has set the flags.
                            if (cTemp.Name.ToString().Trim().ToLower() == "type" && cTemp.Value.ToString().Trim().ToLower() == "administration")
                            {
                                isDefaultSSP = true;
                                isAdminURLFound = true;
                            }
                            if (isDefaultSSP && cTemp.Name.ToString().Trim().ToLower() == "url" && isAdminURLFound)
                            {
                                SSPDetails[count, 2] = cTemp.Value.ToString().Trim();
                                isAdminURLFound = false;
                            }

                            if (cTemp.Name.ToString().Trim().ToLower() == "type" && cTemp.Value.ToString().Trim().ToLower() == "mysite")
                            {
                                isDefaultSSP = true;
                                isMySiteFound = true;
                            }
                            if (isDefaultSSP && cTemp.Name.ToString().Trim().ToLower() == "url" && isMySiteFound)
                            {
                                SSPDetails[count, 3] = cTemp.Value.ToString().Trim();
                                isMySiteFound = false;
                            }

                            // Checking for WSS Service DB
                            if (cTemp.Name.ToString().Trim().ToLower() == "type" && cTemp.Value.ToString().Trim().ToLower() == "servicedatabase")
                            {
                                isDefaultSSP = isWSSServiceDB = true;
                            }
                            // Only the first service database server found is kept; later ones are
                            // ignored because the cell is no longer null.
                            if (isDefaultSSP && isWSSServiceDB != false && cTemp.Name.ToString().Trim().ToLower() == "server" && SSPDetails[count, 8] == null)
                            {
                                SSPDetails[count, 8] = cTemp.Value.ToString().Trim();
                            }
                            if (isDefaultSSP && isWSSServiceDB != false && cTemp.Name.ToString().Trim().ToLower() == "name" && SSPDetails[count, 5] == null)
                            {
                                SSPDetails[count, 5] = cTemp.Value.ToString().Trim();
                                isWSSServiceDB = false;
                            }

                            // Checking for Search Database
                            if (cTemp.Name.ToString().Trim().ToLower() == "type" && cTemp.Value.ToString().Trim().ToLower() == "searchdatabase")
                            {
                                isDefaultSSP = isSearchDB = true;
                            }
                            // The search database server is stored only after the SSP database
                            // server, so a search database element that comes before the service
                            // database element is not recorded.
                            if (isDefaultSSP && isSearchDB != false && cTemp.Name.ToString().Trim().ToLower() == "server" && SSPDetails[count, 9] == null && SSPDetails[count, 8] != null)
                            {
                                SSPDetails[count, 9] = cTemp.Value.ToString().Trim();
                            }
                            // Same rule as for the server: the search database name is stored only
                            // once the SSP database name is present.
                            if (isDefaultSSP && isSearchDB != false && cTemp.Name.ToString().Trim().ToLower() == "name" && SSPDetails[count, 6] == null && SSPDetails[count, 5] != null)
                            {
                                SSPDetails[count, 6] = cTemp.Value.ToString().Trim();
                                isSearchDB = false;
                            }

                            // Checking for Indexer Server Name
                            if (cTemp.Name.ToString().Trim().ToLower() == "server" && cTemp.OwnerElement.Name.ToString().ToLower() == "indexserver")
                            {
                                SSPDetails[count, 7] = cTemp.Value.ToString().Trim();
                            }
                        }
                        // The whole element is kept as XML text for enumWebApps to parse again.
                        if (childNode.Name.ToString().ToLower().Trim() == "associatedwebapplications")
                            SSPDetails[count, 10] = childNode.OuterXml;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Fills one row per web app with pool details, content database and site counts, the
        /// associated SSP row and zone URLs. It relies on SSPnum and SSPDetails from enumSSPs.
        /// </summary>
        public void enumWebApps()
        {
            try
            {
                SPFarm farm = SPWebService.ContentService.Farm;
                SPServerCollection servers = farm.Servers;
                SPWebApplicationCollection collwebapps = SPWebService.ContentService.WebApplications;
                WebAppnum = collwebapps.Count;
                WebAppDetails = new String[WebAppnum, 8];
                WebAppExtended = new String[WebAppnum, 6];
                WebAppInternalAAMURL = new String[WebAppnum, 6];
                WebAppPublicAAM = new String[WebAppnum, 6];
                count = 0;
                // 101 cells per web app for content databases; writeWebAppInf scans columns 100
                // down to 0.
                ContentDBs = new String[WebAppnum, 101];
                WebAppDbID = new String[WebAppnum, 101];
                ContentDBSitesNum = new String[WebAppnum, 101];

                if (collwebapps != null)
                {
                    // This local hides the tempCount field and sums site collections for one web
                    // app.
                    int tempCount;
                    foreach (SPWebApplication webapp in collwebapps)
                    {
                        #region init data / populate web applications
                        tempCount = 0;
                        WebAppDetails[count, 0] = count.ToString();
                        WebAppExtended[count, 0] = count.ToString();
                        WebAppInternalAAMURL[count, 0] = count.ToString();
                        WebAppPublicAAM[count, 0] = count.ToString();
                        WebAppDetails[count, 2] = webapp.Name;
                        WebAppDetails[count, 6] = webapp.ApplicationPool.Name;
                        WebAppDetails[count, 7] = webapp.ApplicationPool.Username;
                        #endregion

                        #region counting content DBs and site collections and populating details
                        WebAppDetails[count, 3] = webapp.ContentDatabases.Count.ToString();
                        // Databases are stored from index Count-1 downward. With 2 databases, the
                        // first goes to column 1 and the second to column 0, so the downward scan
                        // in writeWebAppInf prints them in enumeration order.
                        ContentDBcount = webapp.ContentDatabases.Count;
                        SPContentDatabaseCollection collContentDBs = webapp.ContentDatabases;
                        foreach (SPContentDatabase db in collContentDBs)
                        {
                            ContentDBcount = ContentDBcount - 1;
                            ContentDBs[count, ContentDBcount] = db.Name;
                            // Adds this database's site collection count to the web app total
                            // stored in column 4.
                            tempCount = tempCount + db.Sites.Count;
                            ContentDBSitesNum[count, ContentDBcount] = db.Sites.Count.ToString();
                        }
                        WebAppDetails[count, 4] = tempCount.ToString();
                        #endregion

                        #region populate SSP association details with Web Apps
                        // For each SSP, the associated web applications XML is parsed again. Any
                        // child element whose name attribute equals this web app's name, compared
                        // case-sensitively after trimming, sets column 5 to that SSP's row.
                        // Because the loop runs from high to low rows, the lowest matching row
                        // wins.
                        for (int j = SSPnum - 1; j >= 0; j--)
                        {
                            xDoc.LoadXml(SSPDetails[j, 10]);
                            this.root = xDoc.DocumentElement;
                            ienum = root.GetEnumerator();

                            while (ienum.MoveNext())
                            {
                                currentNode = (XmlNode)ienum.Current;
                                this.childNodesAttributeCollection = currentNode.Attributes;
                                foreach (XmlAttribute cTemp in childNodesAttributeCollection)
                                {
                                    if (cTemp.Name.ToString().Trim().ToLower() == "name")
                                        if (cTemp.Value.Trim() == WebAppDetails[count, 2].Trim())
                                            WebAppDetails[count, 5] = j.ToString();
                                }
                            }
                        }
                        #endregion

                        #region populate zoning details
                        // In each zone, the first URL goes to the public table and any later ones
                        // to the internal table, each overwriting the one before. Zones outside
                        // these five are ignored.
                        foreach (SPAlternateUrl sau in webapp.AlternateUrls)
                        {
                            string sInternetZone = sau.UrlZone.ToString().Trim();
                            switch (sInternetZone)
                            {
                                case ("Default"):
                                    if (WebAppPublicAAM[count, 1] == null) { WebAppPublicAAM[count, 1] = sau.IncomingUrl.ToString(); }
                                    else { WebAppInternalAAMURL[count, 1] = sau.IncomingUrl.ToString(); }
                                    break;
                                case ("Intranet"):
                                    if (WebAppPublicAAM[count, 2] == null) { WebAppPublicAAM[count, 2] = sau.IncomingUrl.ToString(); }
                                    else { WebAppInternalAAMURL[count, 2] = sau.IncomingUrl.ToString(); }
                                    break;
                                case ("Internet"):
                                    if (WebAppPublicAAM[count, 3] == null) { WebAppPublicAAM[count, 3] = sau.IncomingUrl.ToString(); }
                                    else { WebAppInternalAAMURL[count, 3] = sau.IncomingUrl.ToString(); }
                                    break;
                                case ("Custom"):
                                    if (WebAppPublicAAM[count, 4] == null) { WebAppPublicAAM[count, 4] = sau.IncomingUrl.ToString(); }
                                    else { WebAppInternalAAMURL[count, 4] = sau.IncomingUrl.ToString(); }
                                    break;
                                case ("Extranet"):
                                    if (WebAppPublicAAM[count, 5] == null) { WebAppPublicAAM[count, 5] = sau.IncomingUrl.ToString(); }
                                    else { WebAppInternalAAMURL[count, 5] = sau.IncomingUrl.ToString(); }
                                    break;
                                default: break;
                            }
                        }
                        #endregion

                        count = count + 1;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Writes the XHTML header, the style classes and the opening body with the report title;
        /// it must be the first write to the report file.
        /// </summary>
        public void writeInitialHTML()
        {
            sw.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            sw.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            sw.WriteLine("<head>");
            sw.WriteLine("<comment> For feedback about this tool, please write to Sam Doe [sam.doe@mail.example] </comment>");
            sw.WriteLine("<meta http-equiv=\"Content-Language\" content=\"en-us\" />");
            sw.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
            sw.WriteLine("<title>SPSFarmReport</title>");
            sw.WriteLine("<style type=\"text/css\">");
            // style2 marks section headings, style3, style4 and style6 are bordered table cells,
            // and style7 and style12 shade alternate zone rows grey and white.
            sw.WriteLine(".style1 {\tfont-size: xx-large;\ttext-align: center;\tfont-family: Arial;}");
            sw.WriteLine(".style2 {\ttext-align: left;\tfont-size: x-large;\tfont-family: Arial;}");
            sw.WriteLine(".style3 {\tfont-size: small; border: 1px solid #000000;}");
            sw.WriteLine(".style4 {\twhite-space: normal;\tfont-family: Arial;\tborder: 1px solid #000000;}");
            sw.WriteLine(".style6 {\tfont-size: small; font-family: Arial;\tborder: 1px solid #000000;}");
            sw.WriteLine(".style7 {\tfont-size: small; font-family: Arial; border: 1px solid #000000;\tbackground-color: #C0C0C0;}");
            sw.WriteLine(".style8 {\twhite-space: normal;\tfont-family: Arial; font-size:small}");
            sw.WriteLine(".style12 {\tfont-family: Arial; font-size: small; border: 1px solid #000000;\tbackground-color: #FFFFFF;}");
            sw.WriteLine("</style>");
            sw.WriteLine("</head>");
            sw.WriteLine("<body>");
            sw.WriteLine("<p class=\"style1\">SPSFarmReport</p>");
        }

        /// <summary>
        /// Writes the farm summary fields filled by farmConfig. The web application count comes
        /// from enumWebApps, so that method must run first.
        /// </summary>
        public void writeFarmConfig()
        {
            sw.WriteLine("<p></p><p></p><p class=\"style2\">Farm Config</p>");
            sw.WriteLine("<table style=\"width: 100%\"><tr>");
            sw.WriteLine("<td class=\"style8\"><strong>Central Admin URL: </strong>" + adminURL + "<br>");
            sw.WriteLine("<strong>Farm Build Version: </strong>" + BuildVersion + "<br>");
            sw.WriteLine("<strong>System Account: </strong>" + systemAccount + "<br>");
            sw.WriteLine("<strong>Configuration Database Name</strong>: " + confgDbName + "<br>");
            sw.WriteLine("<strong>Configuration Database Server</strong>: " + confgDbServerName + "<br>");
            // adminDbName already ends with " ;" after each name, as it was built up in
            // farmConfig.
            sw.WriteLine("<strong>Admin Content Database Name</strong>: " + adminDbName + "<br>");
            sw.WriteLine("<strong>No. of Web Applications</strong>: " + WebAppnum + "</td>");
            sw.WriteLine("</tr></table><p></p><p></p>");
        }

        /// <summary>
        /// Writes one table row per server that has service instances, listing the known services
        /// in a fixed order.
        /// </summary>
        public void writeServerInf()
        {
            int i, j;
            i = j = 0;
            bool isSearch = false;
            bool isHelpService = false;
            sw.WriteLine("<p class=\"style2\">Servers in Farm</p>");
            sw.WriteLine("<table style=\"width: 100%\" class=\"style3\">");
            sw.WriteLine("\t<tr>");
            sw.WriteLine("<th class=\"style4\" style=\"width: 40%\">Server Name</th>");
            sw.WriteLine("<th class=\"style6\" style=\"width: 60%\">Services on Server</th>");
            sw.WriteLine("\t</tr>");

            // Servers are written from the last row to the first, the reverse of farm enumeration
            // order.
            i = Servernum;
            for (; i > 0; i--)
            {
                // Slot order: 0 Central Administration, 1 and 2 document conversion services, 3
                // Excel, 4 search, 5 Project, 6 help search, 7 database, 9 web front end. Slot 8
                // is not assigned and comes out as an empty line.
                tempArrayOfServices = new String[10];
                // Servers with no service instances get no row at all.
                if (Convert.ToInt32(ServicesOnServers[i - 1, 49]) > 0)
                {
                    sw.WriteLine("<tr>");
                    sw.WriteLine("<td class=\"style6\" style=\"width: 40%\">{0}</td>", Servers[i - 1]);
                    sw.WriteLine("<td class=\"style6\" style=\"width: 60%\">");
                    // Starts at the instance count stored in column 49 and scans down to 0,
                    // covering every column enumServers could have filled.
                    j = short.Parse(ServicesOnServers[i - 1, 49]);
                    for (; j >= 0; j--)
                    {
                        if (ServicesOnServers[i - 1, j] != null)
                        {
                            // Type names not listed here are not shown. The two Project Server
                            // eventing and queuing services are matched and dropped.
                            switch (ServicesOnServers[i - 1, j])
                            {
                                case "Central Administration":
                                    tempArrayOfServices[0] = ServicesOnServers[i - 1, j] + "<br>";
                                    break;
                                case "Windows SharePoint Services Web Application":
                                    tempArrayOfServices[9] = ServicesOnServers[i - 1, j] + " (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">WFE</SPAN>)<br>";
                                    break;
                                case "Office SharePoint Server Search":
                                    // The search line appears only once per server and only when a
                                    // role was read for that server.
                                    if ((m_SearchRole[i - 1] != null) && isSearch == false)
                                        tempArrayOfServices[4] = ServicesOnServers[i - 1, j] + " (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">" + m_SearchRole[i - 1] + "</SPAN>)<br>";
                                    isSearch = true;
                                    break;
                                case "Windows SharePoint Services Help Search":
                                    if (!isHelpService)
                                        tempArrayOfServices[6] = ServicesOnServers[i - 1, j] + "<br>";
                                    isHelpService = true;
                                    break;
                                case "Windows SharePoint Services Database":
                                    tempArrayOfServices[7] = ServicesOnServers[i - 1, j] + "<br>";
                                    break;
                                case "Excel Calculation Services":
                                    tempArrayOfServices[3] = ServicesOnServers[i - 1, j] + "<br>";
                                    break;
                                case "Document Conversions Launcher Service":
                                    tempArrayOfServices[1] = ServicesOnServers[i - 1, j] + "<br>";
                                    break;
                                case "Document Conversions Load Balancer Service":
                                    tempArrayOfServices[2] = ServicesOnServers[i - 1, j] + "<br>";
                                    break;
                                case "Microsoft Office Project Server Eventing Service":
                                    break;
                                case "Microsoft Office Project Server Queuing Service":
                                    break;
                                case "Project Application Service":
                                    tempArrayOfServices[5] = ServicesOnServers[i - 1, j] + "<br>";
                                    break;
                            }
                        }
                    }
                    tempCount = 0;
                    for (; tempCount <= 9; tempCount++)
                        sw.WriteLine(tempArrayOfServices[tempCount]);
                    sw.WriteLine("</td>");
                    sw.WriteLine("</tr>");

                    // Resetting these per server lets each server show its own search entries.
                    isSearch = false;
                    isHelpService = false;
                }
            }
            sw.WriteLine("</table>");
            sw.WriteLine("<p>&nbsp;</p>");
        }

        /// <summary>
        /// Writes two table rows per SSP; the name, indexer and associated web apps cells span both
        /// rows, and the URL and database cells split between them.
        /// </summary>
        public void writeSSPInf()
        {
            if (SSPnum == 0)
            {
                sw.WriteLine("<p class=\"style2\">No SSPs Found </p>");
            }
            else
            {
                // Write HTML data to report file
                sw.WriteLine("<p class=\"style2\">Shared Service Providers</p>");
                sw.WriteLine("<table style=\"width: 100%\" class=\"style3\">");
                sw.WriteLine("\t<tr>");
                sw.WriteLine("\t\t<th class=\"style4\">SSP Name</th>");
                sw.WriteLine("\t\t<th class=\"style4\">Indexer</th>");
                sw.WriteLine("\t\t<th class=\"style4\">Admin and MySite URLs</th>");
                sw.WriteLine("\t\t<th class=\"style4\">Databases Used</th>");
                sw.WriteLine("\t\t<th class=\"style4\">Associated Web Apps</th>");
                sw.WriteLine("\t</tr>");
                
                // Walking down from the top row puts SSPs in the order stsadm listed them.
                for (int i = SSPnum - 1; i >= 0; i--)
                {
                    sw.WriteLine("\t<tr>");
                    // The default attribute must be exactly "true" in lower case to add the
                    // Default marker.
                    if (SSPDetails[i, 1] == "true")
                        sw.WriteLine("<td class=\"style6\" rowspan=\"2\">{0} (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">Default</SPAN>) </td>", SSPDetails[i, 4]);
                    else
                        sw.WriteLine("<td class=\"style6\" rowspan=\"2\">{0}</td>", SSPDetails[i, 4]);

                    sw.WriteLine("\t\t<td class=\"style6\" rowspan=\"2\">{0}</td>",SSPDetails[i, 7]);
                    
                    sw.WriteLine("\t\t<td class=\"style6\">Admin URL = <br>{0} </td>",SSPDetails[i, 2]);
                    
                    sw.WriteLine("\t\t<td class=\"style6\">SSP DB = {0} <br>SQL server = {1}</td>", SSPDetails[i, 5], SSPDetails[i, 8]);
                   
                    sw.WriteLine("\t\t<td class=\"style6\" rowspan=\"2\">");
                    
                    // Lists the web apps whose stored SSP row index equals this SSP's index, in
                    // reverse web app order; ToUpper does not change these digit strings.
                    for (int j = WebAppnum - 1; j >= 0; j--)
                    {
                        if (WebAppDetails[j, 5] != null && WebAppDetails[j, 5].ToUpper() == SSPDetails[i, 0].ToUpper())
                            sw.WriteLine("{0} <br>", WebAppDetails[j, 2]);
                    }
                    
                    sw.WriteLine("</td>");
                    sw.WriteLine("\t</tr>");
                    sw.WriteLine("\t<tr>");

                    sw.WriteLine("\t\t<td class=\"style6\">MySite URL = <br>{0}</td>", SSPDetails[i, 3]);

                    sw.WriteLine("<td class=\"style6\">Search DB = {0} <br>SQL server = {1}</td>", SSPDetails[i, 6], SSPDetails[i, 9]);
                    sw.WriteLine("\t</tr>");
                }
                sw.WriteLine("\t</table>");
            }
        }

        /// <summary>
        /// Writes six rows per web app: one per zone, with number, name, pool and content database
        /// cells spanning five rows, then a spacer row.
        /// </summary>
        public void writeWebAppInf()
        {
            if (WebAppnum == 0)
            {
                sw.WriteLine("<p>&nbsp;</p>");
                sw.WriteLine("<p class=\"style2\">No Web Applications Found</p>");
            }
            else
            {
                sw.WriteLine("<p>&nbsp;</p>");
                sw.WriteLine("<p class=\"style2\">Web Applications</p>");
                sw.WriteLine("<table style=\"width: 100%\" class=\"style3\">");
                sw.WriteLine("\t<tr>");
                sw.WriteLine("\t\t<th class=\"style4\">#</th>");
                sw.WriteLine("\t\t<th class=\"style4\">Web Application</th>");
                sw.WriteLine("\t\t<th class=\"style4\">App Pool</th>");
                sw.WriteLine("\t\t<th class=\"style4\">Zones</th>");
                sw.WriteLine("\t\t<th class=\"style4\">Public AAM URLs</th>");
                sw.WriteLine("\t\t<th class=\"style4\">Incoming AAM URLs</th>");
                sw.WriteLine("\t\t<th class=\"style4\">Content DBs<br />");
                sw.WriteLine("\t\t(no. of site collections)</th>");
                sw.WriteLine("\t</tr>");

                // i is the one-based number shown in the # column, so each row is read at index i
                // - 1.
                for (int i = 1; i <= WebAppnum; i++)
                {
                    sw.WriteLine("\t<tr>");
                    sw.WriteLine("\t<td class=\"style6\" rowspan=\"5\">{0}</td>", i.ToString());
                    sw.WriteLine("<td class=\"style6\" rowspan=\"5\">{0}</td>", WebAppDetails[i - 1, 2]);
                    sw.WriteLine("<td class=\"style6\" rowspan=\"5\">{0} <br> ({1})</td>",
                            WebAppDetails[i - 1, 6],
                            WebAppDetails[i - 1, 7]);
                    sw.WriteLine("\t\t<th class=\"style7\">Default</th>");
                    sw.WriteLine("\t\t<td class=\"style7\">{0}  </td>", WebAppPublicAAM[i - 1, 1]);

                    if (WebAppInternalAAMURL[i - 1, 1] != null)
                        sw.WriteLine("<td class=\"style7\">{0}</td>", WebAppInternalAAMURL[i - 1, 1]);
                    else
                        sw.WriteLine("<td class=\"style7\"></td>");

                    sw.WriteLine("<td class=\"style12\" rowspan=\"5\">");
                    // Reuses the shared count field as the loop index; that is possible here
                    // because gathering has finished by the time the report is written.
                    for (count = 100; count >= 0; count--)
                    {
                        if (ContentDBs[i - 1, count] != null)
                        {
                            sw.WriteLine("{0} ", ContentDBs[i - 1, count]);
                            sw.WriteLine("({0}) <br>", ContentDBSitesNum[i - 1, count]);
                        }
                    }
                    sw.WriteLine("</td>");
                    sw.WriteLine("</tr>");

                    sw.WriteLine("<tr>");
                    sw.WriteLine("<th class=\"style12\">Intranet</th>");

                    if (WebAppExtended[i - 1, 2] != null && WebAppExtended[i - 1, 2] == "true")
                        sw.WriteLine("\t\t<td class=\"style12\">{0} (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">Extended</SPAN>)</td>", WebAppPublicAAM[i - 1, 2]);
                    else
                        sw.WriteLine("\t\t<td class=\"style12\">{0}</td>", WebAppPublicAAM[i - 1, 2]);

                    sw.WriteLine("\t\t<td class=\"style12\">{0}</td>",WebAppInternalAAMURL[i - 1, 2]);
                    sw.WriteLine("</tr>");

                    sw.WriteLine("<tr>");
                    sw.WriteLine("\t\t<th class=\"style7\">Internet</th>");

                    if (WebAppExtended[i - 1, 3] != null && WebAppExtended[i - 1, 3] == "true")
                        sw.WriteLine("\t\t<td class=\"style7\">{0} (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">Extended</SPAN>)</td>", WebAppPublicAAM[i - 1, 3]);
                    else
                        sw.WriteLine("\t\t<td class=\"style7\">{0}</td>", WebAppPublicAAM[i - 1, 3]);

                    sw.WriteLine("\t\t<td class=\"style7\">{0}</td>",WebAppInternalAAMURL[i - 1, 3]);
                    sw.WriteLine("</tr>");

                    sw.WriteLine("<tr>");
                    sw.WriteLine("\t\t<th class=\"style12\">Custom</th>");

                    if (WebAppExtended[i - 1, 4] != null && WebAppExtended[i - 1, 4] == "true")
                        sw.WriteLine("\t\t<td class=\"style12\">{0} (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">Extended</SPAN>)</td>",WebAppPublicAAM[i - 1, 4]);
                    else
                        sw.WriteLine("\t\t<td class=\"style12\">{0}</td>", WebAppPublicAAM[i - 1, 4]);

                    sw.WriteLine("\t\t<td class=\"style12\">{0}</td>",WebAppInternalAAMURL[i - 1, 4]);
                    sw.WriteLine("</tr>");

                    sw.WriteLine("<tr>");
                    sw.WriteLine("\t\t<th class=\"style7\">Extranet</th>");

                    if (WebAppExtended[i - 1, 5] != null && WebAppExtended[i - 1, 5] == "true")
                        sw.WriteLine("\t\t<td class=\"style7\">{0} (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">Extended</SPAN>)</td>", WebAppPublicAAM[i - 1, 5]);
                    else
                        sw.WriteLine("\t\t<td class=\"style7\">{0}</td>", WebAppPublicAAM[i - 1, 5]);
                    
                    sw.WriteLine("\t\t<td class=\"style7\">{0}</td>", WebAppInternalAAMURL[i - 1, 5]);
                    sw.WriteLine("</tr>");

                    sw.WriteLine("<tr>");
                    // Spans all seven header columns to separate one web app from the next.
                    sw.WriteLine("<td class=\"style12\" colspan=\"7\">&nbsp;</td>");
                    sw.WriteLine("</tr>");
                }
                sw.WriteLine("</table>");
            }
        }

        /// <summary>
        /// Closes body and html, then closes the writer, which flushes buffered output; anything
        /// written after this call would throw.
        /// </summary>
        public void writeExitHTML()
        {
            sw.WriteLine("</body>");
            sw.WriteLine("</html>");
            sw.Close();
        }

        /// <summary>
        /// Gathering must finish before writing begins, because the write methods only read the
        /// fields filled by the gathering methods.
        /// </summary>
        static void Main(string[] args)
        {
            Program tp = new Program();
            tp.farmConfig();
            tp.enumServers();
            tp.enumSSPs();
            tp.enumWebApps();           
            tp.writeInitialHTML();
            tp.writeFarmConfig();
            tp.writeServerInf();
            tp.writeSSPInf();
            tp.writeWebAppInf();
            tp.writeExitHTML();
            Console.WriteLine("Please check .\\SPSFarmReport.html for details");
            // Uses the shell to open the finished report with the program associated with .html
            // files.
            Process.Start(".\\SPSFarmReport.html");

        }
    }
}
