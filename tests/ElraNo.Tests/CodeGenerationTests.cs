/*
 * Tests the code generators in GeneratedLanguages against one sample template. Doc builds a
 * DocGlobal with six sources and two variables and wraps it in a MockDocumentInfo, and Lang picks
 * a generator by its Name. Each test asserts exact snippets of the generated text, checking how
 * each language escapes quotes and backslashes and which sources it reports as unsupported. C#
 * output is also compiled with CodeDom through Compile: the REST client against the CSharpClient
 * stub, and the engine program against Engine.dll beside the test assembly. Python output is
 * byte-compiled with python3 when that can be started.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.mongodb;
using ElraNo.net.obteren.arrow.datasource.mongodb.utils;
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

namespace ElraNo.Tests
{
    /// <summary>The code written for a template: a REST client in each language, an engine program in C#, Java and VB.</summary>
    public class CodeGenerationTests
    {
        /// <summary>
        /// The connection string is expected verbatim in the C#, VB, Python, PHP and Ruby outputs,
        /// so changing it changes those expected snippets; the Java test instead expects it
        /// rewritten into a JDBC driver, URL, user and password.
        /// </summary>
        private const string SqlConn = "Server=127.0.0.1;Database=elrano_sample;User ID=elrano;Password=elrano";

        /// <summary>A template with SQL, XML (XPath 1.0 and 2.0), JSON, OData and Salesforce sources, a string variable
        /// whose default holds a quote and a backslash, and a date variable without a default.</summary>
        private static MockDocumentInfo Doc(string dir, params DataSourceProfile[] more)
        {
            // The order of AddDatasource calls matters: the Python test expects report.process to
            // list the sources in this order, and any profiles passed in more come after these
            // six.
            var doc = new DocGlobal();
            doc.AddDatasource(new DataSourceProfile(new AdoDataSourceInfo(new global::net.obteren.utils.ado.MySql.WrMySqlVendor(), SqlConn), "Sql", ""));
            doc.AddDatasource(new DataSourceProfile(new DotNetXmlDataSourceInfo(@"C:\data\orders.xml", XmlDataSourceInfo.SCHEMA.none, null), "Xml", ""));
            doc.AddDatasource(new DataSourceProfile(new SaxonDataSourceInfo(@"C:\data\orders.xml", XmlDataSourceInfo.SCHEMA.none, null), "Xml2", ""));
            doc.AddDatasource(new DataSourceProfile(new JsonDataSourceInfo(@"Url=C:\data\orders.json;"), "Json", ""));
            doc.AddDatasource(new DataSourceProfile(new ODataSourceInfo("http://127.0.0.1:9/odata", new WrCredentials("ann", "secret")), "OData", ""));
            doc.AddDatasource(new DataSourceProfile(new SFDataSourceInfo(new ObterenReportsDrivers.SalesForce.SforceService(), new WrCredentials("sf", "pw")), "Sales", ""));
            foreach (var profile in more)
                doc.AddDatasource(profile);
            doc.AddTemplateVar(new TemplateVar("City", "", false, TemplateVariable.VAR_TYPE.VAR_STRING,
                new[] { new TemplateVarValue(TemplateVariableValue.VALUE_REFERENCE.LITERAL, "Say \"hi\" \\o/") }, null, TemplateVariable.CAL_OFFSET.none, ""));
            // With no default value the date variable is written as the current time: DateTime.Now
            // in C#, new Date() in Java.
            doc.AddTemplateVar(new TemplateVar("When", "", false, TemplateVariable.VAR_TYPE.VAR_DATE, null, null, TemplateVariable.CAL_OFFSET.none, ""));
            // TemplateFileName is set inside the test folder because the C# engine program embeds
            // this full path in a verbatim string, which the engine test asserts.
            return new MockDocumentInfo(doc) { TemplateFileName = Path.Combine(dir, "Orders.docx") };
        }

        /// <summary>
        /// Single throws if no language or more than one has this name, so a renamed or duplicated
        /// generator fails here rather than in an assertion.
        /// </summary>
        private static IGeneratorLanguage Lang(string name) => GeneratedLanguages.Languages.Single(l => l.Name() == name);

        /// <summary>
        /// Builds a fresh document in a new folder on each call; used by tests that only inspect
        /// the text and never compile it.
        /// </summary>
        private static string Rest(string language) => Lang(language).RestFulEngineCodeGenerator().GenerateCode(Doc(TestSettings.NewFolder()));

        /// <summary>Compile C# source with CodeDom (mcs under Mono); the errors, empty if it compiled.</summary>
        private static string Compile(string dir, string[] sources, params string[] references)
        {
            using (var provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                // The executable is written into dir, so callers that compile twice pass separate
                // folders; extra references such as Engine.dll are appended after the two
                // framework assemblies.
                var options = new CompilerParameters(new[] { "System.dll", "System.Core.dll" }.Concat(references).ToArray(), Path.Combine(dir, "MyReport.exe"))
                    { GenerateExecutable = true };
                CompilerResults results = provider.CompileAssemblyFromSource(options, sources);
                // Warnings are dropped, so an empty string means the source compiled; errors are
                // joined by newlines so a failed Assert.Equal shows all of them.
                return string.Join("\n", results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning));
            }
        }

        /// <summary>The REST client as the C# template declares it (namespace ReportClient), to compile the written client against.</summary>
        private const string CSharpClient = @"namespace ReportClient {
  using System.IO; using System.Collections.Generic;
  public class TemplateVariable { public string Name; public object Value; }
  public class DataSource { public List<TemplateVariable> Variables; }
  public class AdoDataSource : DataSource { public AdoDataSource(string provider, string connectionString) { } }
  public class XmlDataSource : DataSource { public XmlDataSource(Stream xml) { } }
  public class SaxonDataSource : DataSource { public SaxonDataSource(Stream xml) { } }
  public class JsonDataSource : DataSource { public JsonDataSource(string connectionString) { } }
  public class ReportPdf { public ReportPdf(System.Uri uri, Stream template, Stream output) { } public void Process(IDictionary<string, DataSource> sources) { } }
}";

        [Fact]
        public void CSharpRestClient_CompilesWithEscapedPathsAndTypedVariables()
        {
            string dir = TestSettings.NewFolder();
            string code = Lang("C#").RestFulEngineCodeGenerator().GenerateCode(Doc(dir));

            // The REST client writes the path as a regular C# literal, so each backslash is
            // doubled in the output, and doubled again by this test's own escaping.
            Assert.Contains("dataSources.Add(\"Xml\",new XmlDataSource(File.OpenRead(\"C:\\\\data\\\\orders.xml\")));", code);
            // An OData source gets a comment in place of a dataSources.Add line.
            Assert.Contains("// OData is not supported", code);
            Assert.Contains("Value = \"Say \\\"hi\\\" \\\\o/\"}", code);
            Assert.Contains("Value = DateTime.Now}", code);
            // The client is compiled together with the stub, so every generated constructor call
            // and Variables initializer must match the stub's constructors and fields.
            Assert.Equal("", Compile(dir, new[] { code, CSharpClient }));
        }

        [Fact]
        public void CSharpEngineProgram_CompilesAgainstTheEngine()
        {
            string dir = TestSettings.NewFolder();
            string code = Lang("C#").EngineCodeGenerator().GenerateCode(Doc(dir));

            // Unlike the REST client, the engine program uses verbatim @"..." strings, so the
            // template path and connection string appear with their backslashes unescaped.
            Assert.Contains("File.OpenRead(@\"" + Path.Combine(dir, "Orders.docx") + "\")", code);
            Assert.Contains("using (AdoDataSourceImpl Sql = new AdoDataSourceImpl(\"MySql.Data.MySqlClient\", @\"" + SqlConn + "\")) {", code);
            // The Salesforce credentials are written as verbatim literals, followed by an empty
            // string and true.
            Assert.Contains("using (SFDataSourceImpl Sales = new SFDataSourceImpl(@\"sf\", @\"pw\",\"\", true)) {", code);
            Assert.Contains("mapVariables.Add(\"City\", \"Say \\\"hi\\\" \\\\o/\");", code);
            string engine = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Engine.dll");
            // Engine.dll is taken from the test run's base directory, so it must be copied beside
            // the test assembly for this compile to succeed.
            Assert.Equal("", Compile(dir, new[] { code }, engine));

            // a template without sources or variables: the program says where they go, and still compiles
            string empty = Lang("C#").EngineCodeGenerator().GenerateCode(new MockDocumentInfo(new DocGlobal()) { TemplateFileName = Path.Combine(dir, "Empty.docx") });
            // With no sources or variables the program still gets placeholder comments showing the
            // calls to add.
            Assert.Contains("// add variables here using: mapVariables.Add(\"key\", value);", empty);
            Assert.Contains("// process datasources here using: myReport.ProcessData(dataSources);", empty);
            // A new folder keeps this compile from writing over the MyReport.exe from the first
            // compile.
            Assert.Equal("", Compile(TestSettings.NewFolder(), new[] { empty }, engine));
        }

        [Fact]
        public void JavaProgram_EscapesStringsTheJavaWay()
        {
            var doc = Doc(TestSettings.NewFolder());
            string code = Lang("Java").EngineCodeGenerator().GenerateCode(doc);

            // For Java the REST and engine generators must produce identical text.
            Assert.Equal(code, Lang("Java").RestFulEngineCodeGenerator().GenerateCode(doc));
            // The ADO connection string is broken into a JDBC driver class, a jdbc:mysql URL, and
            // separate user and password arguments.
            Assert.Contains("DataSourceProvider Sql = new JdbcDataSource(\"com.mysql.jdbc.Driver\", \"jdbc:mysql://127.0.0.1/elrano_sample\", \"elrano\", \"elrano\");", code);
            // The XML source is passed as a Url= connection string, with its backslashes doubled
            // by Java string escaping.
            Assert.Contains("DataSourceProvider Xml = new Dom4jDataSource(\"Url=C:\\\\data\\\\orders.xml;\", null);", code);
            Assert.Contains("mapVariables.put(\"City\", \"Say \\\"hi\\\" \\\\o/\");", code);
            Assert.Contains("mapVariables.put(\"When\", new Date());", code);
            Assert.Contains("Sales.close();", code);
            // For every new XxxDataSource( in the code, the class name must also appear after a
            // dot and before a semicolon, as in an import line.
            foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(code, @"new (\w+DataSource)\("))
                Assert.Contains("." + m.Groups[1].Value + ";", code); // each source class written is imported
        }

        [Fact]
        public void VisualBasic_KeepsBackslashesAndDoublesQuotes()
        {
            var doc = Doc(TestSettings.NewFolder());
            string rest = Lang("VB.NET").RestFulEngineCodeGenerator().GenerateCode(doc);
            string engine = Lang("VB.NET").EngineCodeGenerator().GenerateCode(doc);

            // VB strings have no backslash escapes, so the connection string and paths appear
            // exactly as given.
            Assert.Contains("dataSources.Add(\"Sql\",New AdoDataSource(\"MySql.Data.MySqlClient\",\"" + SqlConn + "\"))", rest);
            Assert.Contains("dataSources.Add(\"Xml2\",New SaxonDataSource(File.OpenRead(\"C:\\data\\orders.xml\")))", rest);
            Assert.Contains("' JSON is not supported", rest);
            // The XML engine source takes the connection string and a Nothing cast to String for
            // the empty schema argument.
            Assert.Contains("Using Xml = New XmlDataSourceImpl(\"Url=C:\\data\\orders.xml;\", DirectCast(Nothing, String))", engine);
            // VB escapes the quote by doubling it and leaves the backslash alone.
            Assert.Contains("mapVariables.Add(\"City\", \"Say \"\"hi\"\" \\o/\")", engine);
            Assert.Contains("End Using", engine);
        }

        [Fact]
        public void PythonRestClient_ListsEachSource()
        {
            string code = Rest("Python");

            // The Python client puts each constructor argument on its own line.
            Assert.Contains("SqlDataSource = AdoDataSource(\n\"Sql\",\n\"MySql.Data.MySqlClient\",\n\"" + SqlConn + "\"\n)", code);
            Assert.Contains("with open(\"C:\\\\data\\\\orders.xml\", 'rb') as xml_fileXml:", code);
            // OData is supported in Python: the URL, a "3" argument, then user and password,
            // ending with a trailing comma.
            Assert.Contains("ODataDataSource(\n\"OData\",\n\"http://127.0.0.1:9/odata\",\n\"3\",\n\"ann\",\n\"secret\",\n)", code);
            // Salesforce sources get a comment instead of code in the Python client.
            Assert.Contains("# Sales Force is not support by the Python Rest Client", code);
            Assert.Contains("report.process([SqlDataSource, ", code);
            // The XML file is read inside a with block indented four spaces, and the data source
            // is built after the block ends.
            Assert.Contains("xml_fileXml:\n    xml_dataXml = xml_fileXml.read()\nXmlDataSource = XmlDataSource(", code);
            // report.process lists the five supported sources in the order Doc added them, each
            // followed by ", ", so the Salesforce source is left out and the list ends with a
            // separator.
            Assert.Contains("report.process([SqlDataSource, XmlDataSource, Xml2DataSource, JsonDataSource, ODataDataSource, ])", code);
            string file = Path.Combine(TestSettings.NewFolder(), "MyReport.py");
            File.WriteAllText(file, code);
            // If python3 can't be started, Process.Start throws Win32Exception, which is caught
            // below, and the test passes without the syntax check.
            try
            {
                // py_compile only checks that the file parses; standard error is read to the end
                // before WaitForExit so a full pipe can't stall the process.
                using (var python = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("python3", "-m py_compile \"" + file + "\"") { UseShellExecute = false, RedirectStandardError = true }))
                {
                    string errors = python.StandardError.ReadToEnd();
                    python.WaitForExit();
                    Assert.True(python.ExitCode == 0, errors);
                }
            }
            catch (System.ComponentModel.Win32Exception) { } // no python3 on this machine
        }

        [Fact]
        public void PhpRestClient_FillsTheDataSourceArray()
        {
            string code = Rest("PHP");

            Assert.Contains("$dataSources[\"Sql\"] = AdoDataSource::newInstance(\"MySql.Data.MySqlClient\",\"" + SqlConn + "\");", code);
            // PHP reads the XML through readFromFile, with the path's backslashes doubled.
            Assert.Contains("$dataSources[\"Xml2\"] = SaxonDataSource::newInstance(readFromFile(\"C:\\\\data\\\\orders.xml\"));", code);
            Assert.Contains("// JSON is not supported", code);
        }

        [Fact]
        public void RubyRestClient_FillsTheDataSourceHash()
        {
            string code = Rest("Ruby");

            Assert.Contains("dataSources[\"Sql\"] = AdoDataSource.new(\"MySql.Data.MySqlClient\",\"" + SqlConn + "\")", code);
            // Ruby puts the path in single quotes, so the backslashes are kept single.
            Assert.Contains("dataSources[\"Xml\"] = XmlDataSource.new(File.open('C:\\data\\orders.xml', 'rb'))", code);
            Assert.Contains("# JSON is not supported", code);
        }

        [Fact]
        public void TypeScriptRestClient_QuotesEachValueOnce()
        {
            string code = Rest("TypeScript");

            // The TypeScript JSON source takes only the path from the Url= connection string,
            // without the key or the trailing semicolon.
            Assert.Contains("report.Datasources[\"Json\"] = new json.JsonDataSource(\"C:\\\\data\\\\orders.json\");", code);
            // Template variables are attached to the Sql source's Variables list.
            Assert.Contains("report.Datasources[\"Sql\"].Variables = [", code);
            Assert.Contains("new Variable.TemplateVariable(\"City\", \"Say \\\"hi\\\" \\\\o/\"),", code);
        }

        [Fact]
        public void UnsupportedSourcesAndLanguages_GiveTheCodesOwnMessage()
        {
            // A MongoDB source appended after the six fixed ones.
            var mongo = new DataSourceProfile(new MongoDBSourceInfo(new ConnectionStringHelper("127.0.0.1", "shop", null, null, "27017")), "Shop", "");
            var doc = Doc(TestSettings.NewFolder(), mongo);

            // REST clients skip the MongoDB source with a comment, but the C# engine generator
            // throws NotSupportedException, and its message is checked exactly.
            Assert.Contains("// MongoDB is not supported", Lang("C#").RestFulEngineCodeGenerator().GenerateCode(doc));
            Assert.Contains("# MongoDB is not support by the Python Rest Client", Lang("Python").RestFulEngineCodeGenerator().GenerateCode(doc));
            var e = Assert.Throws<NotSupportedException>(() => Lang("C#").EngineCodeGenerator().GenerateCode(doc));
            Assert.Equal("MongoDB does not support generate code", e.Message);
            // These throw when the generator is requested, before any document is passed:
            // NotImplementedException for Python, NotSupportedException for PHP, Ruby and
            // TypeScript.
            Assert.Throws<NotImplementedException>(() => Lang("Python").EngineCodeGenerator());
            foreach (string name in new[] { "PHP", "Ruby", "TypeScript" })
                Assert.Throws<NotSupportedException>(() => Lang(name).EngineCodeGenerator());
        }
    }
}
