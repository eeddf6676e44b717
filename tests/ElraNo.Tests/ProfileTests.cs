using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.tools;
using Xunit;
using TemplateVariable = net.obteren.api.csharp.TemplateVariable;
using TemplateVariableValue = net.obteren.api.csharp.TemplateVariableValue;

namespace ElraNo.Tests
{
    /// <summary>Data-source profiles and template variables kept in a template's metadata.</summary>
    public class ProfileTests
    {
        private readonly string dir = TestSettings.NewFolder();

        private string XmlFile()
        {
            string path = Path.Combine(dir, "orders.xml");
            File.WriteAllText(path, "<root><order id='1'><customer>Ann</customer></order><order id='2'><customer>Bob</customer></order></root>");
            return path;
        }

        private DocGlobal Doc()
        {
            var doc = new DocGlobal();
            doc.AddDatasource(new DataSourceProfile(new DotNetXmlDataSourceInfo("Url=" + XmlFile(), XmlDataSourceInfo.SCHEMA.none, null), "orders", null));
            doc.AddTemplateVar(new TemplateVar("Customer", "who", true, TemplateVariable.VAR_TYPE.VAR_STRING,
                new[] { new TemplateVarValue(TemplateVariableValue.VALUE_REFERENCE.LITERAL, "Bob") }, null, TemplateVariable.CAL_OFFSET.none, "Pick one"));
            return doc;
        }

        private static void AssertSame(DocGlobal doc)
        {
            var prof = doc.AllDataSources.Single();
            Assert.Equal("orders", prof.Name);
            Assert.IsType<DotNetXmlDataSourceInfo>(prof.DataSourceInfo);
            Assert.True(prof.CanConnect);
            var v = doc.TemplateVars.Single();
            Assert.Equal("Customer", v.Name);
            Assert.Equal("Bob", v.DefaultValues.Single().Value);
            Assert.Equal("Pick one", v.Prompt);
        }

        [Fact]
        public void SaveProfileToDocThenLoadProfilesGivesBackProfilesAndVariables()
        {
            string text = DocumentDataBuffer.SaveProfileToDoc(Doc(), null);
            Assert.StartsWith("<", text);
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
            ms.Position = 0;
            bool update = false;
            AssertSame(DocumentDataBuffer.LoadProfileFromDisk(ms, null, ref update, null));
        }
    }
}
