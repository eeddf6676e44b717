/*
 * Runs the schedule store and the scheduled report run against real MariaDB and PostgreSQL
 * servers. Each theory makes a Db, which is a fresh database or schema holding the shipped table
 * script. InDomain then writes a configuration file, creates an application domain with it, and
 * has Remote call one of the static body methods there by name; any failure comes back as text to
 * assert on. The bodies write the store's registry values and delete the key in finally. RunBody
 * also builds an XML data source and text and Word templates, and the Smtp listener records the
 * mail for the theory to check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.schedule.run;
using ElraNo.net.obteren.arrow.tools;
using ElraNo.net.obteren.arrow.utils;
using Microsoft.Win32;
using Xunit;
using Report = net.obteren.api.csharp.Report;
using XmlDataSourceImpl = ObterenReportsDrivers.net.obteren.datasource.xml.XmlDataSourceImpl;

namespace ElraNo.Tests
{
    /// <summary>
    /// Scheduled reports: the store (tables from the shipped scripts, in a fresh database or schema of each server) and the run.
    /// Each test runs in its own application domain, whose configuration registers the providers and points mail at a
    /// small SMTP server of the test; the store is reached through the registry values that OptionsServer reads.
    /// </summary>
    public class ScheduleTests
    {
        [Theory, InlineData("mysql"), InlineData("pgsql")]
        public void CanCreateConnection_gives_the_reason_and_CreateConnection_opens(string server)
        {
            using (Db db = new Db(server))
            {
                // ConnectionBody is given arguments, so InDomain leaves the connectionStrings
                // entry out and the store is found only through the registry values it writes;
                // ConfigBody is given none and finds the store through the configuration.
                InDomain(db, 0, nameof(ConnectionBody), db.Provider, db.ConnStr);
                // the connectionStrings entry comes first
                InDomain(db, 0, nameof(ConfigBody));
            }
        }

        [Theory, InlineData("mysql"), InlineData("pgsql")]
        public void Store_keeps_schedules_with_their_variables(string server)
        {
            using (Db db = new Db(server))
                InDomain(db, 0, nameof(StoreBody), db.Provider, db.ConnStr);
        }

        [Theory, InlineData("mysql"), InlineData("pgsql")]
        public void Update_refuses_a_stale_or_deleted_schedule(string server)
        {
            using (Db db = new Db(server))
                InDomain(db, 0, nameof(RevisionBody), db.Provider, db.ConnStr);
        }

        [Theory, InlineData("mysql")]
        public void Run_saves_with_rotation_and_mails_the_report(string server)
        {
            // A separate folder holds the data, the templates and the saved reports; the
            // saved-report folder is read after the body has returned.
            string folder = TestSettings.NewFolder();
            using (Db db = new Db(server))
            using (Smtp smtp = new Smtp())
            {
                // The body's mail goes to this listener's port through the domain's mailSettings;
                // the messages are read only after all four runs are done.
                InDomain(db, smtp.Port, nameof(RunBody), db.Provider, db.ConnStr, folder);
                // three runs, each to two addresses; the report goes along as its attachment
                Assert.Equal(6, smtp.Messages.Count);
                Assert.Equal(3, smtp.Messages.Count(m => m.Contains("RCPT TO:<boss@example.test>")));
                Assert.All(smtp.Messages, m => Assert.Contains("Subject: Sales by region", m));
                Assert.All(smtp.Messages, m => Assert.Contains("Sales.txt", m));
                string report = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, "out", "Sales_3.txt")));
                // both addresses of a run get the whole report; the last run's is the one it saved
                string[] attached = smtp.Messages.Select(m => m.Substring(m.IndexOf("filename=Sales.txt")).Split('-')[0].Replace("\n", "")).ToArray();
                // Messages arrive in run order, two per run, so the pairs (0,1), (2,3) and (4,5)
                // each belong to one run and must carry equal attachments.
                Assert.Equal(new[] { attached[0], attached[2], attached[4] }, new[] { attached[1], attached[3], attached[5] });
                Assert.Contains(report, attached[5]);
            }
        }

        // ---- the bodies, run in the test's application domain ----

        private static void ConnectionBody(string provider, string conn)
        {
            // no registry entry yet: the reason names the key to write
            string key = ArrowKey();
            try
            {
                // With only the provider name written, the settings are incomplete and the reason
                // still names the key.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                    k.SetValue("provider-name", provider);
                Assert.Contains(key, ScheduleManager.CanCreateConnection(false));
                // A wrong password makes the connection attempt fail, so a reason comes back even
                // though both values are present.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                    k.SetValue("connection-string", conn + ";Password=wrong");
                Assert.NotNull(ScheduleManager.CanCreateConnection(false));
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                    k.SetValue("connection-string", conn);
                // Null means the connection could be made.
                Assert.Null(ScheduleManager.CanCreateConnection(false));

                // OptionsServer loads the values written above, as UseRegistry does, before
                // CreateConnection is used.
                OptionsServer.ReadRegistry(16);
                using (IDbConnection con = ScheduleManager.CreateConnection())
                {
                    con.Open();
                    Assert.Equal(ConnectionState.Open, con.State);
                }
            }
            finally
            {
                // Passing false tolerates a key that was never created; this runs even when an
                // assertion fails, so no store settings are left behind.
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        private static void ConfigBody()
        {
            // No registry values exist here, so the null reason and the open connection show that
            // the store came from the configuration's connectionStrings entry.
            Assert.Null(ScheduleManager.CanCreateConnection(false));
            using (IDbConnection con = ScheduleManager.CreateConnection())
            {
                con.Open();
                Assert.Equal(ConnectionState.Open, con.State);
                // The fresh tables hold no schedules yet.
                Assert.Equal(0L, Convert.ToInt64(Scalar(con, "select count(*) from Schedule")));
            }
        }

        private static void StoreBody(string provider, string conn)
        {
            string key = UseRegistry(provider, conn);
            try
            {
                ScheduleManager mgr = new ScheduleManager();
                // Truncated to whole seconds so that RunNext, once read back from the store,
                // equals the value written.
                DateTime now = Second(DateTime.UtcNow);
                // Each RunNext is relative to now: daily 2 hours past, monthly 1 hour past, weekly
                // 5 hours ahead, yearly 30 days ahead. These offsets decide the due list and
                // FindNext below.
                ScheduleItem daily = Item("daily", new ScheduleDaily(ScheduleDaily.CYCLE.EVERY_WEEKDAY, 3), now.AddHours(-2));
                // Variables with string, long, double, DateTime and null values, added out of name
                // order, check that each type survives the store and the order in which they come
                // back.
                daily.Variables.Add(new ScheduleVarItem(0, "region", "West", ScheduleVarItem.CAL_OFFSET.FIXED));
                daily.Variables.Add(new ScheduleVarItem(0, "limit", 25L, ScheduleVarItem.CAL_OFFSET.FIXED));
                daily.Variables.Add(new ScheduleVarItem(0, "rate", 1.5, ScheduleVarItem.CAL_OFFSET.FIXED));
                daily.Variables.Add(new ScheduleVarItem(0, "since", new DateTime(2026, 1, 2, 3, 4, 5), ScheduleVarItem.CAL_OFFSET.FIXED));
                // A null value with START_OF_WEEK: the value is worked out from the offset when
                // the schedule runs, as RunBody shows.
                daily.Variables.Add(new ScheduleVarItem(0, "today", null, ScheduleVarItem.CAL_OFFSET.START_OF_WEEK));
                ScheduleItem weekly = Item("weekly", new ScheduleWeekly(2, ScheduleWeekly.DAYS.MONDAY | ScheduleWeekly.DAYS.FRIDAY), now.AddHours(5));
                ScheduleItem monthly = Item("monthly", new ScheduleMonthly(ScheduleMonth.CYCLE.WEEKDAY, 0, ScheduleMonth.WEEK.LAST,
                    ScheduleMonth.WEEKDAY.FRIDAY, 4), now.AddHours(-1));
                ScheduleItem yearly = Item("yearly", new ScheduleYearly(ScheduleMonth.CYCLE.DAY, 15, ScheduleYearly.MONTH.MARCH,
                    ScheduleMonth.WEEK.FIRST, ScheduleMonth.WEEKDAY.SUNDAY), now.AddDays(30));
                foreach (ScheduleItem item in new[] { daily, weekly, monthly, yearly })
                    mgr.Insert(item);
                // Insert sets each item's Id; four distinct positive ids show that each row got
                // its own key.
                Assert.Equal(4, new[] { daily.Id, weekly.Id, monthly.Id, yearly.Id }.Distinct().Count(id => id > 0));

                ScheduleItem got = mgr.FindById(daily.Id);
                // Equal ToString output is checked first; the list below then compares the fields
                // one by one, including the zone and culture that Item sets.
                Assert.Equal(daily.ToString(), got.ToString());
                Assert.Equal(new object[] { daily.Title, daily.Description, daily.TemplateFileName, daily.Format, daily.SaveFolder, daily.SaveNum, daily.EmailTo,
                        daily.RunNext, daily.Period.RunTime, "UTC", "de-DE" },
                    new object[] { got.Title, got.Description, got.TemplateFileName, got.Format, got.SaveFolder, got.SaveNum, got.EmailTo,
                        got.RunNext, got.Period.RunTime, got.Period.RunZone.Id, got.Period.Culture.Name });
                // RunLast was stored as DateTime.MinValue and comes back as the same value.
                Assert.Equal(DateTime.MinValue, got.RunLast);
                // Variables come back sorted by name (limit, rate, region, since, today), not in
                // the order added, each keeping the type it was given.
                Assert.Equal(new object[] { "limit", 25L, "rate", 1.5, "region", "West", "since", new DateTime(2026, 1, 2, 3, 4, 5), "today", null },
                    got.Variables.SelectMany(v => new[] { v.Name, v.Value }).ToArray());
                Assert.Equal(ScheduleVarItem.CAL_OFFSET.START_OF_WEEK, got.Variables.Last().CalOffset);
                Assert.All(got.Variables, v => Assert.Equal(daily.Id, v.ScheduleId));
                foreach (ScheduleItem item in new[] { weekly, monthly, yearly })
                    Assert.Equal(item.ToString(), mgr.FindById(item.Id).ToString());
                // The yearly period is read back as a ScheduleYearly with its cycle, day and
                // month.
                ScheduleYearly year = (ScheduleYearly)mgr.FindById(yearly.Id).Period;
                Assert.Equal(new object[] { ScheduleMonth.CYCLE.DAY, 15, ScheduleYearly.MONTH.MARCH }, new object[] { year.Cycle, year.Day, year.Month });
                // An id past the inserted ones finds no row and gives null.
                Assert.Null(mgr.FindById(yearly.Id + 100));

                // FindAll keeps insertion order.
                Assert.Equal(new[] { "daily", "weekly", "monthly", "yearly" }, mgr.FindAll().Select(i => i.Title));
                // due: the ones whose next run is past, the most overdue first
                Assert.Equal(new[] { "daily", "monthly" }, mgr.FindAllScheduleDue().Select(i => i.Title));
                // Items from FindAllScheduleDue carry their variables in the same name order, so
                // index 2 of limit, rate, region, since, today is region.
                Assert.Equal("region", mgr.FindAllScheduleDue()[0].Variables[2].Name);
                // FindNext gives the item with the earliest RunNext, here the daily one 2 hours
                // past.
                Assert.Equal("daily", mgr.FindNext().Title);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        private static void RevisionBody(string provider, string conn)
        {
            string key = UseRegistry(provider, conn);
            try
            {
                ScheduleManager mgr = new ScheduleManager();
                ScheduleItem item = Item("report", new ScheduleDaily(ScheduleDaily.CYCLE.EVERY_N_DAYS, 1), Second(DateTime.UtcNow));
                item.Variables.Add(new ScheduleVarItem(0, "region", "West", ScheduleVarItem.CAL_OFFSET.FIXED));
                mgr.Insert(item);
                // Two copies of the same row are read before either is changed, so both carry the
                // row's Timestamp as it was at that moment.
                ScheduleItem mine = mgr.FindById(item.Id), theirs = mgr.FindById(item.Id);

                mine.Title = "changed";
                // Clearing and re-adding replaces the stored variable set, leaving one variable
                // with the value East.
                mine.Variables.Clear();
                mine.Variables.Add(new ScheduleVarItem(0, "region", "East", ScheduleVarItem.CAL_OFFSET.FIXED));
                mgr.Update(mine);
                ScheduleItem now = mgr.FindById(item.Id);
                Assert.Equal("changed", now.Title);
                Assert.Equal("East", now.Variables.Single().Value);

                // read before the update: refused, and the row stays as it was
                theirs.Title = "stale";
                Assert.Throws<ExpiredDataException>(() => mgr.Update(theirs));
                Assert.Equal("changed", mgr.FindById(item.Id).Title);
                now.Title = "again";
                // Update returns the timestamp the row now has, which FindById then reports.
                long stamp = mgr.Update(now);
                Assert.Equal("again", mgr.FindById(item.Id).Title);
                Assert.Equal(mgr.FindById(item.Id).Timestamp, stamp);
                // the Arrow columns are written too when it runs as Arrow
                now = mgr.FindById(item.Id);
                now.SiteUrl = "http://localhost/site";
                // IsArrow is static, so finally resets it even when Update throws.
                ScheduleManager.IsArrow = true;
                try
                {
                    mgr.Update(now);
                }
                finally
                {
                    ScheduleManager.IsArrow = false;
                }
                using (IDbConnection con = ScheduleManager.CreateConnection())
                {
                    con.Open();
                    // The command is cast to WrCommand to use its positional ? parameter, which
                    // Set fills by index.
                    var cmd = (global::net.obteren.utils.ado.WrCommand)con.CreateCommand();
                    cmd.CommandText = "select tSiteUrl from Schedule where scheduleId = ?";
                    cmd.Set(0, item.Id);
                    Assert.Equal("http://localhost/site", cmd.ExecuteScalar());
                }

                // Delete returns the number of rows removed: 1 here, and 0 for the same id again
                // below.
                Assert.Equal(1, mgr.Delete(item.Id));
                Assert.Null(mgr.FindById(item.Id));
                // Updating a deleted row throws DeletedDataException rather than
                // ExpiredDataException.
                Assert.Throws<DeletedDataException>(() => mgr.Update(now));
                Assert.Equal(0, mgr.Delete(item.Id));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        private static void RunBody(string provider, string conn, string folder)
        {
            string key = UseRegistry(provider, conn);
            try
            {
                string data = Path.Combine(folder, "sales.xml");
                // Two regions; the template asks for West's total and for the region count, so the
                // expected text has 1200 and 2.
                File.WriteAllText(data, "<sales><region name='East' total='800'/><region name='West' total='1200'/></sales>");
                // Each line becomes one paragraph. ${region}, ${week} and ${quarter} are filled
                // from the schedule's variables, and each wr:out evaluates its XPath against the
                // data source named sales.
                string[] lines = { "Sales report", "West: <wr:out select=\"/sales/region[@name='${region}']/@total\" datasource=\"sales\"/>",
                    "Regions: <wr:out select=\"count(/sales/region)\" datasource=\"sales\"/>",
                    "Week of <wr:out select=\"concat('${week}', '')\" datasource=\"sales\"/>, quarter of <wr:out select=\"concat('${quarter}', '')\" datasource=\"sales\"/>" };
                string text = Path.Combine(folder, "sales.txt");
                // The same lines as a plain text template serve the runs that are handed a stream
                // instead of a file name.
                File.WriteAllLines(text, lines);
                DataSourceProfileCollection profiles = new DataSourceProfileCollection
                    { new DataSourceProfile(new DotNetXmlDataSourceInfo(data, XmlDataSourceInfo.SCHEMA.none, null), "sales", null) };
                DocGlobal doc = new DocGlobal();
                doc.AddDatasource(profiles[0]);
                string docx = Path.Combine(folder, "sales.docx");
                // SaveProfileToDoc turns the DocGlobal holding the sales profile into the metadata
                // text that WriteDocx stores, so a run given only the file name can find its data
                // source.
                WriteDocx(docx, lines, DocumentDataBuffer.SaveProfileToDoc(doc, docx));

                ScheduleManager mgr = new ScheduleManager();
                ScheduleItem item = Item("Sales", new ScheduleDaily(ScheduleDaily.CYCLE.EVERY_N_DAYS, 1), Second(DateTime.UtcNow));
                item.TemplateFileName = docx;
                item.SaveFolder = Path.Combine(folder, "out");
                // Two addresses with a space after the separator; the run reports them with the
                // space dropped and a trailing semicolon.
                item.EmailTo = "boss@example.test; team@example.test";
                item.Variables.Add(new ScheduleVarItem(0, "region", "West", ScheduleVarItem.CAL_OFFSET.FIXED));
                item.Variables.Add(new ScheduleVarItem(0, "week", null, ScheduleVarItem.CAL_OFFSET.START_OF_WEEK));
                item.Variables.Add(new ScheduleVarItem(0, "quarter", null, ScheduleVarItem.CAL_OFFSET.START_OF_QUARTER));
                mgr.Insert(item);
                item = mgr.FindById(item.Id);
                // dates in the item's culture (de-DE: weeks start on Monday)
                DateTime today = DateTime.Now.Date;
                // Monday of this week: DayOfWeek counts Sunday as 0, so (d + 6) % 7 gives the days
                // since Monday; for example, Wednesday 3 gives 2 and Sunday 0 gives 6.
                string week = today.AddDays(-(((int)today.DayOfWeek + 6) % 7)).ToString("dd.MM.yyyy");
                // First day of the quarter: month 5 gives (5 − 1) / 3 * 3 + 1 = 4, so 1 April;
                // month 12 gives 10.
                string quarter = new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1).ToString("dd.MM.yyyy");
                // The comparisons trim the saved text, so a trailing newline does not matter.
                string expected = string.Join(Environment.NewLine, "Sales report", "West: 1200", "Regions: 2", "Week of " + week + ", quarter of " + quarter);

                // the data sources the template's metadata names
                ScheduleRunItem run = RunScheduledReport.Run(item);
                Assert.Null(run.RunResult);
                // Saved files are numbered per run: Sales_1, Sales_2 and Sales_3 in the save
                // folder.
                Assert.Equal(Path.Combine(item.SaveFolder, "Sales_1.txt"), run.SavedFile);
                Assert.Equal("boss@example.test;team@example.test;", run.SentTo);
                Assert.Equal(expected, File.ReadAllText(run.SavedFile).Trim());

                // the profiles handed in
                using (Stream template = File.OpenRead(text))
                    run = RunScheduledReport.Run(item, template, profiles);
                Assert.Null(run.RunResult);
                Assert.Equal(Path.Combine(item.SaveFolder, "Sales_2.txt"), run.SavedFile);
                // This run's report can also be read from ReportStream.
                Assert.Equal(expected, new StreamReader(run.ReportStream).ReadToEnd().Trim());

                // open data sources bound by name; keep the last two reports
                using (Stream template = File.OpenRead(text))
                    run = RunScheduledReport.Run(item, template,
                        new DataSourceBindingCollection { new DataSourceBinding("sales", new XmlDataSourceImpl(data)) });
                Assert.Null(run.RunResult);
                Assert.Equal(expected, File.ReadAllText(run.SavedFile).Trim());
                // SaveNum is 2, so after the third save only the two newest files remain and
                // Sales_1.txt is gone.
                Assert.Equal(new[] { "Sales_2.txt", "Sales_3.txt" }, Directory.GetFiles(item.SaveFolder).Select(Path.GetFileName).OrderBy(n => n));

                // a failed run says why, and saves and mails nothing
                item.TemplateFileName = Path.Combine(folder, "missing.docx");
                // The template file does not exist, so this run fails.
                run = RunScheduledReport.Run(item);
                Assert.NotNull(run.RunResult);
                Assert.Equal(run.RunResult, item.RunResult);
                Assert.Null(run.SavedFile);
                Assert.Null(run.SentTo);
                // Still only Sales_2 and Sales_3: nothing was saved and nothing was removed.
                Assert.Equal(2, Directory.GetFiles(item.SaveFolder).Length);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        // ---- helpers ----

        private static ScheduleItem Item(string title, SchedulePeriod period, DateTime runNextUtc)
        {
            // Every item gets UTC as its zone, 07:30 as its run time and de-DE as its culture;
            // StoreBody checks that these come back, and RunBody relies on de-DE for its dates.
            period.RunZone = TimeZoneInfo.Utc;
            period.RunTime = new DateTime(2026, 1, 5, 7, 30, 0, DateTimeKind.Local);
            period.Culture = new CultureInfo("de-DE");
            // Only the title Sales gets the description Sales by region, which the run test
            // expects as the mail subject; the 2 is the SaveNum that limits the reports kept in
            // RunBody.
            return new ScheduleItem(0, title, title == "Sales" ? "Sales by region" : title + " report", "/templates/" + title + ".docx",
                Report.REPORT_TYPE.TEXT, period, "/reports/" + title, 2, title + "@example.test", 0, DateTime.MinValue, null, runNextUtc);
        }

        /// <summary>
        /// Drops the sub-second ticks while keeping Kind: with TicksPerSecond at 10,000,000,
        /// 12,345,678 ticks become 10,000,000.
        /// </summary>
        private static DateTime Second(DateTime time) => new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);

        /// <summary>The registry key the store's settings are read from, as the reason for a missing one names it.</summary>
        private static string ArrowKey()
        {
            // Asked before any values are written, the reason is expected to name the key; the
            // text from Software onward is used as the path under Registry.CurrentUser.
            string reason = ScheduleManager.CanCreateConnection(false);
            int at = reason == null ? -1 : reason.IndexOf("Software", StringComparison.Ordinal);
            // A null reason, or one without Software, fails the body here.
            Assert.True(at >= 0, "no reason that names the registry key: " + reason);
            return reason.Substring(at).Trim();
        }

        /// <summary>Write the store's and the mail's settings where the add-in keeps them and read them, as the add-in does at start.</summary>
        private static string UseRegistry(string provider, string conn)
        {
            string key = ArrowKey();
            // No port is written here; the configuration that InDomain writes carries the Smtp
            // listener's port.
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
            {
                k.SetValue("provider-name", provider);
                k.SetValue("connection-string", conn);
                k.SetValue("email-server", "127.0.0.1");
                k.SetValue("email-address", "schedule@example.test");
            }
            OptionsServer.ReadRegistry(16);
            return key;
        }

        private static object Scalar(IDbConnection con, string sql)
        {
            using (IDbCommand cmd = con.CreateCommand())
            {
                cmd.CommandText = sql;
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>A Word file of one paragraph per line, with the designer's metadata in the document variable WR_DATA0.</summary>
        private static void WriteDocx(string path, IEnumerable<string> lines, string designerData)
        {
            // Only the parts needed: the main document with one paragraph per line, and the
            // settings part holding the document variable.
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";
            using (Package package = Package.Open(path, FileMode.Create))
            {
                PackagePart doc = package.CreatePart(new Uri("/word/document.xml", UriKind.Relative),
                    "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
                package.CreateRelationship(doc.Uri, TargetMode.Internal, rel + "officeDocument");
                using (Stream strm = doc.GetStream())
                    new XDocument(new XElement(w + "document", new XElement(w + "body",
                        lines.Select(t => new XElement(w + "p", new XElement(w + "r", new XElement(w + "t", t))))))).Save(strm);
                PackagePart settings = package.CreatePart(new Uri("/word/settings.xml", UriKind.Relative),
                    "application/vnd.openxmlformats-officedocument.wordprocessingml.settings+xml");
                // The settings part is related from the document part, while the main document is
                // related from the package itself.
                doc.CreateRelationship(new Uri("settings.xml", UriKind.Relative), TargetMode.Internal, rel + "settings");
                using (Stream strm = settings.GetStream())
                    new XDocument(new XElement(w + "settings", new XElement(w + "docVars", new XElement(w + "docVar",
                        new XAttribute(w + "name", "WR_DATA0"), new XAttribute(w + "val", designerData))))).Save(strm);
            }
        }

        /// <summary>Run a body in an application domain whose configuration registers the providers, names the store
        /// (only when called without registry settings) and sends mail to the port.</summary>
        private static void InDomain(Db db, int smtpPort, string body, params string[] args)
        {
            // CodeBase gives the assembly's location as a URI; LocalPath turns it into a file
            // path, used for ApplicationBase and to find its .config file.
            string assembly = new Uri(typeof(ScheduleTests).Assembly.CodeBase).LocalPath;
            // The test assembly's own runtime section, if it has one, is copied so that the new
            // domain keeps it.
            XElement runtime = File.Exists(assembly + ".config") ? XDocument.Load(assembly + ".config").Root?.Element("runtime") : null;
            XElement add(string invariant, string type) => new XElement("add", new XAttribute("name", invariant), new XAttribute("invariant", invariant),
                new XAttribute("description", invariant), new XAttribute("type", type));
            // The AutoTag connection string is written only for bodies called without arguments.
            // Each provider invariant is removed before it is added so an inherited registration
            // does not duplicate it, and the SMTP port is 25 when no listener is given.
            XDocument config = new XDocument(new XElement("configuration",
                args.Length == 0 ? new XElement("connectionStrings", new XElement("add", new XAttribute("name", "AutoTag"),
                    new XAttribute("providerName", db.Provider), new XAttribute("connectionString", db.ConnStr))) : null,
                new XElement("system.data", new XElement("DbProviderFactories",
                    new XElement("remove", new XAttribute("invariant", "MySqlConnector")), add("MySqlConnector", "MySqlConnector.MySqlConnectorFactory, MySqlConnector"),
                    new XElement("remove", new XAttribute("invariant", "Npgsql")), add("Npgsql", "Npgsql.NpgsqlFactory, Npgsql"))),
                new XElement("system.net", new XElement("mailSettings", new XElement("smtp", new XElement("network",
                    new XAttribute("host", "127.0.0.1"), new XAttribute("port", smtpPort == 0 ? 25 : smtpPort))))),
                runtime));
            // Each domain gets its own configuration file in a new folder.
            string file = Path.Combine(TestSettings.NewFolder(), "schedule.config");
            config.Save(file);
            AppDomain domain = AppDomain.CreateDomain("schedule", null,
                new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(assembly), ConfigurationFile = file });
            // not unloaded: on Mono, a domain made after unloading others that used Npgsql crashed the runtime in Npgsql's type handlers
            Remote remote = (Remote)domain.CreateInstanceAndUnwrap(typeof(Remote).Assembly.FullName, typeof(Remote).FullName);
            // Call returns null on success and otherwise the failure's text, which becomes the
            // assertion message.
            string error = remote.Call(body, args);
            Assert.True(error == null, error);
        }

        /// <summary>Calls a body in its application domain; gives back what went wrong as text.</summary>
        public sealed class Remote : MarshalByRefObject
        {
            public string Call(string body, string[] args)
            {
                try
                {
                    // The body is found by name among the private static methods and invoked with
                    // the arguments as strings, so every body takes only string parameters.
                    typeof(ScheduleTests).GetMethod(body, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
                    return null;
                }
                catch (TargetInvocationException e)
                {
                    // The body's exception arrives wrapped; the inner exception's ToString,
                    // including its stack trace, crosses the domain boundary as a plain string.
                    return e.InnerException.ToString();
                }
            }
        }

        /// <summary>A fresh database (MariaDB) or schema (PostgreSQL) with the tables of the shipped script.</summary>
        private sealed class Db : IDisposable
        {
            private readonly DbProviderFactory factory;
            /// <summary>
            /// admin connects without the new database or schema; drop removes that database or
            /// schema in Dispose.
            /// </summary>
            private readonly string admin, drop;

            public Db(string server)
            {
                // Twelve hex characters of a new Guid keep the names of separate runs apart.
                string name = "elrano_sched_" + Guid.NewGuid().ToString("N").Substring(0, 12);
                if (server == "mysql")
                {
                    factory = MySqlConnector.MySqlConnectorFactory.Instance;
                    Provider = "MySqlConnector";
                    admin = $"Server={TestSettings.Host};User ID={TestSettings.User};Password={TestSettings.Password}";
                    Exec(admin, "CREATE DATABASE " + name);
                    ConnStr = admin + ";Database=" + name;
                    drop = "DROP DATABASE " + name;
                }
                else
                {
                    factory = Npgsql.NpgsqlFactory.Instance;
                    Provider = "Npgsql";
                    // PostgreSQL works inside TestSettings.Database; Search Path selects the new
                    // schema, so unqualified table names land there.
                    admin = $"Host={TestSettings.Host};Username={TestSettings.User};Password={TestSettings.Password};Database={TestSettings.Database}";
                    Exec(admin, "CREATE SCHEMA " + name);
                    ConnStr = admin + ";Search Path=" + name;
                    drop = "DROP SCHEMA " + name + " CASCADE";
                }
                // The script for the server, Schedule.mysql.sql or Schedule.pgsql.sql, runs as one
                // command inside the new database or schema.
                Exec(ConnStr, File.ReadAllText(Path.Combine(SrcFolder(), "schedule", "run", "Schedule." + server + ".sql")));
            }

            public string Provider { get; }
            public string ConnStr { get; }

            /// <summary>
            /// CallerFilePath fills in this source file's compile-time path; two folders up from
            /// its folder is the root that holds src.
            /// </summary>
            private static string SrcFolder([CallerFilePath] string here = null) =>
                Path.Combine(Path.GetDirectoryName(here), "..", "..", "src");

            /// <summary>
            /// Opens a connection for each statement and closes it once the statement is done.
            /// </summary>
            private void Exec(string conn, string sql)
            {
                using (DbConnection con = factory.CreateConnection())
                {
                    con.ConnectionString = conn;
                    con.Open();
                    using (DbCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                }
            }

            /// <summary>
            /// Drops the database or schema, with everything in it, through the admin connection.
            /// </summary>
            public void Dispose() => Exec(admin, drop);
        }

        /// <summary>Enough of an SMTP server on 127.0.0.1 to accept messages: each one's envelope and data as text.</summary>
        private sealed class Smtp : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which Port reads back after Start.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly List<string> messages = new List<string>();

            public Smtp()
            {
                listener.Start();
                // A background thread, so that the listener's thread does not keep the process
                // alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            public List<string> Messages
            {
                // Returns a copy taken under the lock, so callers can enumerate it while the
                // server thread adds messages.
                get { lock (messages) return new List<string>(messages); }
            }

            private void Serve()
            {
                try
                {
                    // Serves one client at a time until Stop makes AcceptTcpClient throw, which
                    // ends the loop.
                    while (true)
                        using (TcpClient client = listener.AcceptTcpClient())
                            Talk(client);
                }
                catch (Exception)
                {
                    // stopped
                }
            }

            private void Talk(TcpClient client)
            {
                client.ReceiveTimeout = 10000;
                NetworkStream strm = client.GetStream();
                StreamReader reader = new StreamReader(strm, Encoding.ASCII);
                // SMTP lines end in CR LF, and AutoFlush sends each reply as soon as it is
                // written.
                StreamWriter writer = new StreamWriter(strm, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                StringBuilder message = new StringBuilder();
                writer.WriteLine("220 127.0.0.1 ready");
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    // Splitting on space and colon gives the verb of lines such as MAIL FROM:<…>
                    // and RCPT TO:<…>.
                    string verb = line.Split(' ', ':')[0].ToUpperInvariant();
                    if (verb == "DATA")
                    {
                        writer.WriteLine("354 end with .");
                        // Data lines up to the lone dot are appended after the envelope lines
                        // already gathered for this message.
                        for (string data; (data = reader.ReadLine()) != null && data != ".";)
                            message.AppendLine(data);
                        lock (messages)
                            messages.Add(message.ToString());
                        // Cleared so the next message on the same connection starts empty.
                        message.Clear();
                        writer.WriteLine("250 accepted");
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else
                    {
                        // MAIL and RCPT lines are kept as the envelope; every other command gets
                        // 250 ok without being recorded.
                        if (verb == "MAIL" || verb == "RCPT")
                            message.AppendLine(line);
                        writer.WriteLine("250 ok");
                    }
                }
            }

            /// <summary>
            /// Stopping the listener ends Serve's accept loop.
            /// </summary>
            public void Dispose() => listener.Stop();
        }
    }
}
