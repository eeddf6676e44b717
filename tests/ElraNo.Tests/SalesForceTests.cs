/*
 * Checks an SFDataSourceInfo in three ways. First, it is written into a data source profile as XML
 * and read back through DataSourceProfile.Factory with its username, password and security token
 * intact. Second, CanConnect and loginCheck sign in and move the binding to the server URL and
 * session that the login result gives. Third, BuildNodes gives one childless root node for a
 * signed-in source and throws when sign-in fails. Each test builds its sources through Source, so
 * they share no session.
 */
using System.Linq;
using System.Text;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.salesforce;
using Kailua.net.obteren.utils;
using ObterenReportsDrivers.SalesForce;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>Salesforce sources through the sign-in stand-in: keeping, signing in, the tree.</summary>
    public class SalesForceTests
    {
        /// <summary>
        /// Each call gives a new service binding and new credentials that differ only by username;
        /// the tests expect sign-in to be refused for an empty username.
        /// </summary>
        private static SFDataSourceInfo Source(string user) =>
            new SFDataSourceInfo(new SforceService(), new WrCredentials(user, "s3cret", "TOKEN42", WrCredentials.TOKEN_TYPE.EC2_TOKEN));

        [Fact]
        public void SourceKeptInProfileWithSecurityToken()
        {
            var sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb))
                new DataSourceProfile(Source("ann@example.com"), "crm", null).ToXml(w, null, false);
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            Assert.Equal("SFDataSourceInfo", doc.DocumentElement["vendor"].GetAttribute("full-type"));

            bool update = false;
            // The element written above is read back as a profile; update is passed by reference
            // but is not checked here.
            DataSourceProfile back = DataSourceProfile.Factory(doc.DocumentElement, null, 6, ref update, false, null, null, null);
            var kept = Assert.IsType<SFDataSourceInfo>(back.DataSourceInfo);
            Assert.Equal("crm", back.Name);
            Assert.Equal("ann@example.com", kept.Credentials.Username);
            Assert.Equal("s3cret", kept.Credentials.Password);
            Assert.Equal("TOKEN42", kept.securityToken);
        }

        [Fact]
        public void CanConnectSignsInOrReportsWhy()
        {
            SFDataSourceInfo info = Source("ann@example.com");
            // The URL before sign-in is kept so the test can check that the URL the login gives
            // starts with it.
            string service = info.binding.Url;
            Assert.True(info.CanConnect(null));
            Assert.Equal(info.lr.serverUrl, info.binding.Url);
            Assert.Equal(info.lr.sessionId, info.binding.SessionHeaderValue.sessionId);
            Assert.StartsWith(service, info.binding.Url);
            // loginCheck signs in only when no session is open yet
            SFDataSourceInfo fresh = Source("ann@example.com");
            fresh.loginCheck();
            Assert.Equal(fresh.lr.sessionId, fresh.binding.SessionHeaderValue.sessionId);

            SFDataSourceInfo bad = Source("");
            Assert.False(bad.CanConnect(null));
            Assert.Contains("INVALID_LOGIN", bad.Error.Message);
        }

        [Fact]
        public void BuildNodesGivesTheSignedInConnectionOrFails()
        {
            SFDataSourceInfo info = Source("ann@example.com");
            // BuildNodes signs in on its own, without a prior CanConnect, and keeps the root: the
            // second call below gives back the same instance.
            var root = Assert.IsType<SFBlankNode>(info.BuildNodes(null));
            Assert.True(info.HasBaseNode);
            Assert.Empty(root.Children);
            Assert.Equal("Salesforce : " + info.binding.Url, root.Text);
            Assert.Null(root.AncestorCollectionNode);
            Assert.Same(root, info.BuildNodes(null));

            SFDataSourceInfo bad = Source("");
            Assert.Throws<global::net.obteren.env.DataConnectionException>(() => bad.BuildNodes(null));
        }
    }
}
