using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.mongodb;
using ElraNo.net.obteren.arrow.datasource.mongodb.utils;
using ElraNo.net.obteren.arrow.datasource.nodes;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>MongoDB sources against the replacement server in stubs/MongoServer: keeping, connecting, browsing, parsing queries.</summary>
    public class MongoDBTests
    {
        /// <summary>The replacement MongoDB server over data/mongodb/shop.json on a free port; stopped on dispose.</summary>
        private sealed class Server : IDisposable
        {
            private readonly Process process;
            public readonly int Port;

            public Server()
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MongoServer.exe");
                string args = "0 \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "mongodb", "shop.json") + "\"";
                bool mono = Type.GetType("Mono.Runtime") != null;
                process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
                {
                    UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, CreateNoWindow = true
                });
                string first = process.StandardOutput.ReadLine() ?? "";
                Assert.StartsWith("listening ", first);
                Port = int.Parse(first.Substring(10));
            }

            public string Url(string password = "elrano") => "mongodb://elrano:" + password + "@127.0.0.1:" + Port + "/shop";

            public void Dispose()
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(5000))
                    process.Kill();
                process.Dispose();
            }
        }

        private static BaseNode Child(BaseNode node, string text) => node.Children.Single(c => c.Text == text);

        [Fact]
        public void SourceKeptInProfileWithCredentialsMaskedAndWrittenApart()
        {
            var info = new MongoDBSourceInfo("mongodb://ann:s3cret@db.local:27018/shop");
            Assert.Equal("mongodb://ann:******@db.local:27018/shop", info.ConnectionStringSafe);
            Assert.Equal("db.local", info.Host);
            Assert.Equal("27018", info.CSH.Port);
            Assert.Equal("shop", info.Database);
            var noDatabase = new MongoDBSourceInfo("mongodb://db.local:27018");
            Assert.Equal(new[] { "db.local", "27018", "" }, new[] { noDatabase.Host, noDatabase.CSH.Port, noDatabase.Database });

            // a user name with no password keeps the connection string as it is
            var sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb))
                new DataSourceProfile(new MongoDBSourceInfo(new ConnectionStringHelper("db.local", "shop", "ann", "", "27018")), "orders", null).ToXml(w, null, false);
            Assert.Contains("connectionString=\"mongodb://db.local:27018/shop\"", sb.ToString());

            sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb))
                new DataSourceProfile(info, "orders", null).ToXml(w, null, false);
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            XmlElement vendor = doc.DocumentElement["vendor"];
            Assert.Equal("MongoDBSourceInfo", vendor.GetAttribute("full-type"));
            Assert.Equal("mongodb://" + ConnectionStringHelper.HAS_CREDS + "@db.local:27018/shop", vendor.GetAttribute("connectionString"));
            Assert.Equal("ann", vendor.GetAttribute("username"));

            bool update = false;
            DataSourceProfile back = DataSourceProfile.Factory(doc.DocumentElement, null, 6, ref update, false, null, null, null);
            var kept = Assert.IsType<MongoDBSourceInfo>(back.DataSourceInfo);
            Assert.Equal("orders", back.Name);
            Assert.Equal("mongodb://ann:s3cret@db.local:27018/shop", kept.ConnectionStringWithCreds);
            Assert.Equal("s3cret", kept.Credentials.Password);
            Assert.True(kept.HasBaseNode);
        }

        [Fact]
        public void CanConnectSignsInAndReportsWhyItCannot()
        {
            using (var server = new Server())
            {
                var info = new MongoDBSourceInfo(server.Url());
                Assert.True(info.CanConnect(null));
                Assert.Null(info.Error);

                var wrong = new MongoDBSourceInfo(server.Url("nope"));
                Assert.False(wrong.CanConnect(null));
                Assert.Contains("auth", wrong.Error.ToString(), StringComparison.OrdinalIgnoreCase);

                // a password with URL-reserved characters signs in, and again once kept in a profile and read back
                var reserved = new MongoDBSourceInfo(new ConnectionStringHelper("127.0.0.1", "shop", "ann", "p@ss:w/rd%", server.Port.ToString()));
                Assert.True(reserved.CanConnect(null));
                var sb = new StringBuilder();
                using (XmlWriter w = XmlWriter.Create(sb))
                    new DataSourceProfile(reserved, "", null).ToXml(w, null, false);
                var doc = new XmlDocument();
                doc.LoadXml(sb.ToString());
                bool update = false;
                var back = (MongoDBSourceInfo)DataSourceProfile.Factory(doc.DocumentElement, null, 6, ref update, false, null, null, null).DataSourceInfo;
                Assert.Equal("p@ss:w/rd%", back.Credentials.Password);
                Assert.True(back.CanConnect(null));
            }
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var none = new MongoDBSourceInfo("mongodb://elrano:elrano@127.0.0.1:" + port + "/shop?connectTimeoutMS=2000");
            Assert.False(none.CanConnect(null));
            Assert.Contains("Unable to connect", none.Error.Message);
        }

        [Fact]
        public void BuildNodesGivesDatabaseCollectionsAndFieldsOfTheFirstDocument()
        {
            using (var server = new Server())
            {
                var info = new MongoDBSourceInfo(server.Url());
                BaseNode root = info.BuildNodes(null);
                Assert.IsType<MongoDBConnectionNode>(root);
                BaseNode db = root.Children.Single();
                Assert.Equal("shop", db.Text);
                // system.users and system.indexes are left out; an empty collection has no fields
                Assert.Equal(new[] { "customers", "products", "returns" }, db.Children.Select(c => c.Text).OrderBy(t => t));
                Assert.Empty(Child(db, "returns").Children);

                BaseNode customers = Child(db, "customers");
                Assert.Equal("db.customers.find()", customers.Select);
                Assert.Equal(new[] { "_id", "name", "city", "since", "address", "orders", "tags" }, customers.Children.Select(c => c.Text));
                Assert.True(((MongoDBPropertyNode)Child(customers, "since")).IsDateTime);
                Assert.True(((MongoDBPropertyNode)Child(customers, "_id")).IsNumeric);

                var lat = (MongoDBPropertyNode)Child(Child(Child(customers, "address"), "geo"), "lat");
                Assert.Equal("address.geo.lat", lat.SelectProperty);
                Assert.Same(customers, lat.AncestorCollection);

                var orders = (MongoDBPropertyNode)Child(customers, "orders");
                Assert.True(orders.IsArray);
                Assert.Equal(new[] { "sku", "qty" }, orders.Children.Select(c => c.Text));
                Assert.Equal("orders : { $slice : 0 }", orders.Select);
                var tags = (MongoDBPropertyNode)Child(customers, "tags");
                Assert.True(tags.IsArray);
                Assert.Empty(tags.Children);
            }
        }

        [Fact]
        public void ParseGivesCollectionFieldsOrderAndFilter()
        {
            using (var server = new Server())
            {
                var root = (MongoDBBaseNode)new MongoDBSourceInfo(server.Url()).BuildNodes(null);
                MongoDBStatement st = MongoDBParser.Parse(root,
                    "db.customers.find({$query: {city: \"Oslo\", $or: [{name: \"Ada King\"}, {since: {$gt: 5}}]}, $orderby: {name: 1}}, {name: 1, city: 1, _id: 0}).sort({since: -1})");
                Assert.Equal("customers", st.Collection.Text);
                Assert.Equal(new[] { "name", "city" }, st.Selects.Select(s => s.Text));
                Assert.Equal(new[] { "name:1", "since:-1" }, st.OrderBys.Select(o => o.node.Text + ":" + o.order));

                Assert.True(st.Filter.IsAnd);
                var city = (MongoDBStatement.Operation)st.Filter.Operations[0];
                Assert.Equal("city", city.Property.Text);
                Assert.Equal("equal to", city.Op);
                Assert.Equal("\"Oslo\"", city.Value);
                var or = (MongoDBStatement.Comparison)st.Filter.Operations[1];
                Assert.False(or.IsAnd);
                Assert.Equal("\"Ada King\"", ((MongoDBStatement.Operation)or.Operations[0]).Value);
                var since = (MongoDBStatement.Operation)or.Operations[1];
                Assert.Equal("since", since.Property.Text);
                Assert.Equal("$gt", since.Op);
                Assert.Equal(5, ((MongoDB.Bson.BsonValue)since.Value).ToInt32());
                // an or-group first and a field after it: the field still has to hold
                st = MongoDBParser.Parse(root, "db.customers.find({$query: {$or: [{name: \"Ada King\"}, {city: \"Oslo\"}], since: {$gt: 5}}})");
                Assert.True(st.Filter.IsAnd);
                Assert.False(((MongoDBStatement.Comparison)st.Filter.Operations[0]).IsAnd);
                Assert.Equal("since", ((MongoDBStatement.Operation)st.Filter.Operations[1]).Property.Text);

                Assert.Throws<NotImplementedException>(() => MongoDBParser.Parse(root, "db.customers.mapReduce(function(){}, function(){})"));
            }
        }

        [Fact]
        public void ParseFindsFieldsInTheQueriedCollectionAndDownDottedNames()
        {
            using (var server = new Server())
            {
                var root = (MongoDBBaseNode)new MongoDBSourceInfo(server.Url()).BuildNodes(null);
                // customers has an _id too, and comes first
                MongoDBStatement st = MongoDBParser.Parse(root, "db.products.find({$query: {_id: \"B-7\"}}, {_id: 1, title: 1}).sort({_id: 1})");
                Assert.Same(st.Collection, st.Selects[0].AncestorCollection);
                Assert.Same(st.Collection, st.OrderBys[0].node.AncestorCollection);
                Assert.Same(st.Collection, ((MongoDBStatement.Operation)st.Filter.Operations[0]).Property.AncestorCollection);

                st = MongoDBParser.Parse(root, "db.customers.find({$query: {\"address.zip\": \"0154\"}}, {\"address.geo.lat\": 1}).sort({\"address.zip\": 1})");
                Assert.Equal("address.geo.lat", st.Selects.Single().SelectProperty);
                Assert.Equal("address.zip", st.OrderBys.Single().node.SelectProperty);
                Assert.Equal("address.zip", ((MongoDBStatement.Operation)st.Filter.Operations[0]).Property.SelectProperty);
            }
        }
    }
}
