/*
 * Tests for the report engine: they build templates in a fresh folder and XML data sources from
 * string constants, then run reports into memory and read the output back. XmlProfile writes each
 * XML string to a file and wraps it in a profile, and Doc gathers the profiles into the DocGlobal
 * that every run, metadata read and validation uses. Run feeds a template file through
 * CreateReport.RunReport, and DocxText or PartText turns the result back into text to compare.
 * ClosableXmlInfo wraps the engine's source so a test can see that each source was closed after a
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ElraNo.net.obteren.arrow.data_objects;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.tools;
using net.obteren.api.csharp;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.api.csharp;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>Running reports (CreateReport), reading a template's metadata (DocGlobal) and validating its tags (ValidationHandler), over XML data files.</summary>
    public class ReportTests
    {
        private const string People = "<root><person id='1'><name>Alice</name></person><person id='2'><name>Bob</name></person></root>";
        /// <summary>
        /// Holds exactly one city, so an if on /cities/city is true and an out on it gives Oslo.
        /// </summary>
        private const string Cities = "<cities><city>Oslo</city></cities>";

        // ---- shared helpers ----

        /// <summary>A docx whose paragraphs are the given texts (one run each); settings.xml holds the document variables given.</summary>
        internal static string MakeDocx(string path, string[] paragraphs, Dictionary<string, string> docVars = null)
        {
            // The package is written when the using block disposes it, so the returned path names
            // a complete file only after the block ends.
            using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                // Each paragraph holds one run, so no tag is split across runs; Preserve keeps
                // leading and trailing spaces in the text.
                main.Document = new Document(new Body(paragraphs.Select(p => new Paragraph(new Run(new Text(p) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })))));
                // A settings part is added only when variables are passed; the metadata test uses
                // it to carry WR_DATA0.
                if (docVars != null)
                    main.AddNewPart<DocumentSettingsPart>().Settings = new Settings(new DocumentVariables(docVars.Select(v => new DocumentVariable { Name = v.Key, Val = v.Value })));
            }
            return path;
        }

        /// <summary>
        /// The data goes to dir/name.xml; with the name "" the profile is the one used by tags that
        /// have no datasource attribute.
        /// </summary>
        private static DataSourceProfile XmlProfile(string dir, string name, string xml, bool closable = false)
        {
            string file = Path.Combine(dir, name + ".xml");
            File.WriteAllText(file, xml);
            string cs = "Url=" + file;
            // closable picks the wrapper whose Closed flag the two-source test checks; otherwise
            // it is the plain .NET XML source with no schema.
            return new DataSourceProfile(closable ? new ClosableXmlInfo(cs) : new DotNetXmlDataSourceInfo(cs, net.obteren.arrow.datasource.xml.XmlDataSourceInfo.SCHEMA.none, null), name, dir);
        }

        private static DocGlobal Doc(params DataSourceProfile[] profiles)
        {
            // The profiles keep their given order in the collection; no connect infos or template
            // variables are set here.
            var col = new DataSourceProfileCollection();
            foreach (var p in profiles)
                col.Add(p);
            return new DocGlobal(1, 0, col, new List<Kailua.net.obteren.utils.FileUtils.ConnectInfo>(), new TemplateVar[0]);
        }

        /// <summary>
        /// The template is opened again on each call, and the report bytes are taken from the
        /// MemoryStream after RunReport returns.
        /// </summary>
        private static byte[] Run(CreateReport.RunReportParams props, DocGlobal doc, string template, CreateReport.RunReportVariables vars = null)
        {
            var output = new MemoryStream();
            CreateReport.RunReport(props, vars, doc, null, template, File.OpenRead(template), output);
            return output.ToArray();
        }

        /// <summary>
        /// Top-level body paragraphs are joined with '|', so a paragraph with no text shows up as
        /// an empty segment, e.g. "a||b" is three paragraphs.
        /// </summary>
        private static string DocxText(byte[] docx)
        {
            using (var doc = WordprocessingDocument.Open(new MemoryStream(docx), false))
                return string.Join("|", doc.MainDocumentPart.Document.Body.Elements<Paragraph>().Select(p => p.InnerText));
        }

        /// <summary>
        /// Compares with ==, and on failure shows both full strings, which helps when they differ
        /// only in '|' or spaces.
        /// </summary>
        private static void Same(string expected, string actual) => Assert.True(expected == actual, "Expected: " + expected + "\nActual:   " + actual);

        // ---- run a report ----

        [Fact]
        public void RunReport_EachOutputType_PutsTheDataInPlaceOfTheTags()
        {
            // Each test gets its own folder, so file names such as t.docx never clash between
            // tests.
            string dir = TestSettings.NewFolder();
            string template = MakeDocx(Path.Combine(dir, "t.docx"), new[] { "People:", "<wr:forEach select='/root/person' var='p'>", "<wr:out select='name'/>",
                "<wr:switch select='name' var='n'>", "<wr:case value='Bob'>", "is Bob", "<wr:case>", "not Bob", "<wr:endSwitch>", "<wr:endForEach>" });
            // Expected DOCX text: each person gives its name and then the switch's text, so Alice
            // is followed by "not Bob" and Bob by "is Bob"; the empty segments are paragraphs left
            // with no text.
            DocGlobal doc = Doc(XmlProfile(dir, "", People));

            // a switch gives the case whose value is the switch's, else the case with no value
            Assert.Equal("People:||Alice|||not Bob|||Bob|||is Bob||", DocxText(Run(new CreateReport.RunReportParams(Report.REPORT_TYPE.DOCX), doc, template)));
            // The other output types are checked loosely: both names must appear and no "wr:" tag
            // text may remain.
            foreach (var type in new[] { Report.REPORT_TYPE.TEXT, Report.REPORT_TYPE.HTML_WORD_DIV, Report.REPORT_TYPE.RTF, Report.REPORT_TYPE.PDF })
            {
                string text = Encoding.UTF8.GetString(Run(new CreateReport.RunReportParams(type), doc, template));
                Assert.True(text.Contains("Alice") && text.Contains("Bob") && !text.Contains("wr:"), type + ": " + text);
            }
            Assert.StartsWith("%PDF-", Encoding.ASCII.GetString(Run(new CreateReport.RunReportParams(Report.REPORT_TYPE.PDF), doc, template)));

            // HTML: the template's images go to the image folder and are kept with the report
            using (var docx = WordprocessingDocument.Open(template, true))
            using (var bmp = new System.Drawing.Bitmap(4, 4))
            using (var png = new MemoryStream())
            {
                // The PNG is saved into memory so that it can be fed to an image part below.
                bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                // Rewinds to the start; otherwise FeedData would read from the end and copy
                // nothing.
                png.Position = 0;
                // The template is opened writable, so the image part is saved into t.docx when the
                // using block ends and before the HTML run.
                docx.MainDocumentPart.AddImagePart(ImagePartType.Png).FeedData(png);
            }
            // Images are expected on disk in dir, linked in the page as img/<name>, and named with
            // the r1_ prefix.
            var html = new CreateReport.RunReportParams(Report.REPORT_TYPE.HTML_WORD_DIV) { HtmlImageDiskPath = dir, HtmlImageHtmlPath = "img", HtmlImageFilenamePrefix = "r1_" };
            var htmlOut = new MemoryStream();
            // The cast gives access to Bitmaps, the list of images the HTML run wrote.
            var htmlRun = (ReportHtml)CreateReport.RunReport(html, null, doc, null, template, File.OpenRead(template), htmlOut);
            // Exactly one bitmap is expected, matching the one image part added above.
            string image = Assert.Single(htmlRun.Bitmaps).Filename;
            Assert.StartsWith("r1_", image);
            Assert.Contains("<img src=\"img/" + image + "\"/>", Encoding.UTF8.GetString(htmlOut.ToArray()));
            // The file lands under the disk path, while the page refers to it through the HTML
            // path.
            Assert.True(File.Exists(Path.Combine(dir, image)));

            // spreadsheet and presentation templates: the tags in their cells and slides
            string xlsx = Path.Combine(dir, "t.xlsx"), pptx = Path.Combine(dir, "t.pptx");
            // The tag is XML-escaped inside the part, so the engine sees <wr:out .../> as the
            // cell's text.
            MakePackage(xlsx, "/xl/sharedStrings.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml",
                "<sst xmlns='http://schemas.openxmlformats.org/spreadsheetml/2006/main'><si><t>&lt;wr:out select='/root/person[2]/name'/&gt;</t></si></sst>");
            MakePackage(pptx, "/ppt/slides/slide1.xml", "application/vnd.openxmlformats-officedocument.presentationml.slide+xml",
                "<p:sld xmlns:p='http://schemas.openxmlformats.org/presentationml/2006/main' xmlns:a='http://schemas.openxmlformats.org/drawingml/2006/main'><a:p><a:r><a:t>&lt;wr:out select='/root/person[1]/name'/&gt;</a:t></a:r></a:p></p:sld>");
            // person[2] is Bob; ">Bob<" checks that the name fills the whole element text.
            Assert.Contains(">Bob<", PartText(Run(new CreateReport.RunReportParams(Report.REPORT_TYPE.XLSX_TRY_XLS), doc, xlsx), "/xl/sharedStrings.xml"));
            Assert.Contains(">Alice<", PartText(Run(new CreateReport.RunReportParams(Report.REPORT_TYPE.PPTX), doc, pptx), "/ppt/slides/slide1.xml"));

            // no printer here: the printer report fails, and the template is closed all the same
            var strm = File.OpenRead(template);
            // No printer has that name, so the printer report is expected to throw
            // InvalidPrinterException.
            Assert.Throws<System.Drawing.Printing.InvalidPrinterException>(() => CreateReport.RunReport(new CreateReport.RunReportParams(Report.REPORT_TYPE.PRINTER) { PrinterName = "no such printer" }, null, doc, null, template, strm, null));
            // CanRead is false once a FileStream is closed, so this shows the template stream was
            // closed even though the run threw.
            Assert.False(strm.CanRead);
            // The WML type is expected to throw ApplicationException instead of giving output.
            Assert.Throws<ApplicationException>(() => CreateReport.RunReport(new CreateReport.RunReportParams(Report.REPORT_TYPE.WML), null, doc, null, template, File.OpenRead(template), new MemoryStream()));
        }

        /// <summary>
        /// Builds a package holding just the one part with the given content type, overwriting any
        /// file at the path.
        /// </summary>
        private static void MakePackage(string path, string part, string contentType, string xml)
        {
            // The writer is disposed before the package, so its text is flushed into the part
            // before the package is saved.
            using (var pkg = Package.Open(path, FileMode.Create))
            using (var writer = new StreamWriter(pkg.CreatePart(new Uri(part, UriKind.Relative), contentType).GetStream()))
                writer.Write(xml);
        }

        /// <summary>
        /// Opens the report bytes read-only and returns one part's XML as a string.
        /// </summary>
        private static string PartText(byte[] package, string part)
        {
            using (var pkg = Package.Open(new MemoryStream(package), FileMode.Open, FileAccess.Read))
            using (var reader = new StreamReader(pkg.GetPart(new Uri(part, UriKind.Relative)).GetStream()))
                return reader.ReadToEnd();
        }

        /// <summary>The engine reads a source while ProcessData runs: a source closed before then gives nothing.</summary>
        [Fact]
        public void RunReport_TwoSources_EachSourceIsOpenWhileTheDataIsProcessed()
        {
            string dir = TestSettings.NewFolder();
            // The datasource attribute picks the profile by name, so one template reads from both
            // sources.
            string template = MakeDocx(Path.Combine(dir, "t.docx"), new[] { "<wr:out select='/root/person[1]/name' datasource='people'/>", "<wr:out select='/cities/city' datasource='cities'/>",
                "<wr:if select='/cities/city' datasource='cities'>", "yes", "<wr:else>", "no", "<wr:endIf>" });
            // Both sources are closable, so their Closed flags can be checked after the run.
            DocGlobal doc = Doc(XmlProfile(dir, "people", People, true), XmlProfile(dir, "cities", Cities, true));

            // people gives Alice, cities gives Oslo, and the if is true, so "yes" stays and "no"
            // is dropped.
            Assert.Equal("Alice|Oslo||yes|", DocxText(Run(new CreateReport.RunReportParams(Report.REPORT_TYPE.DOCX), doc, template)));
            // Every profile's engine source must be closed once the run ends.
            Assert.All(doc.AllDataSources, p => Assert.True(((ClosableXmlInfo)p.DataSourceInfo).Closed));
        }

        [Fact]
        public void RunReport_Variables_ReachTheSelects()
        {
            string dir = TestSettings.NewFolder();
            // ${Id} is replaced inside the select before it is evaluated.
            string template = MakeDocx(Path.Combine(dir, "t.docx"), new[] { "<wr:out select=\"/root/person[@id='${Id}']/name\"/>" });
            DocGlobal doc = Doc(XmlProfile(dir, "", People));
            // With Id = 1 from the DocGlobal, the select finds the person with id 1, Alice.
            doc.AddTemplateVar(new TemplateVar { Name = "Id", ActiveValue = "1" });

            Assert.Equal("Alice", DocxText(Run(new CreateReport.RunReportParams(Report.REPORT_TYPE.DOCX), doc, template)));
            // The run's variables take the place of the DocGlobal's: the pair's "2" is what
            // reaches the select, since id='2' finds Bob and id='Bob' would find no one.
            var vars = new CreateReport.RunReportVariables(new[] { new TemplateVar { Name = "Id", ActiveValue = new VariableValuePair("2", "Bob") } });
            Assert.Equal("Bob", DocxText(Run(new CreateReport.RunReportParams(Report.REPORT_TYPE.DOCX), doc, template, vars)));
        }

        [Fact]
        public void RunReport_OtherModes_ListImportsCleanSelectsUpdatePods()
        {
            string dir = TestSettings.NewFolder();
            // The import's select keeps its leading quote, and the out's select has trailing
            // spaces inside the attribute; the modes below act on both.
            string template = MakeDocx(Path.Combine(dir, "t.docx"), new[] { "<wr:import select=\"'pod1.docx\"/>", "<wr:out select='/root/person[1]/name   ' datasource='people'/>" });
            DocGlobal doc = Doc(XmlProfile(dir, "people", People));

            // LIST_IMPORTS mode gathers the template's imports into Report.Imports.
            var list = new CreateReport.RunReportParams(Report.REPORT_TYPE.DOCX, CreateReport.RunReportParams.CTOR.LIST_IMPORTS);
            var output = new MemoryStream();
            Report run = CreateReport.RunReport(list, null, doc, null, template, File.OpenRead(template), output);
            // The listed name is pod1.docx, without the leading quote from the select.
            Assert.Equal(new[] { "pod1.docx" }, run.Imports);

            var clean = new CreateReport.RunReportParams(Report.REPORT_TYPE.DOCX, "t.docx", Report.TAG_STYLE.TEXT, ObterenInterfaces.net.obteren.datasource.DataSourceWrapper.PARAM_MODE.SUBSTITUTION, true, false) { CleanDatasources = true };
            // The clean run keeps the tags as text, but the trailing spaces in the out's select
            // are gone.
            Same("<wr:import select=\"'pod1.docx\"/>|<wr:out select='/root/person[1]/name' datasource='people'/>", DocxText(Run(clean, doc, template)));

            var update = new CreateReport.RunReportParams(Report.REPORT_TYPE.DOCX, "t.docx", Report.TAG_STYLE.TEXT, ObterenInterfaces.net.obteren.datasource.DataSourceWrapper.PARAM_MODE.SUBSTITUTION, true, false)
                { UpdatePodsList = new List<PodUpdate> { new PodUpdate("'pod1.docx", "'pod2.docx") } };
            // The first output paragraph is parsed back into a tag; its node must now be the new
            // pod name, with the quote kept.
            Assert.Equal("'pod2.docx", BaseTag.factory(DocxText(Run(update, doc, template)).Split('|')[0], 0, false).getNode());
        }

        // ---- template metadata ----

        [Fact]
        public void GetTemplateMetadata_GivesVarsDatasourcesAndProfiles()
        {
            string dir = TestSettings.NewFolder();
            DocGlobal saved = Doc(XmlProfile(dir, "people", People));
            // The saved profile string is stored below as the WR_DATA0 variable of a template at
            // the same path.
            string data = DocumentDataBuffer.SaveProfileToDoc(saved, Path.Combine(dir, "t.docx"));
            string template = MakeDocx(Path.Combine(dir, "t.docx"), new[] { "<wr:forEach select='/root/person' var='p' datasource='people'>", "<wr:out select='${Id}' datasource='people'/>", "<wr:endForEach>" },
                new Dictionary<string, string> { { "WR_DATA0", data } });

            // The DocGlobal comes back through the out parameter, rebuilt from WR_DATA0.
            TemplateMetrics tm = DocGlobal.GetTemplateMetadata(template, out DocGlobal docGlobal, null);
            Assert.Equal(new[] { "people" }, tm.Datasources);
            // Only Id, from ${Id}, is listed; the forEach's own var p is not.
            Assert.Equal(new[] { "Id" }, tm.Vars);
            Assert.Equal("people", Assert.Single(docGlobal.AllDataSources).Name);

            // Rewrites the same file with no tags and no variables, so this time no source is
            // found.
            MakeDocx(template, new[] { "no tags" });
            DocGlobal.GetTemplateMetadata(template, out docGlobal, null);
            Assert.Empty(docGlobal.AllDataSources);
        }

        // ---- validation ----

        private static List<string> Validate(DocGlobal doc, TemplateVar[] vars, params string[] tags)
        {
            // Each message is collected as "LEVEL: text @position".
            var errors = new List<string>();
            // A tag's position is its index in tags, so "@0" in a message means the first tag.
            var handler = new ValidationHandler(doc.AllDataSources, vars, tags.Select((t, i) => new TagPosition(BaseTag.factory(t, 0, false), i)).ToArray());
            int seen = 0;
            // The handler answers true only while the calls come with indexes 0, 1, 2 in order,
            // and seen counts the calls.
            handler.okToContinue += i => seen++ == i;
            // pos may be null, and then the message ends in a bare "@".
            handler.errorMessage += (pos, msg, level) => errors.Add(level + ": " + msg + " @" + pos?.Position);
            handler.RunValidator();
            // The validator must ask to continue exactly once per tag.
            Assert.Equal(tags.Length, seen);
            return errors;
        }

        [Fact]
        public void Validator_GoodTemplate_NoMessage()
        {
            string dir = TestSettings.NewFolder();
            DocGlobal doc = Doc(XmlProfile(dir, "", People));
            // p is the forEach's var and Id is a declared template variable, so both references
            // resolve and no message is raised.
            Same("", string.Join(";", Validate(doc, new[] { new TemplateVar { Name = "Id" } },
                "<wr:forEach select='/root/person' var='p'>", "<wr:out select='${p}/name'/>", "<wr:if select='${Id}'>", "<wr:endIf>", "<wr:endForEach>")));
        }

        [Fact]
        public void Validator_CaseInASwitchOnTheDefaultSource_NoMessage()
        {
            string dir = TestSettings.NewFolder();
            DocGlobal doc = Doc(XmlProfile(dir, "", People));
            Same("", string.Join(";", Validate(doc, new TemplateVar[0],
                "<wr:switch select='/root/person/name' var='n'>", "<wr:case value='Bob'>", "<wr:case>", "<wr:endSwitch>")));
        }

        [Fact]
        public void Validator_Faults_EachRaisesAnError()
        {
            string dir = TestSettings.NewFolder();
            DocGlobal doc = Doc(XmlProfile(dir, "", People));
            var vars = new TemplateVar[0];

            // A datasource name with no profile gives this exact error at the first tag.
            Assert.Equal("ERROR: missing datasource @0", Assert.Single(Validate(doc, vars, "<wr:out select='/root' datasource='nowhere'/>")));
            // An endForEach with nothing to close gives one message.
            Assert.Single(Validate(doc, vars, "<wr:endForEach>"));
            // A forEach that is never ended gives one message, and it is this one.
            Assert.Contains("must be in a 'foreach'", Assert.Single(Validate(doc, vars, "<wr:forEach select='/root/person' var='p'>")));
            // q is neither a template variable nor a forEach var.
            Assert.Contains(Validate(doc, vars, "<wr:out select='${q}/name'/>"), m => m.StartsWith("ERROR") && m.Contains("(q)"));
            // The forEach's select uses p, the var it declares itself.
            Assert.Contains(Validate(doc, vars, "<wr:forEach select='${p}/x' var='p'>", "<wr:endForEach>"), m => m.StartsWith("ERROR") && m.Contains("own source"));
            // A select that is not a valid path is reported as an error.
            Assert.Contains(Validate(doc, vars, "<wr:out select='/root/[' />"), m => m.StartsWith("ERROR"));
        }
    }

    /// <summary>An XML source that, as the engine's own sources do, cannot be read once it is closed.</summary>
    internal class ClosableXmlInfo : DotNetXmlDataSourceInfo
    {
        /// <summary>
        /// The wrapper is kept so that Closed can be read after the run.
        /// </summary>
        private Closable wrapped;

        public ClosableXmlInfo(string connectionString) : base(connectionString, SCHEMA.none, null)
        {
        }

        /// <summary>
        /// False until the engine source has been requested at least once.
        /// </summary>
        public bool Closed => wrapped != null && wrapped.Closed;

        public override IReportDataSource EngineDataSource
        {
            get
            {
                IReportDataSource inner = base.EngineDataSource;
                // A new wrapper is made only when the base gives a different source, so repeated
                // reads share one wrapper and its Closed flag.
                if (wrapped == null || wrapped.Inner != inner)
                    wrapped = new Closable(inner);
                return wrapped;
            }
        }

        private class Closable : IReportDataSource
        {
            public Closable(IReportDataSource inner) { Inner = inner; }
            public IReportDataSource Inner { get; }
            public bool Closed { get; private set; }
            /// <summary>
            /// After Close, reading Datasource throws, so any read after closing surfaces as an
            /// exception.
            /// </summary>
            public global::net.obteren.datasource.DataSourceProvider Datasource => Closed ? throw new ObjectDisposedException("data source") : Inner.Datasource;
            public IDictionary<string, object> Map { get => Inner.Map; set => Inner.Map = value; }
            /// <summary>
            /// The flag is set and then the close is passed on to the wrapped source.
            /// </summary>
            public void Close() { Closed = true; Inner.Close(); }
        }
    }
}
