using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.odata;
using ElraNo.net.obteren.arrow.datasource.odata.utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>OData sources (v1-3 and v4) against the replacement service in stubs/ODataService: keeping, connecting, browsing $metadata, parsing queries.</summary>
    public class ODataTests
    {
        /// <summary>The replacement OData service, serving data/odata/shop.json under the metadata of the version asked for; stopped on dispose.</summary>
        private sealed class Service : IDisposable
        {
            private readonly Process process;
            public readonly string Url;

            public Service(int version)
            {
                int port = FreePort();
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "odata");
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ODataService.exe");
                string args = port + " \"" + Path.Combine(dir, version == 4 ? "shop-v4.xml" : "shop-v3.xml") + "\" \"" + Path.Combine(dir, "shop.json") + "\"";
                bool mono = Type.GetType("Mono.Runtime") != null;
                process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
                {
                    UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, CreateNoWindow = true
                });
                string first = process.StandardOutput.ReadLine();
                Assert.StartsWith("listening", first);
                Url = "http://127.0.0.1:" + port + "/";
            }

            public void Dispose()
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(5000))
                    process.Kill();
                process.Dispose();
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static BaseNode Child(BaseNode node, string text) => node.Children.Single(c => c.Text == text);

        // ---- the job, for each protocol: keep, connect, browse $metadata, read data, parse a query ----

        [Fact]
        public void ODataV3_KeptConnectedBrowsedAndParsed() => Job(3);

        [Fact]
        public void ODataV4_KeptConnectedBrowsedAndParsed() => Job(4);

        private static void Job(int version)
        {
            using (var service = new Service(version))
            {
                var info = new ODataSourceInfo("Url=" + service.Url + ";Version=" + version + ";Username=ann;Password=secret;");

                // kept: ToXml, then the factory's FromXml
                var sb = new StringBuilder();
                using (XmlWriter w = XmlWriter.Create(sb))
                {
                    w.WriteStartElement("datasource");
                    info.ToXml(w, null, false);
                    w.WriteEndElement();
                }
                var doc = new XmlDocument();
                doc.LoadXml(sb.ToString());
                var back = (ODataSourceInfo)new ODataProviderFactory().CreateDatasourceFromXml(doc.DocumentElement, null);
                Assert.Equal(service.Url, back.Url);
                Assert.Equal(version, back.Version);
                Assert.Equal("ann", back.Credentials.Username);
                Assert.Equal("secret", back.Credentials.Password);

                Assert.True(info.CanConnect(null), info.Error?.ToString());

                // browse: service / container / entity sets / properties and navigation links
                var service0 = (ODataServiceNode)info.BuildNodes(null);
                Assert.Equal("ODATA : ", service0.Text.Substring(0, 8));
                BaseNode container = service0.Children.Single();
                Assert.Equal("ShopContainer", container.Text);
                Assert.Equal(new[] { "Customers", "Orders" }, container.Children.Select(c => c.Text));
                BaseNode customers = Child(container, "Customers");
                Assert.Equal("Customers", customers.Select);
                Assert.Equal(new[] { "ID", "Name", "Age", "Address", "Orders" }, customers.Children.Select(c => c.Text));
                Assert.Equal("Customers?$select=Name&$top=1", Child(customers, "Name").Select);
                Assert.True(Child(customers, "Address").IsComplexType);
                var orders = (ODataPropertyNodeBase)Child(customers, "Orders");
                Assert.Equal("Customers?$expand=Orders&$select=Orders", orders.Select);

                // a navigation link opened: its properties hang under the node that holds them
                BaseNode opened = orders.InstantiateComplexType(orders);
                Assert.Equal(new[] { "ID", "Amount", "Customer" }, opened.Children.Select(c => c.Text));
                foreach (BaseNode child in opened.Children)
                    Assert.Same(opened, child.Parent);

                // the engine's data source reads entries and counts from the service
                var engine = info.EngineDataSource.Datasource;
                var rows = engine.selectRows(null, "Customers?$filter=Age gt 30 and startswith(Name,'A')&$select=Name&$orderby=Name desc", null).Cast<JObject>().ToList();
                Assert.Equal(new[] { "Ann", "Alf" }, rows.Select(r => (string)r["Name"]));
                Assert.Null(rows[0]["Age"]);
                Assert.Equal(3L, ((JValue)engine.selectRows(null, "Customers/$count", null).Single()).Value);

                // a query parsed against the model
                string query = "Customers?$select=Name,Age&$filter=Age gt 30 and startswith(Name,'A')&$orderby=Name";
                ODataStatement stmt = version == 4
                    ? ODataParserV4.Parse((Microsoft.OData.Edm.IEdmModel)service0.Model, query, info)
                    : ODataParserV123.Parse((Microsoft.Data.Edm.IEdmModel)service0.Model, query, info);
                Assert.Equal("Customers", stmt.Resource.Text);
                Assert.Equal(new[] { "Name", "Age" }, stmt.Selects.Select(p => p.Text));
                Assert.Equal("Name", stmt.OrderBys.Single().Text);
                // the filter is one bracketed "and" of a comparison and a function
                var where = (ODataStatement.Comparison)stmt.Filter.Operations.Single();
                Assert.True(where.IsAnd);
                var age = (ODataStatement.Operation)where.Operations[0];
                Assert.Equal("Age", age.Property.Text);
                Assert.Equal("gt", age.Op);
                Assert.Equal("30", age.Value);
                var starts = (ODataStatement.Operation)where.Operations[1];
                Assert.True(starts.IsFunction);
                Assert.Equal("startswith", starts.Function.Name);
                Assert.Equal("Name", starts.Function.Property.Text);
                Assert.Equal("A", starts.Function.Value);

                // "and" binds before "or" when the filter does not bracket them
                query = "Customers?$filter=Age gt 30 and Age lt 50 or Age lt 5 and Age gt 1";
                stmt = version == 4
                    ? ODataParserV4.Parse((Microsoft.OData.Edm.IEdmModel)service0.Model, query, info)
                    : ODataParserV123.Parse((Microsoft.Data.Edm.IEdmModel)service0.Model, query, info);
                where = (ODataStatement.Comparison)stmt.Filter.Operations.Single();
                Assert.False(where.IsAnd);
                Assert.All(where.Operations, op => Assert.True(((ODataStatement.Comparison)op).IsAnd));
                Assert.Equal(new[] { "30", "50", "5", "1" }, where.Operations.SelectMany(op => ((ODataStatement.Comparison)op).Operations).Select(op => ((ODataStatement.Operation)op).Value));
            }
        }

        // ---- a property of a complex type: opened, and a filter on one of its properties ----

        [Fact]
        public void ODataV3_ComplexPropertyOpenedAndFiltered() => ComplexProperty(3);

        [Fact]
        public void ODataV4_ComplexPropertyOpenedAndFiltered() => ComplexProperty(4);

        private static void ComplexProperty(int version)
        {
            using (var service = new Service(version))
            {
                var info = new ODataSourceInfo("Url=" + service.Url + ";Version=" + version + ";");
                var service0 = (ODataServiceNode)info.BuildNodes(null);
                var address = (ODataPropertyNodeBase)Child(Child(service0.Children.Single(), "Customers"), "Address");
                BaseNode opened = address.InstantiateComplexType(address);
                Assert.Equal(new[] { "City", "Zip" }, opened.Children.Select(c => c.Text));
                foreach (BaseNode child in opened.Children)
                    Assert.Same(opened, child.Parent);

                string query = "Customers?$filter=Address/City eq 'Oslo'";
                ODataStatement stmt = version == 4
                    ? ODataParserV4.Parse((Microsoft.OData.Edm.IEdmModel)service0.Model, query, info)
                    : ODataParserV123.Parse((Microsoft.Data.Edm.IEdmModel)service0.Model, query, info);
                var city = (ODataStatement.Operation)stmt.Filter.Operations.Single();
                Assert.Equal("Customers/Address/City", city.Property.SelectProperty);
                Assert.Equal("Oslo", city.Value);
            }
        }

        // ---- a service that isn't there ----

        [Fact]
        public void CanConnect_NoService_FalseWithReason()
        {
            var info = new ODataSourceInfo("Url=http://127.0.0.1:" + FreePort() + "/;Version=4;");
            Assert.False(info.CanConnect(null));
            Assert.IsType<global::net.obteren.env.DataConnectionException>(info.Error);
            Assert.IsType<WebException>(info.Error.InnerException);
        }

        // ---- credentials kept encrypted: written once, read back ----

        [Fact]
        public void KeptWithEncryptedCredentials()
        {
            System.Reflection.FieldInfo field = typeof(ElraNo.net.obteren.arrow.utils.OptionsServer).GetField("datasourceCredentials", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object earlier = field.GetValue(null);
            field.SetValue(null, ElraNo.net.obteren.arrow.utils.OptionsServer.DATASOURCE_CREDENTIALS.ENCRYPTED);
            try
            {
                var info = new ODataSourceInfo("Url=http://127.0.0.1/;Version=4;Username=ann;Password=secret;");
                var sb = new StringBuilder();
                using (XmlWriter w = XmlWriter.Create(sb))
                {
                    w.WriteStartElement("datasource");
                    info.ToXml(w, null, false);
                    w.WriteEndElement();
                }
                Assert.DoesNotContain("secret", sb.ToString());
                var doc = new XmlDocument();
                doc.LoadXml(sb.ToString());
                var back = (ODataSourceInfo)new ODataProviderFactory().CreateDatasourceFromXml(doc.DocumentElement, null);
                Assert.Equal("ann", back.Credentials.Username);
                Assert.Equal("secret", back.Credentials.Password);
            }
            finally
            {
                field.SetValue(null, earlier);
            }
        }

        // ---- the selects the designer builds ----

        [Fact]
        public void SelectTopNAndCount()
        {
            var info = new ODataSourceInfo("Url=http://127.0.0.1/;");
            Assert.Equal("Customers?$top=5", info.SelectTopN("Customers", 5));
            Assert.Equal("Customers?$select=Name&$top=5", info.SelectTopN("Customers?$select=Name", 5));
            Assert.Equal("Customers?$top=2", info.SelectTopN("Customers?$top=2", 5));
            var var = new ElraNo.net.obteren.arrow.schedule.TemplateVar { Name = "Id", Dataset = new ObterenInterfaces.net.obteren.datasource.DatasetBase { Select = "Customers" } };
            Assert.Equal("Customers/$count", info.SelectCount(var));
            var.Dataset.Select = "Customers?$filter=Age gt 5";
            Assert.Equal("Customers/$count?$filter=Age gt 5", info.SelectCount(var));
        }

        [Fact]
        public void SelectItem_FiltersOnTheSelectedProperty()
        {
            var info = new ODataSourceInfo("Url=http://127.0.0.1/;");
            var var = new ElraNo.net.obteren.arrow.schedule.TemplateVar { Name = "Id", Dataset = new ObterenInterfaces.net.obteren.datasource.DatasetBase { Select = "Customers?$select=ID&$top=5" } };
            Assert.Equal("Customers?$filter=(ID eq ${Id})", info.SelectItem(var));
        }
    }
}
