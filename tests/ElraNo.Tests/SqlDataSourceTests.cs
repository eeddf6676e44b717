using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;
using Kailua.net.obteren.utils;
using net.obteren.utils.ado;
using net.obteren.utils.ado.MySql;
using net.obteren.utils.ado.PostgreSql;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>SQL data sources against this machine's MariaDB and PostgreSQL (sample schema of tests/sample.*.sql).</summary>
    public class SqlDataSourceTests
    {
        public static IEnumerable<object[]> Vendors => new[] { new object[] { "MySql" }, new object[] { "PostgreSql" } };

        private static WrVendor Vendor(string name) => name == "MySql" ? (WrVendor)new WrMySqlVendor() : new WrPostgreSqlVendor();

        private static AdoDataSourceInfo Source(string vendor, string password = null, string database = null)
            => new AdoDataSourceInfo(Vendor(vendor), null, TestSettings.Host, database ?? TestSettings.Database,
                new WrCredentials(TestSettings.User, password ?? TestSettings.Password));

        [Theory, MemberData(nameof(Vendors))]
        public void Smoke(string vendor)
        {
            var ds = Source(vendor);
            Assert.True(ds.CanConnect(null), ds.Error?.ToString());
            var root = (DatabaseNode)ds.BuildNodes(null);
            Assert.Equal(new[] { "customers", "orders" }, root.Tables.Children.Select(n => n.Text).OrderBy(s => s).ToArray());
        }
    }
}
