using System;
using System.IO;
using System.Linq;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.mongodb;
using ElraNo.net.obteren.arrow.datasource.odata;
using ElraNo.net.obteren.arrow.datasource.salesforce;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.datasource.xml.saxon;
using ElraNo.net.obteren.arrow.generatecode.languages;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.test;
using ElraNo.net.obteren.arrow.tools;
using Kailua.net.obteren.utils;
using net.obteren.api.csharp;
using Xunit;
using Xunit.Abstractions;

namespace ElraNo.Tests
{
    public class CodeGenerationTests
    {
        private readonly ITestOutputHelper output;
        public CodeGenerationTests(ITestOutputHelper output) { this.output = output; }

        private static MockDocumentInfo Doc(string dir)
        {
            string xml = Path.Combine(dir, "orders.xml");
            File.WriteAllText(xml, "<orders><order id=\"1\"/></orders>");
            string json = Path.Combine(dir, "orders.json");
            File.WriteAllText(json, "{\"orders\":[{\"id\":1}]}");
            var doc = new DocGlobal();
            doc.AddDatasource(new DataSourceProfile(new AdoDataSourceInfo(new global::net.obteren.utils.ado.MySql.WrMySqlVendor(),
                $"Server={TestSettings.Host};Database={TestSettings.Database};User ID={TestSettings.User};Password={TestSettings.Password}"), "Sql", ""));
            doc.AddDatasource(new DataSourceProfile(new DotNetXmlDataSourceInfo(xml, XmlDataSourceInfo.SCHEMA.none, null), "Xml", ""));
            doc.AddDatasource(new DataSourceProfile(new SaxonDataSourceInfo(xml, XmlDataSourceInfo.SCHEMA.none, null), "Xml2", ""));
            doc.AddDatasource(new DataSourceProfile(new JsonDataSourceInfo("Url=" + json + ";"), "Json", ""));
            doc.AddDatasource(new DataSourceProfile(new ODataSourceInfo("http://127.0.0.1:9/odata", new WrCredentials("ann", "secret")), "OData", ""));
            doc.AddDatasource(new DataSourceProfile(new SFDataSourceInfo(new ObterenReportsDrivers.SalesForce.SforceService(), new WrCredentials("sf", "pw")), "Sales", ""));
            doc.AddTemplateVar(new TemplateVar("City", "", false, TemplateVariable.VAR_TYPE.VAR_STRING,
                new[] { new TemplateVarValue(TemplateVariableValue.VALUE_REFERENCE.VALUE, "Say \"hi\" \\ there") }, null, TemplateVariable.CAL_OFFSET.none, ""));
            doc.AddTemplateVar(new TemplateVar("When", "", false, TemplateVariable.VAR_TYPE.VAR_DATE, null, null, TemplateVariable.CAL_OFFSET.none, ""));
            return new MockDocumentInfo(doc) { TemplateFileName = Path.Combine(dir, "Orders \"Q1\".docx") };
        }

        [Fact]
        public void Dump()
        {
            var doc = Doc(TestSettings.NewFolder());
            foreach (var lang in GeneratedLanguages.Languages)
            {
                output.WriteLine("######## " + lang.Name() + " REST");
                try { output.WriteLine(lang.RestFulEngineCodeGenerator().GenerateCode(doc)); } catch (Exception e) { output.WriteLine(e.ToString()); }
                output.WriteLine("######## " + lang.Name() + " ENGINE");
                try { output.WriteLine(lang.EngineCodeGenerator().GenerateCode(doc)); } catch (Exception e) { output.WriteLine(e.ToString()); }
            }
        }
    }
}
