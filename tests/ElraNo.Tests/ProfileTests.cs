/*
 * Saves data-source profiles and template variables the way a template's metadata holds them and
 * reads them back, both as document text and through a stream. It also covers a profile stored
 * globally in the registry and older profile layouts. Doc builds a DocGlobal with an XML file
 * source, an ADO source built from TestSettings and one template variable. AssertSame checks a
 * loaded copy against it, including that both sources can connect, so these tests need the
 * database named in TestSettings. The credentials mode is switched by reflection and put back
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using net.obteren.utils.ado.MySql;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.tools;
using ElraNo.net.obteren.arrow.utils;
using Kailua.net.obteren.utils;
using Xunit;
using TemplateVariable = net.obteren.api.csharp.TemplateVariable;
using TemplateVariableValue = net.obteren.api.csharp.TemplateVariableValue;

namespace ElraNo.Tests
{
    /// <summary>Data-source profiles and template variables kept in a template's metadata.</summary>
    public class ProfileTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string dir = TestSettings.NewFolder();

        private string XmlFile()
        {
            // Rewritten on every call with the same content, so repeated calls give the same path
            // and data.
            string path = Path.Combine(dir, "orders.xml");
            File.WriteAllText(path, "<root><order id='1'><customer>Ann</customer></order><order id='2'><customer>Bob</customer></order></root>");
            return path;
        }

        private DocGlobal Doc()
        {
            var doc = new DocGlobal();
            // Two profiles, orders and then sample; AssertSame relies on this order and on the
            // first being the .NET XML source.
            doc.AddDatasource(new DataSourceProfile(new DotNetXmlDataSourceInfo("Url=" + XmlFile(), XmlDataSourceInfo.SCHEMA.none, null), "orders", null));
            doc.AddDatasource(new DataSourceProfile(new AdoDataSourceInfo(new WrMySqlVendor(), "Server=" + TestSettings.Host + ";Database="
                + TestSettings.Database + ";Uid=" + TestSettings.User + ";Pwd=" + TestSettings.Password), "sample", null));
            doc.AddTemplateVar(new TemplateVar("Customer", "who", true, TemplateVariable.VAR_TYPE.VAR_STRING,
                new[] { new TemplateVarValue(TemplateVariableValue.VALUE_REFERENCE.LITERAL, "Bob") }, null, TemplateVariable.CAL_OFFSET.none, "Pick one"));
            return doc;
        }

        private static void AssertSame(DocGlobal doc)
        {
            Assert.Equal(new[] { "orders", "sample" }, doc.AllDataSources.Select(p => p.Name).ToArray());
            Assert.IsType<DotNetXmlDataSourceInfo>(doc.AllDataSources[0].DataSourceInfo);
            Assert.Equal(TestSettings.Database, ((AdoDataSourceInfo)doc.AllDataSources[1].DataSourceInfo).Database.Name);
            // CanConnect goes to the real sources, so the database in TestSettings must be
            // reachable.
            Assert.All(doc.AllDataSources, p => Assert.True(p.CanConnect));
            var v = doc.TemplateVars.Single();
            Assert.Equal("Customer", v.Name);
            Assert.Equal("Bob", v.DefaultValues.Single().Value);
            Assert.Equal("Pick one", v.Prompt);
        }

        [Fact]
        public void SaveProfileToDocThenLoadProfilesGivesBackProfilesAndVariables()
        {
            // The profile text is checked to start with '<'; LoadProfiles rebuilds the DocGlobal
            // from it, and LoadVariables reads only the variables from the same text.
            string text = DocumentDataBuffer.SaveProfileToDoc(Doc(), null);
            Assert.StartsWith("<", text);
            // A ref flag the loaders may set; its value is not checked here.
            bool update = false;
            DocGlobal back = DocumentDataBuffer.LoadProfiles(text, null, ref update, null, null, null);
            AssertSame(back);
            Assert.Equal("Customer", DocumentDataBuffer.LoadVariables(text).Single().Name);
        }

        [Fact]
        public void SaveProfileToDiskThenLoadProfileFromDisk()
        {
            var ms = new MemoryStream();
            DocumentDataBuffer.SaveProfileToDisk(Doc(), null, ms);
            // Rewinds the stream SaveProfileToDisk wrote to, so the loader reads from its start.
            ms.Position = 0;
            bool update = false;
            AssertSame(DocumentDataBuffer.LoadProfileFromDisk(ms, null, ref update, null));

            // a linked report file's password is encrypted when the credentials are
            var field = typeof(OptionsServer).GetField("datasourceCredentials", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object was = field.GetValue(null);
            // Sets the private field behind DatasourceCredentials directly, so no registry value
            // is written; the finally block restores it.
            field.SetValue(null, OptionsServer.DATASOURCE_CREDENTIALS.ENCRYPTED);
            try
            {
                DocGlobal doc = Doc();
                doc.RdlFiles.Add(new FileUtils.ConnectInfo("http://127.0.0.1/x.rdl", FileUtils.CONNECT_MODE.BASIC, "ann", "secret"));
                ms = new MemoryStream();
                DocumentDataBuffer.SaveProfileToDisk(doc, null, ms);
                // With ENCRYPTED, the password's plain text appears nowhere in the UTF-8 bytes,
                // yet loading gives it back unchanged.
                Assert.DoesNotContain("secret", Encoding.UTF8.GetString(ms.ToArray()));
                ms.Position = 0;
                Assert.Equal("secret", DocumentDataBuffer.LoadProfileFromDisk(ms, null, ref update, null).RdlFiles.Single().Password);
            }
            finally
            {
                field.SetValue(null, was);
            }
        }

        /// <summary>
        /// Each pass lengthens the description by one character, which changes the encoded length;
        /// the loop stops at the first text that does not end in '=', appends a trailer and expects
        /// the same profiles back.
        /// </summary>
        [Fact]
        public void TextAppendedAfterUnpaddedDataIsCutOff()
        {
            // find a document whose base64 text needs no '=' padding, so only the "Created" cut can end the data
            for (int len = 0; ; len++)
            {
                DocGlobal doc = Doc();
                doc.TemplateVars[0].Description = new string('x', len);
                string text = DocumentDataBuffer.SaveProfileToDoc(doc, null);
                // Padded text already ends at its '=' characters, which would prove nothing about
                // the cut, so those lengths are skipped.
                if (text.EndsWith("="))
                    continue;
                bool update = false;
                AssertSame(DocumentDataBuffer.LoadProfiles(text + " Created by someone", null, ref update, null, null, null));
                return;
            }
        }

        private static XmlElement Element(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void GlobalProfileIsReadFromTheRegistryAndAMissingOneIsSkipped()
        {
            var sb = new StringBuilder();
            // The declaration is omitted so the stored value is the bare profile element.
            using (var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
                Doc().AllDataSources[0].ToXml(w, null, false);
            const string keyName = @"Software\Obteren Studios\Auto Tag\GlobalData";
            // A GUID in the value name keeps it apart from existing global profiles.
            string valueName = "orders-" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(keyName))
                key.SetValue(valueName, sb.ToString());
            try
            {
                bool update = false;
                // A profile that names a global one as "[ name ]" is loaded from that registry
                // value and marked IsGlobal; "nosuch" has no value and is dropped, which is why
                // Single succeeds.
                var profiles = DataSourceProfileCollection.FromXml(Element("<bear><profiles><profile global-name='[ " + valueName + " ]'/>"
                    + "<profile global-name='[ nosuch ]'/></profiles></bear>"), dir, 6, ref update, null, null, null);
                DataSourceProfile prof = profiles.Single();
                Assert.True(prof.IsGlobal);
                Assert.Equal("orders", prof.Name);
                Assert.True(prof.CanConnect);
            }
            finally
            {
                // Deletes only the value this test added; false means no exception if it is
                // missing.
                using (var key = Registry.CurrentUser.CreateSubKey(keyName))
                    key.DeleteValue(valueName, false);
            }
        }

        /// <summary>
        /// Older layouts, read passing 4: vendor XML with an xml element gives an XML source with
        /// that url, vendor SQLSERVER with a jdbc element becomes an ADO source on
        /// System.Data.SqlClient, and vendor JDBC is rejected with ApplicationException.
        /// </summary>
        [Fact]
        public void OldDocumentsXmlAndSqlServerEntriesAreRead()
        {
            bool update = false;
            var xml = DataSourceProfile.ReadProfileFromXml(Element("<profile name='old' vendor='XML'><xml url='" + XmlFile() + "'/></profile>"),
                dir, 4, ref update, false, null, null);
            Assert.Equal("old", xml.Name);
            Assert.Equal(XmlFile(), ((XmlDataSourceInfo)xml.DataSourceInfo).Url);
            var sql = DataSourceProfile.ReadProfileFromXml(Element("<profile name='sql' vendor='SQLSERVER'><jdbc server='db1' database='sales'/></profile>"),
                dir, 4, ref update, false, null, null);
            var ado = (AdoDataSourceInfo)sql.DataSourceInfo;
            Assert.Equal("System.Data.SqlClient", ado.Vendor.ProviderClass);
            Assert.Contains("sales", ado.ConnectionString);
            Assert.Throws<ApplicationException>(() => DataSourceProfile.ReadProfileFromXml(Element("<profile vendor='JDBC'/>"), dir, 4, ref update, false, null, null));
        }
    }
}
