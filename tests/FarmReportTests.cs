using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace ConsoleApplication5.Tests
{
    // Runs the built program under mono in a temporary working folder, with its own registry
    // folder and farm file, and keeps what it printed and the report it wrote.
    public class FarmRun
    {
        /// <summary>
        /// Its Data Source and Initial Catalog are what the Farm Config assertions expect as the
        /// configuration database server and name (SQL01, SharePoint_Config).
        /// </summary>
        public const string Dsn = "Data Source=SQL01;Initial Catalog=SharePoint_Config;Integrated Security=True";
        /// <summary>
        /// Inside FarmRun the name Console refers to this field, not to System.Console.
        /// </summary>
        public string Console, Report;
        /// <summary>
        /// Set only after the program has exited, so it shows whether the configdb key folder still
        /// existed at that point.
        /// </summary>
        public bool KeyLeft;

        /// <summary>
        /// Single throws when the test assembly carries no AssemblyMetadata entry with this key, or
        /// more than one.
        /// </summary>
        internal static string Setting(string key)
        {
            return typeof(FarmRun).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
        }

        /// <summary>
        /// xUnit builds a class fixture through this parameterless constructor, so it uses the
        /// default farm file and DSN.
        /// </summary>
        public FarmRun() : this(XDocument.Load(Setting("Farm")), Dsn) { }

        internal FarmRun(XDocument farm, string dsn)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // Mono's registry keeps each key as a folder under MONO_REGISTRY_PATH, with the key's
            // values in values.xml inside it.
            string key = Path.Combine(dir, "registry", "LocalMachine", "software", "microsoft", "shared tools", "web server extensions", "12.0", "secure", "configdb");
            // A null DSN leaves the key uncreated, which stands for a server that has no
            // SharePoint farm.
            if (dsn != null)
            {
                Directory.CreateDirectory(key);
                new XElement("values", new XElement("value", new XAttribute("name", "DSN"), new XAttribute("type", "string"), dsn)).Save(Path.Combine(key, "values.xml"));
            }
            farm.Save(Path.Combine(dir, "farm.xml"));

            // Standard error is redirected as well, so that the program's error output does not
            // reach the test runner.
            var start = new ProcessStartInfo("mono", Setting("Exe")) { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            start.Environment["SPFARM_XML"] = Path.Combine(dir, "farm.xml");
            using (Process process = Process.Start(start))
            {
                // Standard error is drained in the background while standard output is read to the
                // end; otherwise a full stderr pipe could block the program, and this read would
                // never finish.
                process.StandardError.ReadToEndAsync();
                Console = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            // ReadAllText throws when the file is missing, so a run that writes no report fails
            // the test here; the no-DSN test expects an empty report file.
            Report = File.ReadAllText(Path.Combine(dir, "SPSFarmReport.html"));
            KeyLeft = Directory.Exists(key);
            // Deleting the folder removes the farm file, the registry tree and the report, so runs
            // share no state.
            Directory.Delete(dir, true);
        }

        // The part of the report from the heading of a section to the end of its table.
        public string Section(string heading)
        {
            // A heading that is not in the report makes IndexOf return -1, and Substring then
            // throws. For "Farm Config", the result starts at the heading paragraph and ends just
            // before the first </table> that follows it.
            string rest = Report.Substring(Report.IndexOf("<p class=\"style2\">" + heading + "</p>"));
            return rest.Substring(0, rest.IndexOf("</table>"));
        }

        // The table row of the section that holds the given cell text, without its blank lines.
        public string Row(string heading, string cell)
        {
            string section = Section(heading);
            // The leading ">" and the trailing "</td>" make the match cover the whole cell, so
            // ">SPAPP01</td>" does not match a cell that only contains the text.
            int at = section.IndexOf(">" + cell + "</td>");
            Assert.True(at >= 0, cell + " has no row in " + heading);
            // Searching backwards from the cell finds the <tr> that opens its row; the row is cut
            // off just before the next </tr>.
            int start = section.LastIndexOf("<tr>", at);
            // Blank lines are dropped so that assertions can join the listed lines with single
            // "\n" characters.
            return string.Join("\n", section.Substring(start, section.IndexOf("</tr>", at) - start).Split('\n').Where(line => line != ""));
        }
    }

    /// <summary>
    /// Through IClassFixture one FarmRun is shared by every test in this class, so the program runs
    /// only once for all of them.
    /// </summary>
    public class FarmReportTests : IClassFixture<FarmRun>
    {
        readonly FarmRun run;

        public FarmReportTests(FarmRun run)
        {
            this.run = run;
        }

        [Fact]
        public void FarmConfigShowsTheFarmAndItsConfigurationDatabase()
        {
            string section = run.Section("Farm Config");
            Assert.Contains("Central Admin URL: </strong>http://spapp01:2007/<br>", section);
            Assert.Contains("Farm Build Version: </strong>12.0.0.6421<br>", section);
            Assert.Contains("System Account: </strong>CONTOSO\\spfarm<br>", section);
            Assert.Contains("Configuration Database Name</strong>: SharePoint_Config<br>", section);
            Assert.Contains("Configuration Database Server</strong>: SQL01<br>", section);
            Assert.Contains("No. of Web Applications</strong>: 3</td>", section);
            Assert.Contains("Please check .\\SPSFarmReport.html for details", run.Console);
        }

        [Fact]
        public void FarmConfigListsEveryAdminContentDatabase()
        {
            Assert.Contains("Admin Content Database Name</strong>: SharePoint_AdminContent ;SharePoint_AdminContent2 ;<br>", run.Section("Farm Config"));
        }

        [Fact]
        public void ServersListTheirServicesInFixedOrder()
        {
            string app = run.Row("Servers in Farm", "SPAPP01");
            Assert.Contains("\nCentral Administration<br>\nDocument Conversions Load Balancer Service<br>\n"
                + "Office SharePoint Server Search (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">IndexQuery</SPAN>)<br>\n", app);
            Assert.DoesNotContain("Excel Calculation Services", app);
            // Split returns one more piece than there are occurrences, so this asserts that the
            // search service is listed exactly once on SPAPP01.
            Assert.Equal(1, app.Split("Office SharePoint Server Search").Length - 1);
            Assert.Contains("\nDocument Conversions Launcher Service<br>\nExcel Calculation Services<br>\n", run.Row("Servers in Farm", "SPWFE01"));
            Assert.Contains("Windows SharePoint Services Web Application (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">WFE</SPAN>)<br>", run.Row("Servers in Farm", "SPWFE01"));
            // SQL01 appears in the farm only as the database server, so it must not show up among
            // the farm's servers.
            Assert.DoesNotContain("SQL01", run.Section("Servers in Farm"));
        }

        [Fact]
        public void HelpSearchIsListedOnEveryServerThatRunsIt()
        {
            Assert.Contains("Windows SharePoint Services Help Search<br>", run.Row("Servers in Farm", "SPAPP01"));
            Assert.Contains("Windows SharePoint Services Help Search<br>", run.Row("Servers in Farm", "SPWFE01"));
        }

        [Fact]
        public void SharedServiceProvidersShowTheirSitesDatabasesAndWebApplications()
        {
            string ssp = run.Section("Shared Service Providers");
            Assert.Contains(">SharedServices1 (<SPAN style=\"BACKGROUND-COLOR: #ffff00\">Default</SPAN>) </td>", ssp);
            Assert.Contains(">SPAPP01</td>", ssp);
            Assert.Contains("Admin URL = <br>http://spapp01:8080/ssp/admin </td>", ssp);
            Assert.Contains("MySite URL = <br>http://mysites/</td>", ssp);
            Assert.Contains("SSP DB = SharedServices1_DB <br>SQL server = SQL01</td>", ssp);
            Assert.Contains("Search DB = SharedServices1_Search_DB <br>SQL server = SQL01</td>", ssp);
            Assert.Contains("\nSSPAdmin <br>\nMySites <br>\nIntranet <br>\n</td>", ssp);
        }

        [Fact]
        public void WebApplicationsShowPoolsDatabasesAndZoneUrls()
        {
            string apps = run.Section("Web Applications");
            Assert.DoesNotContain("Central Administration", apps);
            Assert.Contains(">IntranetPool <br> (CONTOSO\\spapp)</td>", apps);
            Assert.Contains("\nWSS_Content_Intranet \n(12) <br>\nWSS_Content_Intranet2 \n(3) <br>\n", apps);
            Assert.Contains("<th class=\"style7\">Default</th>\n\t\t<td class=\"style7\">http://intranet/  </td>\n<td class=\"style7\">http://intranet.contoso.local/</td>", apps);
            Assert.Contains("<th class=\"style7\">Extranet</th>\n\t\t<td class=\"style7\">https://extranet.contoso.com/</td>", apps);
            Assert.Contains("<th class=\"style12\">Intranet</th>\n\t\t<td class=\"style12\">http://mysites.contoso.local/</td>", apps);
        }
    }

    public class FarmWithoutReportTests
    {
        [Fact]
        public void FarmWithoutSharedServicesHasNoSsps()
        {
            // These tests build their own FarmRun, so each edited farm gets a separate run of the
            // program.
            XDocument farm = XDocument.Load(FarmRun.Setting("Farm"));
            farm.Root.Element("Ssps").Remove();
            FarmRun run = new FarmRun(farm, FarmRun.Dsn);
            Assert.Contains("<p class=\"style2\">No SSPs Found </p>", run.Report);
            Assert.Contains("<p class=\"style2\">Web Applications</p>", run.Report);
        }

        [Fact]
        public void ServerWithoutFarmDsnEndsWithAMessage()
        {
            // An empty Farm element with no DSN key checks that the program stops before reading
            // the farm at all.
            FarmRun run = new FarmRun(new XDocument(new XElement("Farm")), null);
            Assert.Equal("You will need to run this program on a server where SharePoint is installed.\n", run.Console);
            Assert.Equal("", run.Report);
            Assert.False(run.KeyLeft);
        }
    }
}
