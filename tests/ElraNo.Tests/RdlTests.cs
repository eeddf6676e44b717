/*
 * Reads RDL reports through RdlFile and checks what it finds. That covers page bounds, parameters
 * as template variables, and data sources resolved from the report itself or its shared .rds file.
 * It also covers data sets, query parameters, and the visible text boxes turned into Word
 * fragments. It then builds an RDLX library from Word and Excel files, a variable and data
 * sources, and checks what is kept, including the cleanup DocxUtils.CleanUp applies to Word
 * bodies. Files are made with the Open XML SDK in a fresh TestSettings folder or in memory
 * streams.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ElraNo.net.obteren.arrow.data_objects;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.rdl;
using ElraNo.net.obteren.arrow.datasource.udt;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.utils;
using net.obteren.api.csharp;
using Xunit;
using WText = DocumentFormat.OpenXml.Wordprocessing.Text;

namespace ElraNo.Tests
{
    /// <summary>RDL reports with their shared data sources, and the RDLX user-defined tag library (Word and Excel bodies, variables, data sources).</summary>
    public class RdlTests
    {
        /// <summary>
        /// The report's default namespace; GetRdlNamespaceManager maps it so XPath can use the def
        /// prefix.
        /// </summary>
        private const string Ns = "http://schemas.microsoft.com/sqlserver/reporting/2003/10/reportdefinition";

        /// <summary>
        /// One report for every case read below: mixed margin units, a data source that refers to
        /// the shared one by name and an inline ODBC one, three typed parameters, a data set whose
        /// query parameters point at report parameters, and a visible and a hidden text box.
        /// </summary>
        private const string Rdl = "<?xml version='1.0' encoding='utf-8'?>\n" +
            "<Report xmlns='" + Ns + "' xmlns:rd='http://schemas.microsoft.com/SQLServer/reporting/reportdesigner'>" +
            "<LeftMargin>1in</LeftMargin><TopMargin>0.5in</TopMargin><RightMargin>1in</RightMargin><BottomMargin>36pt</BottomMargin>" +
            "<DataSources>" +
            "<DataSource Name='Shared'><DataSourceReference>SharedDs</DataSourceReference></DataSource>" +
            "<DataSource Name='Inline'><ConnectionProperties><DataProvider>ODBC</DataProvider><ConnectString>Driver={X};Server=127.0.0.1;Database=sales</ConnectString></ConnectionProperties></DataSource>" +
            "</DataSources>" +
            "<ReportParameters>" +
            "<ReportParameter Name='Region'><DataType>String</DataType><Prompt>Region?</Prompt><AllowBlank>true</AllowBlank>" +
            "<DefaultValue><Values><Value>North</Value></Values></DefaultValue>" +
            "<ValidValues><ParameterValues><ParameterValue><Value>North</Value><Label>N</Label></ParameterValue><ParameterValue><Value>South</Value></ParameterValue></ParameterValues></ValidValues></ReportParameter>" +
            "<ReportParameter Name='Since'><DataType>DateTime</DataType><DefaultValue><Values><Value>=CDate(\"2020-01-31\")</Value></Values></DefaultValue></ReportParameter>" +
            "<ReportParameter Name='Count'><DataType>Integer</DataType><DefaultValue><Values><Value>7</Value></Values></DefaultValue></ReportParameter>" +
            "</ReportParameters>" +
            "<DataSets><DataSet Name='Sales'><Query><DataSourceName>Inline</DataSourceName><CommandText>select 1</CommandText>" +
            "<QueryParameters><QueryParameter Name='@r'><Value>=Parameters!Region.Value</Value></QueryParameter><QueryParameter Name='@n'><Value>=Parameters!Count.Value</Value></QueryParameter></QueryParameters></Query></DataSet></DataSets>" +
            "<Body><ReportItems>" +
            "<Textbox Name='Title'><Left>1in</Left><Width>3in</Width><Paragraphs><Paragraph><TextRuns>" +
            "<TextRun><Value>Sales for </Value><Style><FontFamily>Arial</FontFamily><FontSize>14pt</FontSize><FontWeight>Bold</FontWeight></Style></TextRun>" +
            "<TextRun><Value>=Parameters!Region.Value</Value></TextRun></TextRuns></Paragraph></Paragraphs></Textbox>" +
            "<Textbox Name='Secret'><Visibility><Hidden>true</Hidden></Visibility><Paragraphs><Paragraph><TextRuns><TextRun><Value>x</Value></TextRun></TextRuns></Paragraph></Paragraphs></Textbox>" +
            "</ReportItems></Body></Report>";

        // the shared data source file (its name an attribute of RptDataSource)
        private const string Rds = "<?xml version='1.0' encoding='utf-8'?>\n" +
            "<RptDataSource Name='SharedDs'><ConnectionProperties><Extension>SQL</Extension>" +
            "<ConnectString>Data Source=127.0.0.1;Initial Catalog=sales</ConnectString><IntegratedSecurity>true</IntegratedSecurity></ConnectionProperties></RptDataSource>";

        /// <summary>
        /// The .rds file is named after the DataSourceReference value, and its path is handed to
        /// RdlFile together with the report's path.
        /// </summary>
        private static (string rds, string rdl) WriteReport(string dir)
        {
            string rds = Path.Combine(dir, "SharedDs.rds"), rdl = Path.Combine(dir, "sales.rdl");
            File.WriteAllText(rds, Rds);
            File.WriteAllText(rdl, Rdl);
            return (rds, rdl);
        }

        // ---- RDL: a report and its shared data sources ----

        [Fact]
        public void RdlFile_ReadsParametersDataSourcesBodyAndBounds()
        {
            var (rds, rdl) = WriteReport(TestSettings.NewFolder());
            // 36pt is 720 twips, the same as 0.5in, so the expected rectangle sits at (1440, 720)
            // and is 12240 − 2880 = 9360 wide and 15840 − 1440 = 14400 high.
            using (var file = new RdlFile(new[] { rds }, rdl))
            {
                // bounds in twips: margins of 1in, 0.5in, 1in and 36pt on a letter page
                Assert.Equal(new System.Drawing.Rectangle(1440, 720, 12240 - 1440 - 1440, 15840 - 720 - 720), file.Bounds);

                // parameters as template variables
                Assert.Equal(new[] { "Region", "Since", "Count" }, file.Parameters.Select(p => p.Name));
                TemplateVar region = file.GetParameter("Region").Variable;
                Assert.Equal(TemplateVariable.VAR_TYPE.VAR_STRING, region.VarType);
                // AllowBlank true makes Region optional; Since has no AllowBlank and is required.
                Assert.False(region.Required);
                Assert.Equal("Region?", region.Prompt);
                Assert.Equal("North", region.DefaultValues.Single().Value);
                // Allowed values come from ValidValues in order, and a Label is kept when one is
                // given.
                Assert.Equal(new object[] { "North", "South" }, region.AllowedValues.Select(v => v.Value));
                Assert.Equal("N", region.AllowedValues[0].Label);
                TemplateVar since = file.GetParameter("Since").Variable;
                Assert.Equal(TemplateVariable.VAR_TYPE.VAR_DATE, since.VarType);
                Assert.True(since.Required);
                // The =CDate(...) default is evaluated into a DateTime, not kept as text.
                Assert.Equal(new DateTime(2020, 1, 31), since.DefaultValues.Single().Value);
                // An Integer parameter's default is a boxed int, so it equals 7 only as an int.
                Assert.Equal(7, file.GetParameter("Count").Variable.DefaultValues.Single().Value);

                // data sources: the shared one from the RDS file, the other from the report itself
                Assert.Equal(new[] { "Shared", "Inline" }, file.DataSources.Select(d => d.Name));
                // The shared source takes its connection from the .rds file and records both file
                // paths; the inline one has no .rds path.
                var shared = (RdlDataSourceInfo)file.GetDatasource("Shared").Datasource;
                Assert.Equal(rds, shared.RdsFilename);
                Assert.Equal(rdl, shared.RdlFilename);
                Assert.Equal("Shared", shared.Name);
                Assert.Contains("sales", shared.ConnectionString);
                var inline = (RdlDataSourceInfo)file.GetDatasource("Inline").Datasource;
                Assert.Null(inline.RdsFilename);
                Assert.Contains("Database=sales", inline.ConnectionString);

                // body items: the visible text box as a DOCX fragment, its parameter as a tag
                UdtBodyItem title = file.BodyItems.Single();
                // Secret is hidden through Visibility, so Title is the single body item.
                Assert.Equal("Title", title.Name);
                Body body = title.OpenXmlDoc.Docx.MainDocumentPart.Document.Body;
                Paragraph para = body.Elements<Paragraph>().Single();
                // The left indent is the text box's Left of 1in, in twips.
                Assert.Equal("1440", para.ParagraphProperties.Indentation.Left.Value);
                // Expected right indent: 12240 − 4320 − 1440 = 6480 twips.
                Assert.Equal(Convert.ToString(12240 - 3 * 1440 - 1440), para.ParagraphProperties.Indentation.Right.Value);
                Run first = para.Elements<Run>().First();
                Assert.Equal("Sales for ", first.GetFirstChild<WText>().Text);
                Assert.Equal("Arial", first.RunProperties.RunFonts.Ascii.Value);
                // Word font sizes are in half-points, so 14pt becomes 28.
                Assert.Equal("28", first.RunProperties.FontSize.Val.Value);
                Assert.True(first.RunProperties.Bold.Val.Value);
                // The =Parameters!Region.Value run becomes a content control whose tag text
                // includes ${Region}.
                Assert.Contains("${Region}", para.Descendants<SdtRun>().Single().SdtProperties.GetFirstChild<Tag>().Val.Value);

                // the report's data source names, and the query parameters of a data set
                Assert.Equal(new[] { "Shared", "Inline" }, RdlDataSourceInfo.GetAllDataSources(rdl));
                // A report file that does not exist gives an empty list rather than an exception.
                Assert.Empty(RdlDataSourceInfo.GetAllDataSources(Path.Combine(Path.GetDirectoryName(rdl), "none.rdl")));
                var doc = new XmlDocument();
                doc.Load(rdl);
                XmlNamespaceManager mgr = RdlFile.GetRdlNamespaceManager(doc);
                var qp = RdlQueryParameter.Factory(mgr, doc.SelectSingleNode("//def:DataSet[@Name='Sales']", mgr));
                Assert.Equal(new[] { "@r", "@n" }, qp.Select(v => v.Name));
                // Values of the form =Parameters!X.Value become PARAMETER references whose value
                // is X.
                Assert.All(qp, v => Assert.Equal(TemplateVariableValue.VALUE_REFERENCE.PARAMETER, v.Reference));
                Assert.Equal(new object[] { "Region", "Count" }, qp.Select(v => v.Value));
            }
        }

        /// <summary>
        /// A Float parameter, added by text replacement, maps to VAR_NUMBER; data sets are attached
        /// to the source named in their DataSourceName, so Inline has Sales and Shared has none.
        /// </summary>
        [Fact]
        public void RdlFile_DataSetsOfEachSourceAndANumberParameter()
        {
            var (rds, rdl) = WriteReport(TestSettings.NewFolder());
            File.WriteAllText(rdl, Rdl.Replace("</ReportParameters>", "<ReportParameter Name='Rate'><DataType>Float</DataType></ReportParameter></ReportParameters>"));
            using (var file = new RdlFile(new[] { rds }, rdl))
            {
                Assert.Equal(TemplateVariable.VAR_TYPE.VAR_NUMBER, file.GetParameter("Rate").Variable.VarType);
                var sales = ((RdlDataSourceInfo)file.GetDatasource("Inline").Datasource).Datasets.Single();
                Assert.Equal("Sales", sales.Name);
                // Select holds the data set's CommandText.
                Assert.Equal("select 1", sales.Select);
                Assert.Empty(((RdlDataSourceInfo)file.GetDatasource("Shared").Datasource).Datasets);
            }
        }

        [Fact]
        public void RdlDataSourceInfo_KeepsItsSharedDataSourceFile()
        {
            var (rds, rdl) = WriteReport(TestSettings.NewFolder());
            RdlDataSourceInfo shared;
            using (var file = new RdlFile(new[] { rds }, rdl))
                shared = (RdlDataSourceInfo)file.GetDatasource("Shared").Datasource;
            var sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb))
            {
                // FromXml is given the wrapper element, so ToXml's output is written inside a
                // datasource element here.
                w.WriteStartElement("datasource");
                shared.ToXml(w, null, false);
                w.WriteEndElement();
            }
            var doc = new XmlDocument();
            doc.LoadXml(sb.ToString());
            // The file paths and name survive the round trip; the connection is checked only after
            // ResetConnection reloads it from the files.
            var back = (RdlDataSourceInfo)RdlDataSourceInfo.FromXml(doc.DocumentElement, null);
            Assert.Equal(rds, back.RdsFilename);
            Assert.Equal(rdl, back.RdlFilename);
            Assert.Equal("Shared", back.Name);
            // reloaded from the files: the connection comes from the shared data source file
            back.ResetConnection();
            Assert.Contains("sales", back.ConnectionString);
            Assert.Contains("127.0.0.1", back.ConnectionString);

            // the RDL tree of the data source
            var node = Assert.IsType<RdlNode>(back.BuildNodes(null));
            // The node text is the report's file name followed by the data source name in
            // parentheses.
            Assert.Equal("sales.rdl (Shared)", node.Text);
        }
            // ---- RDLX: the user-defined tag library ----

        private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>A Word file using a variable and a data source in a tag, with what CleanUp removes: tracked changes, an unused
        /// font and style, latent styles, an unknown RSID and the designer's own document variable.</summary>
        private static string MakeWord(string path)
        {
            // Written to a path because AddWordFile takes a file path.
            using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                // One paragraph with a styled run, an insertion, a deletion and a run holding a
                // tag that uses the Region variable and the Sales data source.
                var para = new Paragraph(
                    new ParagraphProperties(new ParagraphStyleId { Val = "Heading1" }),
                    new Run(new RunProperties(new RunFonts { Ascii = "Arial" }), new WText("Hello ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }),
                    new InsertedRun(new Run(new WText("new ") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })) { Id = "1", Author = "a" },
                    new DeletedRun(new Run(new DeletedText("old "))) { Id = "2", Author = "a" },
                    new Run(new WText("<wr:out select='${Region}' datasource='Sales'/>")));
                // rsidR matches the Rsid registered in settings and survives; rsidRPr is
                // registered nowhere and is removed.
                para.SetAttribute(new DocumentFormat.OpenXml.OpenXmlAttribute("w", "rsidR", W, "00A1B2C3"));
                para.SetAttribute(new DocumentFormat.OpenXml.OpenXmlAttribute("w", "rsidRPr", W, "00FFFFFF"));
                main.Document = new Document(new Body(para));
                // Heading1 is used and based on Base, and Normal is the default; Unused is
                // referenced by nothing and is the one removed, along with the latent styles.
                main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(
                    new LatentStyles(new LatentStyleExceptionInfo { Name = "Normal" }),
                    new Style(new StyleName { Val = "Normal" }) { Type = StyleValues.Paragraph, StyleId = "Normal", Default = true },
                    new Style(new StyleName { Val = "heading 1" }, new BasedOn { Val = "Base" }) { Type = StyleValues.Paragraph, StyleId = "Heading1" },
                    new Style(new StyleName { Val = "Base" }) { Type = StyleValues.Paragraph, StyleId = "Base" },
                    new Style(new StyleName { Val = "Unused" }) { Type = StyleValues.Paragraph, StyleId = "Unused" });
                // Wingdings is in the font table but no run uses it.
                main.AddNewPart<FontTablePart>().Fonts = new Fonts(new Font { Name = "Arial" }, new Font { Name = "Wingdings" });
                // After cleanup WR_TAGS0 stays and WR_DATA0 is gone.
                main.AddNewPart<DocumentSettingsPart>().Settings = new Settings(
                    new DocumentVariables(new DocumentVariable { Name = "WR_TAGS0", Val = "t" }, new DocumentVariable { Name = "WR_DATA0", Val = "d" }),
                    new Rsids(new Rsid { Val = "00A1B2C3" }));
            }
            return path;
        }

        /// <summary>
        /// A one-sheet workbook whose A1 inline string holds a tag reading ${Total}.
        /// </summary>
        private static string MakeExcel(string path)
        {
            using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var wb = doc.AddWorkbookPart();
                wb.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();
                var ws = wb.AddNewPart<WorksheetPart>();
                ws.Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet(new DocumentFormat.OpenXml.Spreadsheet.SheetData(
                    new DocumentFormat.OpenXml.Spreadsheet.Row(new DocumentFormat.OpenXml.Spreadsheet.Cell(
                        new DocumentFormat.OpenXml.Spreadsheet.InlineString(new DocumentFormat.OpenXml.Spreadsheet.Text("<wr:out select='${Total}'/>")))
                    { CellReference = "A1", DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString })));
                // The Sheet entry links to the worksheet part by its relationship id, which is how
                // the workbook lists the sheet.
                wb.Workbook.AppendChild(new DocumentFormat.OpenXml.Spreadsheet.Sheets(new DocumentFormat.OpenXml.Spreadsheet.Sheet { Id = wb.GetIdOfPart(ws), SheetId = 1, Name = "S" }));
            }
            return path;
        }

        [Fact]
        public void Rdlx_WordExcelVariableAndDataSource_AddedAndReadBack()
        {
            string dir = TestSettings.NewFolder();
            string rdlx = Path.Combine(dir, "library.rdlx");
            // The library file does not exist yet; GetRdlxFile creates it, after which IsRdlxFile
            // accepts the path.
            Assert.False(RdlxFile.IsRdlxFile(rdlx));
            RdlxFile.GetRdlxFile(rdlx);
            Assert.True(RdlxFile.IsRdlxFile(rdlx));

            string json = Path.Combine(dir, "sales.json");
            File.WriteAllText(json, "{\"total\":1}");
            var profiles = new DataSourceProfileCollection();
            profiles.Add(new DataSourceProfile(new JsonDataSourceInfo("Url=" + json + ";"), "Sales", dir));
            // A profile no tag uses; the library ends up holding only Sales.
            profiles.Add(new DataSourceProfile(new JsonDataSourceInfo("Url=" + json + ";"), "Unneeded", dir));

            // The data sources stored are those the document's tags name, looked up in profiles;
            // the Excel file is added with no profiles.
            DocxBody.AddWordFile(rdlx, MakeWord(Path.Combine(dir, "greeting.docx")), "Greeting", "says hello", profiles);
            XlsxBody.AddExcelFile(rdlx, MakeExcel(Path.Combine(dir, "numbers.xlsx")), "Numbers", null, null);
            RdlxVariable.AddParameter(rdlx, new[] { new TemplateVar("Region", "the region", true, TemplateVariable.VAR_TYPE.VAR_STRING,
                new[] { new TemplateVarValue(TemplateVariableValue.VALUE_REFERENCE.LITERAL, "North") }, null, TemplateVariable.CAL_OFFSET.none, "Region?") });
            // adding again replaces, keeping the item's guid
            string guid = new RdlxFile(new Kailua.net.obteren.utils.FileUtils.ConnectInfo(rdlx)).GetBodyItem("Greeting").UdtGuid;
            // Re-added under the same name from the same file: the GUID is kept, but the item now
            // comes after Numbers in BodyItems.
            DocxBody.AddWordFile(rdlx, Path.Combine(dir, "greeting.docx"), "Greeting", "says hello", profiles);

            using (var lib = new RdlxFile(new Kailua.net.obteren.utils.FileUtils.ConnectInfo(rdlx)))
            {
                UdtVariable region = lib.Parameters.Single();
                Assert.Equal("Region", region.Name);
                Assert.Equal("the region", region.Description);
                Assert.Equal("Region?", region.Variable.Prompt);
                Assert.Equal("North", region.Variable.DefaultValues.Single().Value);

                UdtDataSource sales = lib.DataSources.Single();
                Assert.Equal("Sales", sales.Name);
                Assert.Equal(Path.GetFullPath(json), Path.GetFullPath(((JsonDataSourceInfo)sales.Datasource).Url));

                Assert.Equal(new[] { "Numbers", "Greeting" }, lib.BodyItems.Select(b => b.Name));    // the replaced item comes last
                var word = (DocxBody)lib.GetBodyItem("Greeting");
                Assert.Equal(guid, word.UdtGuid);
                Assert.Equal("says hello", word.Description);
                Assert.Equal(UdtBodyItem.CONTENT.TEXT, word.Content);
                // Variables and data sources are collected from the tags: ${Region} and
                // datasource='Sales' here, and ${Total} in the Excel body.
                Assert.Equal(new[] { "Region" }, word.Variables);
                Assert.Equal(new[] { "Sales" }, word.Datasources);
                var excel = (XlsxBody)lib.GetBodyItem("Numbers");
                Assert.Equal(UdtBodyItem.CONTENT.TABLE, excel.Content);
                Assert.Equal(new[] { "Total" }, excel.Variables);
                Assert.Equal("S", excel.OpenXmlDoc.Xlsx.WorkbookPart.Workbook.Descendants<DocumentFormat.OpenXml.Spreadsheet.Sheet>().Single().Name.Value);

                // the Word body as kept: cleaned up
                MainDocumentPart main = word.OpenXmlDoc.Docx.MainDocumentPart;
                // The insertion is accepted and the deletion dropped, so "new " stays as plain
                // text and "old " is gone.
                Assert.Equal("Hello new <wr:out select='${Region}' datasource='Sales'/>", main.Document.Body.InnerText);
                Assert.Empty(main.Document.Descendants<InsertedRun>());
                Assert.Empty(main.Document.Descendants<DeletedRun>());
                // Base is kept because Heading1 is based on it.
                Assert.Equal(new[] { "Normal", "Heading1", "Base" }, main.StyleDefinitionsPart.Styles.Elements<Style>().Select(st => st.StyleId.Value));
                Assert.Null(main.StyleDefinitionsPart.Styles.LatentStyles);
                // Arial is the one font a run uses.
                Assert.Equal(new[] { "Arial" }, main.FontTablePart.Fonts.Elements<Font>().Select(f => f.Name.Value));
                Paragraph para = main.Document.Body.Elements<Paragraph>().Single();
                Assert.Equal(new[] { "rsidR" }, para.GetAttributes().Where(a => a.LocalName.StartsWith("rsid")).Select(a => a.LocalName));
                Assert.Equal(new[] { "WR_TAGS0" }, main.DocumentSettingsPart.Settings.Descendants<DocumentVariable>().Select(v => v.Name.Value));
            }
        }

        [Fact]
        public void NewExcelBody_IsASpreadsheet()
        {
            // A new body starts with an empty package of its kind: a workbook part for Excel, a
            // main document part for Word.
            var body = new XlsxBody();
            Assert.NotNull(body.OpenXmlDoc.Xlsx);
            Assert.NotNull(body.OpenXmlDoc.Xlsx.WorkbookPart);
            Assert.NotNull(new DocxBody().OpenXmlDoc.Docx.MainDocumentPart);
        }
            /// <summary>
            /// The CleanOptions values select separate steps: CHANGES accepts tracked changes and
            /// turns tracking off, FONTS removes unused font table entries, and neither does the
            /// other's work.
            /// </summary>
            [Fact]
        public void DocxCleanUp_EachOptionDoesItsOwnWork()
        {
            var stream = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(stream, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                // A row marked as deleted in its properties is removed whole, text included.
                var deletedRow = new TableRow(new TableRowProperties(new Deleted { Id = "3", Author = "a" }), new TableCell(new Paragraph(new Run(new WText("gone")))));
                main.Document = new Document(new Body(
                    new Table(deletedRow, new TableRow(new TableCell(new Paragraph(new Run(new WText("kept")))))),
                    new Paragraph(new Run(new RunProperties(new Bold(), new RunPropertiesChange(new PreviousRunProperties()) { Id = "4", Author = "a" }),
                        new WText("bold")))));
                main.AddNewPart<FontTablePart>().Fonts = new Fonts(new Font { Name = "Calibri" }, new Font { Name = "Symbol" });
                main.AddNewPart<ThemePart>().Theme = new DocumentFormat.OpenXml.Drawing.Theme(new DocumentFormat.OpenXml.Drawing.ThemeElements(
                    new DocumentFormat.OpenXml.Drawing.FontScheme(new DocumentFormat.OpenXml.Drawing.MajorFont(new DocumentFormat.OpenXml.Drawing.LatinFont { Typeface = "Cambria" }),
                        new DocumentFormat.OpenXml.Drawing.MinorFont(new DocumentFormat.OpenXml.Drawing.LatinFont { Typeface = "Calibri" })) { Name = "f" })) { Name = "t" };
                // The CHANGES step removes TrackRevisions from settings.
                main.AddNewPart<DocumentSettingsPart>().Settings = new Settings(new TrackRevisions());

                // changes only: the deleted row and the change record go, the fonts stay
                DocxUtils.CleanUp(doc, DocxUtils.CleanOptions.CHANGES);
                Assert.Equal("keptbold", main.Document.Body.InnerText);
                Assert.Empty(main.Document.Descendants<RunPropertiesChange>());
                // Accepting the formatting change keeps the current Bold and drops only the change
                // record.
                Assert.NotNull(main.Document.Descendants<Bold>().Single());
                Assert.Null(main.DocumentSettingsPart.Settings.GetFirstChild<TrackRevisions>());
                Assert.Equal(2, main.FontTablePart.Fonts.Elements<Font>().Count());

                // fonts only: the theme's font stays, the unused one goes
                DocxUtils.CleanUp(doc, DocxUtils.CleanOptions.FONTS);
                // Calibri survives though no run names it, because the theme's minor font uses it;
                // Symbol is named nowhere and goes, and Cambria is not added to the table.
                Assert.Equal(new[] { "Calibri" }, main.FontTablePart.Fonts.Elements<Font>().Select(f => f.Name.Value));
            }
        }

        [Fact]
        public void DocxCleanUp_NestedChangesAndSymbolFonts()
        {
            // An insertion holding both a formatting change and a deletion, plus a run that uses a
            // font only through a symbol character.
            using (var doc = WordprocessingDocument.Create(new MemoryStream(), DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                main.Document = new Document(new Body(new Paragraph(new Run(new WText("A")),
                    new InsertedRun(new Run(new RunProperties(new Bold(), new RunPropertiesChange(new PreviousRunProperties()) { Id = "2", Author = "a" }), new WText("B")),
                        new DeletedRun(new Run(new DeletedText("C"))) { Id = "3", Author = "a" }) { Id = "1", Author = "a" },
                    new Run(new WText("D")), new Run(new SymbolChar { Font = "Wingdings", Char = "F0FC" }))));
                main.AddNewPart<FontTablePart>().Fonts = new Fonts(new Font { Name = "Wingdings" }, new Font { Name = "Symbol" });

                // the changes nested in an accepted insertion are accepted too
                DocxUtils.CleanUp(doc, DocxUtils.CleanOptions.CHANGES);
                // The deletion inside the accepted insertion is applied too, so the text reads
                // ABD.
                Assert.Equal("ABD", main.Document.Body.InnerText);
                Assert.DoesNotContain(main.Document.Descendants(), e => e is RunPropertiesChange || e is DeletedRun);

                // a font only a symbol names is used
                DocxUtils.CleanUp(doc, DocxUtils.CleanOptions.FONTS);
                // Wingdings is kept because a SymbolChar names it; Symbol is removed.
                Assert.Equal(new[] { "Wingdings" }, main.FontTablePart.Fonts.Elements<Font>().Select(f => f.Name.Value));
            }
        }
    }
}
