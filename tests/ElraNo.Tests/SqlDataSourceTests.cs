/*
 * Tests ADO SQL data sources against live MariaDB and PostgreSQL servers, running each theory once
 * per vendor name from Vendors. Helpers build an AdoDataSourceInfo from TestSettings, browse it
 * into a DatabaseNode tree with BuildNodes, and run selects through the engine data source,
 * putting ${name} values into its Map first. The tests cover saving to XML and reading back
 * through the factory, connection checks, the browsed tree and its foreign-key join trails, schema
 * files read offline, SQL parsing and generation, variable selects, pick lists and relative date
 * ranges. Several tests call Browse only for its effect on the data source, before SelectItem, the
 * query language or a server-side search. WithCredentialsMode swaps a private static option by
 * reflection and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using AutoTagCore.net.obteren.autotag.datasource.ado;
using ElraNo.net.obteren.arrow.businessintelligence;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.ado.sql;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.utils;
using ElraNo.net.obteren.merida.datasource.ado;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using net.obteren.utils.ado;
using net.obteren.utils.ado.MySql;
using net.obteren.utils.ado.PostgreSql;
using Obteren.Core.Data.parser.languages.sql;
using ObterenReportsDrivers.net.obteren.datasource.ado;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>SQL data sources against this machine's MariaDB and PostgreSQL (the sample schema of tests/sample.*.sql).</summary>
    /// <remarks>One test sets how OptionsServer stores credentials: it runs in the collection of the other tests of OptionsServer's settings.</remarks>
    [Collection("OptionsServer")]
    public class SqlDataSourceTests
    {
        /// <summary>
        /// Each theory tagged MemberData(nameof(Vendors)) runs twice, with "MySql" and with
        /// "PostgreSql"; Vendor, Table and the expected error texts all compare against these exact
        /// strings.
        /// </summary>
        public static IEnumerable<object[]> Vendors => new[] { new object[] { "MySql" }, new object[] { "PostgreSql" } };

        /// <summary>
        /// Any name other than "MySql" gives the PostgreSQL vendor, so a misspelt vendor name runs
        /// the PostgreSQL case.
        /// </summary>
        private static WrVendor Vendor(string name) => name == "MySql" ? (WrVendor)new WrMySqlVendor() : new WrPostgreSqlVendor();

        /// <summary>The name a table of the sample schema has in the catalogue (PostgreSQL gives the schema).</summary>
        private static string Table(string vendor, string name) => vendor == "MySql" ? name : "public." + name;

        /// <summary>
        /// A null password or database falls back to TestSettings, so Source(vendor, password:
        /// "wrong") changes only the password and keeps host, user and database.
        /// </summary>
        private static AdoDataSourceInfo Source(string vendor, string password = null, string database = null)
            => new AdoDataSourceInfo(Vendor(vendor), null, TestSettings.Host, database ?? TestSettings.Database,
                new WrCredentials(TestSettings.User, password ?? TestSettings.Password));

        /// <summary>
        /// The autoFindJoinPaths flag has to be on TableOwner before BuildNodes runs, because the
        /// join trails are found while the tree is built; browsing without it leaves TrailColl
        /// empty.
        /// </summary>
        private static DatabaseNode Browse(AdoDataSourceInfo ds, bool autoJoins = false)
        {
            // OR-ing adds the flag and keeps any owner flags that are already set.
            if (autoJoins)
                ds.TableOwner |= WrVendor.ELEM_OWNER.autoFindJoinPaths;
            // BuildNodes returns a base node type, and the cast assumes an ADO source always gives
            // a DatabaseNode root.
            return (DatabaseNode)ds.BuildNodes(null);
        }

        /// <summary>
        /// Single throws when no table or more than one table has the name, so the name must be in
        /// catalogue form, as Table gives it (for example "public.orders" on PostgreSQL).
        /// </summary>
        private static TableNode Node(BaseTablesNode parent, string name) => parent.Children.OfType<TableNode>().Single(t => t.Name == name);

        /// <summary>
        /// Column names are matched exactly and must occur once under the table.
        /// </summary>
        private static ColumnNode Column(TableNode table, string name) => table.Children.OfType<ColumnNode>().Single(c => c.Name == name);

        /// <summary>Run a select (with ${name} values) the way a report runs it: through the data source handed to the engine.</summary>
        private static DataTable Run(AdoDataSourceInfo ds, string select, params object[] nameValues)
        {
            // The pairs in nameValues alternate name and value: Run(ds, sel, "cust", 3) leaves Map
            // holding {cust = 3}, which the data source uses for ${cust} in the select.
            var engine = (AdoDataSourceImpl)ds.EngineDataSource;
            // A fresh map on every call keeps the values of an earlier Run out of the next select.
            engine.Map = new Dictionary<string, object>();
            for (int i = 0; i < nameValues.Length; i += 2)
                engine.Map[(string)nameValues[i]] = nameValues[i + 1];
            // The select is executed by the AdoDataSource behind the engine, which is the path a
            // report takes, and its rows come back as a DataTable.
            return ((global::net.obteren.datasource.ado.AdoDataSource)engine.Datasource).Execute(select);
        }

        /// <summary>
        /// Each cell of one column becomes text with the invariant culture, so ids and decimals
        /// compare the same on any machine; column picks the field, 0 by default.
        /// </summary>
        private static string[] Values(DataTable table, int column = 0) => table.Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column], System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        /// <summary>
        /// Wraps ToXml in a "datasource" element and parses the result, so a test can read the
        /// attributes it wrote and hand the element to a factory.
        /// </summary>
        private static XmlElement Saved(AdoDataSourceInfo ds)
        {
            var sb = new StringBuilder();
            // The writer is disposed, and so flushed, when the using block ends; only then is sb
            // complete for LoadXml.
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement("datasource");
                ds.ToXml(writer, null, false);
                writer.WriteEndElement();
            }
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            return doc.DocumentElement;
        }

        /// <summary>Set how credentials are stored (the options read from the registry) for the length of a test.</summary>
        private static void WithCredentialsMode(OptionsServer.DATASOURCE_CREDENTIALS mode, Action test)
        {
            // The option is a private static field found by name; if the field is renamed,
            // GetField returns null and the next line throws.
            FieldInfo field = typeof(OptionsServer).GetField("datasourceCredentials", BindingFlags.NonPublic | BindingFlags.Static);
            object earlier = field.GetValue(null);
            // The tests run one at a time (the assembly turns off parallel runs), so no other test
            // sees the changed mode.
            field.SetValue(null, mode);
            try
            {
                test();
            }
            finally
            {
                // This runs even when an assertion inside test throws, so later tests get back the
                // value read from the registry.
                field.SetValue(null, earlier);
            }
        }

        // ---- define a data source and keep it ----

        [Theory, MemberData(nameof(Vendors))]
        public void Define_SavedAndReadBack_CredentialsEncrypted(string vendor) => WithCredentialsMode(OptionsServer.DATASOURCE_CREDENTIALS.ENCRYPTED, () =>
        {
            // The factory is looked up by the name of the data source class, just as a saved data
            // source names it.
            IDataProviderFactory factory = DataProviderFactory.GetFactory("AdoDataSourceInfo");
            var ds = Source(vendor);
            XmlElement saved = Saved(ds);
            // In encrypted mode the credentials are kept neither as a password attribute nor as
            // plain text in any attribute; exactly one attribute named "SID-..." holds them.
            Assert.Equal("encrypted", saved.GetAttribute("credentials"));
            Assert.DoesNotContain(saved.Attributes.Cast<XmlAttribute>(), a => a.Name == "password" || a.Value == TestSettings.Password);
            Assert.Single(saved.Attributes.Cast<XmlAttribute>(), a => a.Name.StartsWith("SID-"));

            // The element read back must give the same vendor and connection string and must still
            // connect, which shows the encrypted credentials were restored.
            var back = (AdoDataSourceInfo)factory.CreateDatasourceFromXml(saved, null);
            Assert.Equal(ds.Vendor.Name, back.Vendor.Name);
            Assert.Equal(ds.ConnectionString, back.ConnectionString);
            Assert.True(back.CanConnect(null), back.Error?.ToString());

            // a data source given by its connection string keeps it
            var byString = new AdoDataSourceInfo(Vendor(vendor), ds.ConnectionString);
            // A source built from a connection string is saved with that string minus its
            // password, and reads back with UseConnectionString set and the full string.
            XmlElement savedByString = Saved(byString);
            Assert.DoesNotContain("Password=", savedByString.GetAttribute("connection-string"));
            var back2 = (AdoDataSourceInfo)factory.CreateDatasourceFromXml(savedByString, null);
            Assert.True(back2.UseConnectionString);
            Assert.Equal(ds.ConnectionString, back2.ConnectionString);
            Assert.True(back2.CanConnect(null), back2.Error?.ToString());

            // credentials not stored: the data source read back asks for them
            WithCredentialsMode(OptionsServer.DATASOURCE_CREDENTIALS.DO_NOT_STORE, () => saved = Saved(ds));
            Assert.Equal("prompt", saved.GetAttribute("credentials"));
            var prompt = (AdoDataSourceInfo)factory.CreateDatasourceFromXml(saved, null);
            // With "prompt" no credentials are read back, so NeedCredentials is set and CanConnect
            // fails until they are given.
            Assert.True(prompt.NeedCredentials);
            Assert.False(prompt.CanConnect(null));
        });

        // ---- test the connection ----

        [Theory, MemberData(nameof(Vendors))]
        public void CanConnect_FalseWithTheReason_OnAWrongPasswordOrDatabase(string vendor)
        {
            var good = Source(vendor);
            // After a connection succeeds, Error must be null, not just left over from an earlier
            // check.
            Assert.True(good.CanConnect(null), good.Error?.ToString());
            Assert.Null(good.Error);

            var badPassword = Source(vendor, password: "wrong");
            Assert.False(badPassword.CanConnect(null));
            // The reason is the server's own message, which differs by vendor: MariaDB reports
            // "Access denied" and PostgreSQL "password authentication failed".
            Assert.Contains(vendor == "MySql" ? "Access denied" : "password authentication failed", badPassword.Error.Message);

            var badDatabase = Source(vendor, database: "no_such_db");
            Assert.False(badDatabase.CanConnect(null));
            // Both servers name the missing database in their error message.
            Assert.Contains("no_such_db", badDatabase.Error.Message);
        }

        // ---- browse the database ----

        [Theory, MemberData(nameof(Vendors))]
        public void BuildNodes_GivesTablesViewsColumnsProceduresAndDatasets(string vendor)
        {
            var ds = Source(vendor);
            // The dataset's select has amount > 5; in the sample data that matches orders 10 and
            // 11.
            ds.AddDataset(new AdoDataset("rich", "SELECT * FROM orders WHERE amount > 5"));
            DatabaseNode root = Browse(ds);

            Assert.Equal("rich", root.Datasets.Children.Single().Text);
            // Values are sorted as strings ("10" before "11") because row order from the server is
            // not fixed.
            Assert.Equal(new[] { "10", "11" }, Values(Run(ds, root.Datasets.Children.Single().Select)).OrderBy(s => s));
            TableNode orders = Node(root.Tables, Table(vendor, "orders"));
            Assert.Equal("orders", orders.Text);
            // Columns come in table order, each with the DbType mapped from the server type, so
            // this checks both order and type mapping.
            Assert.Equal(new[] { "id:Int32", "customer_id:Int32", "amount:Decimal" },
                orders.Children.OfType<ColumnNode>().Select(c => c.Name + ":" + c.ColumnElement.DbType));
            // For a foreign-key column, PrimaryKey holds the referenced "table.column"; for a
            // plain column such as amount it is null.
            Assert.Equal(Table(vendor, "customers") + ".id", Column(orders, "customer_id").ColumnElement.PrimaryKey);
            Assert.Null(Column(orders, "amount").ColumnElement.PrimaryKey);
            Node(root.Tables, Table(vendor, "customers"));
            // Views are browsed like tables and list their own columns.
            Assert.Equal(new[] { "customer_id", "total" }, Node(root.Views, Table(vendor, "order_totals")).Children.Select(c => c.Text));

            var proc = root.StoredProcedures.Children.OfType<StoredProcNode>().Single(p => p.ProcElement.Name == "orders_of");
            // A procedure node shows its catalogue name followed by its parameter names in
            // parentheses.
            Assert.Equal(Table(vendor, "orders_of") + " (cust)", proc.Text);
            WrProcParam param = ds.GetParams(ds.GetStoredProcedures().Single(p => p.Name == "orders_of")).Single();
            Assert.Equal(new object[] { "cust", DbType.Int32, ParameterDirection.Input }, new object[] { param.Name, param.DbType, param.Direction });

            // the tree is built from what the Get* methods give
            Assert.Contains(ds.GetTables(), t => t.FullName == Table(vendor, "customers"));
            Assert.Equal(new[] { "customer_id", "total" }, ds.GetColumns(ds.GetViews().Single(v => v.Name == "order_totals")).Select(c => c.Name));
        }

        // ---- join paths from the foreign keys ----

        [Theory, MemberData(nameof(Vendors))]
        public void JoinTrails_FromTheForeignKeys_OnlyWhenAutoFindIsOn(string vendor)
        {
            // On PostgreSQL both names carry the "public." prefix, which the raw trail strings
            // include.
            string orders = Table(vendor, "orders"), customers = Table(vendor, "customers");
            DatabaseNode root = Browse(Source(vendor), autoJoins: true);
            // Each foreign key gives a trail in both directions, written "from.column=to.column"
            // from the side of the table asked.
            Assert.Equal(orders + ".customer_id=" + customers + ".id", Node(root.Tables, orders).GetTrail(customers).RawTrail);
            Assert.Equal(customers + ".id=" + orders + ".customer_id", Node(root.Tables, customers).GetTrail(orders).RawTrail);
            // Trail[0] holds the table and column names of the join; removing "public." and
            // sorting makes the expected list the same for both vendors.
            Assert.Equal(new[] { "customer_id", "customers", "id", "orders" },
                Node(root.Tables, orders).GetTrail(customers).Trail[0].Select(s => s.Replace("public.", "")).OrderBy(s => s));

            root = Browse(Source(vendor));
            // Without the flag the same schema yields no trails at all.
            Assert.Empty(Node(root.Tables, orders).TrailColl);
        }

        // ---- a schema file from the live database, browsed offline ----

        [Theory, MemberData(nameof(Vendors))]
        public void SchemaFile_WrittenFromTheDatabase_IsTheFileRead(string vendor)
        {
            // Each run writes its schema file to a new folder, so no file from an earlier run can
            // be read.
            string file = Path.Combine(TestSettings.NewFolder(), "schema.xml");
            var status = new List<string>();
            // The callback gathers the status texts; success is recognised from the wording of the
            // last message.
            SqlSchemaUtils.GenerateSchemaFile(file, (type, text) => status.Add(text), Vendor(vendor), null, TestSettings.Host, TestSettings.Database,
                TestSettings.User, TestSettings.Password, null);
            Assert.Contains(status, s => s.StartsWith("Schema file") && s.EndsWith("successfully built"));

            // read back through the factory, as a saved data source names it
            var live = Source(vendor);
            var offline = new AdoSchemaDataSourceInfo(file, Vendor(vendor), null, TestSettings.Host, TestSettings.Database, live.Credentials);
            // The offline source goes through Saved and the factory, so the file path and vendor
            // must survive being saved before the tree is compared.
            offline = (AdoSchemaDataSourceInfo)DataProviderFactory.GetFactory("AdoSchemaDataSourceInfo").CreateDatasourceFromXml(Saved(offline), null);

            DatabaseNode fromFile = (DatabaseNode)offline.BuildNodes(null), fromServer = Browse(live);
            // Summarises the tables and views named customers or starting with "order", each with
            // its typed columns, plus orders_of with its typed parameters, sorted so the order of
            // browsing does not matter.
            string Tree(DatabaseNode root) => string.Join("\n", new[] { root.Tables, root.Views }.SelectMany(n => n.Children.OfType<TableNode>())
                .Where(t => t.Element.Name.StartsWith("order") || t.Element.Name == "customers")
                .Select(t => t.Name + "(" + string.Join(",", t.Children.OfType<ColumnNode>().Select(c => c.Name + ":" + c.ColumnElement.DbType)) + ")")
                .Concat(root.StoredProcedures.Children.OfType<StoredProcNode>().Where(p => p.ProcElement.Name == "orders_of").Select(p => p.ProcElement.FullName + "(" + string.Join(",", p.ProcElement.Parameters.Select(x => x.Name + ":" + x.DbType + ":" + x.Direction)) + ")"))
                .OrderBy(s => s));
            Assert.Contains(Table(vendor, "orders") + "(id:Int32,customer_id:Int32,amount:Decimal)", Tree(fromFile));
            // The tree from the file must equal the one browsed live, down to DbType and parameter
            // direction.
            Assert.Equal(Tree(fromServer), Tree(fromFile));
            // CanConnect must also succeed for a source that reads its schema from a file.
            Assert.True(offline.CanConnect(null), offline.Error?.ToString());
        }

        // ---- parse a select and write SQL back; the SQL written runs on the server ----

        [Theory, MemberData(nameof(Vendors))]
        public void SqlStatement_WritesEveryConditionAndTheAliasOutsideTheAggregate(string vendor)
        {
            var ds = Source(vendor);
            DatabaseNode root = Browse(ds);

            // Parsing against the tree and writing SqlSelect back must keep both AND conditions
            // and the descending order: only order 11 has customer 1 and amount over 6.
            SqlStatement both = SqlStatement.Parse(root, "SELECT orders.id, orders.amount FROM orders WHERE orders.customer_id = 1 AND orders.amount > 6 ORDER BY orders.id DESC");
            Assert.Equal(new[] { "11" }, Values(Run(ds, both.SqlSelect)));
            SqlStatement either = SqlStatement.Parse(root, "SELECT orders.id FROM orders WHERE orders.customer_id = 2 OR orders.amount > 6 ORDER BY orders.id DESC");
            // With OR, order 12 (customer 2) joins order 11, and DESC puts 12 first, so this
            // comparison depends on order.
            Assert.Equal(new[] { "12", "11" }, Values(Run(ds, either.SqlSelect)));
            // CR LF line breaks and tabs between clauses must not split or lose a clause.
            SqlStatement multiLine = SqlStatement.Parse(root, "SELECT\r\n\torders.id\r\nFROM orders\r\nWHERE orders.customer_id = 2");
            Assert.Equal(new[] { "12" }, Values(Run(ds, multiLine.SqlSelect)));

            // The alias must be written after SUM(...) so the server names the column "total";
            // 15.75 is the sum of every amount in the sample.
            SqlStatement sum = SqlStatement.Parse(root, "SELECT SUM(orders.amount) AS total FROM orders");
            DataTable total = Run(ds, sum.SqlSelect);
            Assert.Equal("total", total.Columns[0].ColumnName);
            Assert.Equal(15.75m, Convert.ToDecimal(total.Rows[0][0]));
        }

        [Theory, MemberData(nameof(Vendors))]
        public void SqlStatement_AddColumnAndAutoJoins_JoinsAlongTheForeignKey(string vendor)
        {
            var ds = Source(vendor);
            // BuildAutoJoins relies on trails, so the tree has to be browsed with autoJoins on.
            DatabaseNode root = Browse(ds, autoJoins: true);
            var sql = new SqlStatement(root);
            sql.AddColumn(Column(Node(root.Tables, Table(vendor, "customers")), "name"));
            sql.AddColumn(Column(Node(root.Tables, Table(vendor, "orders")), "amount"));
            sql.BuildAutoJoins();
            Assert.Contains("INNER JOIN", sql.SqlSelect);
            // The inner join gives one row per order with its customer's name: Ann has two orders
            // and Bob one, and Cy has none, so Cy does not appear.
            Assert.Equal(new[] { "Ann", "Ann", "Bob" }, Values(Run(ds, sql.SqlSelect)).OrderBy(s => s));
        }

        [Theory, MemberData(nameof(Vendors))]
        public void NodeSelectsAndStoredProcedureCall_RunOnTheServer(string vendor)
        {
            var ds = Source(vendor);
            DatabaseNode root = Browse(ds);
            TableNode customers = Node(root.Tables, Table(vendor, "customers"));
            // Column 1 of the table select is the name; column 0 is the id.
            Assert.Equal(new[] { "Ann", "Bob", "Cy" }, Values(Run(ds, customers.Select), 1).OrderBy(s => s));
            // A column node's select gives that one column for every row, duplicates included.
            Assert.Equal(new[] { "Oslo", "Oslo", "Rome" }, Values(Run(ds, Column(customers, "city").Select)).OrderBy(s => s));

            var proc = root.StoredProcedures.Children.OfType<StoredProcNode>().Single(p => p.ProcElement.Name == "orders_of");
            // The procedure node's own select runs and returns no rows.
            Assert.Empty(Run(ds, proc.Select).Rows);
            var values = new DataTable();
            values.Columns.Add("Name");
            values.Columns.Add("Value");
            // The values table is keyed on Name, one row per parameter, and holds values as text.
            values.PrimaryKey = new[] { values.Columns[0] };
            values.Rows.Add("cust", "1");
            string call = new SqlGenerator(ds).GenerateStoredProcedure(proc.ProcElement, values);
            // The call is written as "exec", the procedure name, then each parameter as name =
            // value with a type prefix; this exact text is what runs on the server below.
            Assert.Equal("exec " + Table(vendor, "orders_of") + " cust = i'1'", call);
            Assert.Equal(new[] { "10", "11" }, Values(Run(ds, call)).OrderBy(s => s));
        }

        [Theory, MemberData(nameof(Vendors))]
        public void SelectItemCountTopN_ForAVariablesDataset(string vendor)
        {
            var ds = Source(vendor);
            Browse(ds);
            // The dataset's own condition already drops customer 1; SelectItem adds a condition
            // comparing the variable with the first field.
            var var = new TemplateVar { Name = "cust", Dataset = new AdoDataset("custs", "SELECT customers.id, customers.name FROM customers WHERE customers.id > 1") };

            // the variable's own condition is added to the dataset's
            Assert.Equal(new[] { "Cy" }, Values(Run(ds, ds.SelectItem(var), "cust", 3), 1));
            Assert.Empty(Run(ds, ds.SelectItem(var), "cust", 1).Rows);
            var either = new TemplateVar { Name = "cust", Dataset = new AdoDataset("custs", "SELECT customers.id, customers.name FROM customers WHERE customers.id = 1 OR customers.id > 2") };
            // With (id = 1 OR id > 2) and cust = 1, exactly one row comes back, so the variable's
            // condition is combined with the whole OR group.
            Assert.Single(Run(ds, ds.SelectItem(either), "cust", 1).Rows);
            // The count follows the dataset's condition: customers 2 and 3.
            Assert.Equal("2", Values(Run(ds, ds.SelectCount(var))).Single());
            Assert.Single(Run(ds, ds.SelectTopN(var.Dataset.Select, 1)).Rows);

            // a dataset's own select-check and select-count come first
            var own = new TemplateVar { Name = "x", Dataset = new AdoDataset("c", "SELECT id FROM customers") { SelectCheck = "check", SelectCount = "count" } };
            // When a dataset sets SelectCheck or SelectCount, those texts are returned as they are
            // and nothing is generated.
            Assert.Equal("check", ds.SelectItem(own));
            Assert.Equal("count", ds.SelectCount(own));
        }

        [Theory, MemberData(nameof(Vendors))]
        public void WizardHandler_SelectGetAndSet(string vendor)
        {
            var ds = Source(vendor);
            var profile = new DataSourceProfile(ds, "", TestSettings.NewFolder());
            // The handler reads its select from the tag's select attribute.
            BaseTag tag = BaseTag.factory("<wr:forEach select='SELECT customers.name FROM customers WHERE customers.id = 2' var='c'/>", 0, false);
            var handler = new AdoWizardHandler(profile, tag, new[] { tag }, new TemplateVar[0]);
            Assert.Equal(new[] { "Bob" }, Values(Run(ds, handler.Select)));
            // The setter takes a new select, and the getter must give back one that still runs
            // with both conditions: only Cy lives in Oslo with an id over 1.
            handler.Select = "SELECT customers.name FROM customers WHERE customers.city = 'Oslo' AND customers.id > 1";
            Assert.Equal(new[] { "Cy" }, Values(Run(ds, handler.Select)));
        }

        // ---- check a query against the tree ----

        [Theory, MemberData(nameof(Vendors))]
        public void QueryLanguage_ReportsEachColumnAndTableTheTreeLacks(string vendor)
        {
            var ds = Source(vendor);
            Browse(ds);
            // The query language validates names against the tree loaded by Browse above.
            var language = (SqlQueryLanguage)ds.QueryLanguage();
            Assert.Empty(language.Parse("SELECT customers.name, orders.amount FROM customers INNER JOIN orders ON customers.id = orders.customer_id WHERE orders.amount > 5").ValidationErrors);
            var bad = language.Parse("SELECT customers.name, customers.phone, price FROM customers, invoices");
            // Each unknown name is reported once as a separate error: an unknown table, a column
            // missing from a known table, and an unqualified column found in no table.
            Assert.Equal(new[] { "invoices", "phone", "price" }, bad.ValidationErrors.Select(e => e.ToString()).OrderBy(s => s));
        }

        // ---- pick-list values and relative date ranges ----

        [Theory, MemberData(nameof(Vendors))]
        public void PickList_GivesAtMostTheRowsAsked(string vendor)
        {
            var ds = Source(vendor);
            var profiles = new DataSourceProfileCollection { new DataSourceProfile(ds, "sales", TestSettings.NewFolder()) };
            var var = new TemplateVar { Name = "cust", Datasource = "sales", Dataset = new AdoDataset("custs", "SELECT id, name FROM customers ORDER BY id") };
            var all = new List<TemplateVar> { var };

            // The limit of 2 cuts the list short, so the search results do not hold every value
            // and ActiveSearchResultsHasAll stays false.
            List<VariableValuePair> two = SelectResultsUtilities.GetSelectedData(profiles, all, var, var.Dataset.Select, 2, false, null);
            // Each item's text joins the dataset's fields with "; ".
            Assert.Equal(new[] { "1; Ann", "2; Bob" }, two.Select(p => p.Text));
            Assert.False(var.ActiveSearchResultsHasAll);
            // With the flag set to true, only the first field goes into the text.
            Assert.Equal(new[] { "1", "2" }, SelectResultsUtilities.GetSelectedData(profiles, all, var, var.Dataset.Select, 2, true, null).Select(p => p.Text));

            // A null search gives the whole list, and the variable then records that it holds
            // every allowed value.
            List<VariableValuePair> list = SelectResultsUtilities.GetSelectedFromList(profiles, all, var, null);
            Assert.Equal(new[] { "1; Ann", "2; Bob", "3; Cy" }, list.Select(p => p.Text));
            Assert.True(var.ActiveAllowedHoldsAll);

            // once all values are held, a search filters them without the server
            var.ActiveSort = ObterenInterfaces.net.obteren.datasource.FilterBase.SORT_ORDER.SORT_ORDER_INV_ALPHABETIC;
            // "*; *y*" is a wildcard pattern on the text and matches only "3; Cy"; "2" matches "2;
            // Bob". Both are answered from the values already held.
            Assert.Equal(new[] { "3; Cy", "2; Bob" }, SelectResultsUtilities.GetSelectedFromList(profiles, all, var, "*; *y*").Concat(
                SelectResultsUtilities.GetSelectedFromList(profiles, all, var, "2")).Select(p => p.Text));
        }

        [Theory, MemberData(nameof(Vendors))]
        public void PickList_SearchOnTheServer_MatchesAnyFieldOfTheDataset(string vendor)
        {
            var ds = Source(vendor);
            var profiles = new DataSourceProfileCollection { new DataSourceProfile(ds, "sales", TestSettings.NewFolder()) };
            // The server-side search depends on the data source having loaded its schema.
            Browse(ds);
            var custs = new AdoDataset("custs", "SELECT customers.id, customers.name FROM customers");
            // Each field carries metadata naming its column, which the search uses to build one
            // condition per field.
            foreach (string column in new[] { "id", "name" })
                custs.Fields.Add(new AdoDatasetField(custs, column, DbType.String, null) { Metadata = new ObterenInterfaces.net.obteren.datasource.MetaDataElement(
                    column, "customers." + column, null, null, DbType.String, ObterenInterfaces.net.obteren.datasource.MetaDataElement.NODE_TYPE.COLUMN) });
            var var = new TemplateVar { Name = "cust", Datasource = "sales", Dataset = custs };

            // not all values are held: the search is a condition on each field, the id a number
            Assert.Equal(new[] { "3; Cy" }, SelectResultsUtilities.GetSelectedFromList(profiles, new List<TemplateVar> { var }, var, "3").Select(p => p.Text));
        }

        [Fact]
        public void GetDateRange_RelativeDaysWeeksMonthsQuartersYears()
        {
            // End dates are exclusive: a one-day range ends at the next midnight.
            DateTime today = DateTime.Now.Date, start, end;
            // "D:-1" is yesterday, from midnight yesterday to midnight today.
            Assert.True(SelectResultsUtilities.GetDateRange("D:-1", out start, out end));
            Assert.Equal(new[] { today.AddDays(-1), today }, new[] { start, end });
            // The first of the current month: on the 17th, AddDays(1 - 17) goes back 16 days.
            DateTime month = today.AddDays(1 - today.Day);
            // "D:a2" is the second day of the current month, given as an absolute day.
            Assert.True(SelectResultsUtilities.GetDateRange("D:a2", out start, out end));
            Assert.Equal(new[] { month.AddDays(1), month.AddDays(2) }, new[] { start, end });
            // the week starts on the culture's first day at or before today
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            var weekFromTomorrow = (System.Globalization.CultureInfo)culture.Clone();
            // With the week set to start on tomorrow's weekday, the current week began six days
            // ago: if today is Wednesday, it runs from last Thursday up to tomorrow.
            weekFromTomorrow.DateTimeFormat.FirstDayOfWeek = today.AddDays(1).DayOfWeek;
            System.Threading.Thread.CurrentThread.CurrentCulture = weekFromTomorrow;
            try
            {
                Assert.True(SelectResultsUtilities.GetDateRange("W:0", out start, out end));
                Assert.Equal(new[] { today.AddDays(-6), today.AddDays(1) }, new[] { start, end });
            }
            finally
            {
                // The culture is restored even when the assertion fails, since later code on this
                // thread reads it.
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.True(SelectResultsUtilities.GetDateRange("M:-1", out start, out end));
            Assert.Equal(new[] { month.AddMonths(-1), month }, new[] { start, end });
            // "Q:a2" is the second quarter of this year: April 1 up to July 1.
            Assert.True(SelectResultsUtilities.GetDateRange("Q:a2", out start, out end));
            Assert.Equal(new[] { new DateTime(today.Year, 4, 1), new DateTime(today.Year, 7, 1) }, new[] { start, end });
            // "Y:t" runs from January 1 up to tomorrow, so today is included.
            Assert.True(SelectResultsUtilities.GetDateRange("Y:t", out start, out end));
            Assert.Equal(new[] { new DateTime(today.Year, 1, 1), today.AddDays(1) }, new[] { start, end });
            // An unknown unit letter or a null code returns false rather than throwing.
            Assert.False(SelectResultsUtilities.GetDateRange("X:1", out start, out end));
            Assert.False(SelectResultsUtilities.GetDateRange(null, out start, out end));
        }
    }
}
