/*
 * Runs the library's DOCX and XLSX tools on packages built in memory with the Open XML SDK, then
 * checks the resulting tree or text. Each test builds its input, runs one conversion, export,
 * chart or picture call, and reads the output back. The Docx helper puts each given element in its
 * own paragraph and flushes the package. BodyText reads top-level paragraphs back joined by a bar,
 * so many assertions compare flat strings. The one test that changes a static option through
 * reflection puts the old value back in a finally block, so later tests see the former setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ElraNo.net.obteren.arrow;
using ElraNo.net.obteren.arrow.charts;
using ElraNo.net.obteren.arrow.data_objects;
using ElraNo.net.obteren.arrow.utils;
using net.obteren.tags;
using Xunit;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace ElraNo.Tests
{
    /// <summary>The DOCX/XLSX tools (tags, tag tables, flat XML, styles, charts, pictures) on documents made with the Open XML SDK.</summary>
    public class DocxToolsTests
    {
        /// <summary>
        /// The out tag used across the tests; its select path is the text several assertions look
        /// for after a conversion.
        /// </summary>
        private const string Out = "<wr:out select='/root/name'/>";

        /// <summary>
        /// Builds a DOCX whose body holds one paragraph per element, so callers pass paragraph
        /// content such as runs, simple fields or run controls. Flush runs before the document is
        /// handed back because every caller goes on to read, convert or save it.
        /// </summary>
        private static CombinedDocument Docx(params OpenXmlElement[] paragraphContent)
        {
            var doc = new CombinedDocument(CombinedDocument.FILE_TYPE.DOCX);
            doc.Docx.AddMainDocumentPart().Document = new Document(new Body(paragraphContent.Select(e => new Paragraph(e))));
            doc.Flush();
            return doc;
        }

        /// <summary>
        /// Joins the inner text of the body's top-level paragraphs with a bar, e.g. paragraphs "a",
        /// "b", "c" give "a|b|c"; paragraphs inside tables or block controls are not included, and
        /// a body with no paragraphs gives an empty string.
        /// </summary>
        private static string BodyText(CombinedDocument doc) => string.Join("|", doc.Docx.MainDocumentPart.Document.Body.Elements<Paragraph>().Select(p => p.InnerText));

        // ---- DOCX tags and the tag table ----

        [Fact]
        public void DocxConvertTags_ControlsAndFieldsBecomeTextTags()
        {
            // Maps control ids to tag text. MakeTagControl adds the control's entry while making
            // it, and the same dictionary is later stored and compared with what GetTagTable reads
            // back.
            var tagTable = new Dictionary<string, string>();
            SdtRun control = DocxUtils.MakeTagControl(BaseTag.factory(Out, 0, false), tagTable);
            SimpleField field = DocxUtils.MakeTagField(BaseTag.factory("<wr:forEach select='/root/x' var='x'>", 0, false));
            using (CombinedDocument src = Docx(control, field, DocxUtils.MakeTagText("plain")))
            {
                // The table is written into the package before the save, so the next assertion
                // checks a store-and-read round trip.
                DocxUtils.UpdateWrTags(src.Docx, tagTable);
                src.Flush();
                Assert.Equal(tagTable, DocxUtils.GetTagTable(src.Docx));

                // Converting to text is expected to turn the control, the field and the plain tag
                // all into paragraph text, and to leave no tag table in the result.
                using (CombinedDocument text = OpenXmlUtils.ConvertTags(src, OptionsServer.TAG_FORMAT.TEXT))
                {
                    string[] paras = BodyText(text).Split('|');
                    Assert.Equal(BaseTag.factory(Out, 0, false).toText(), paras[0]);
                    // The second paragraph is parsed again as a tag, and its class name is cut
                    // down to the tag word, so only the tag kind is checked, not the exact text
                    // written for it.
                    Assert.Equal("forEach", BaseTag.factory(paras[1], 0, false).GetType().Name.Replace("Tag", "").Replace("ForEach", "forEach"));
                    Assert.Equal("plain", paras[2]);
                    Assert.Empty(DocxUtils.GetTagTable(text.Docx));
                }
                // to fields: the control becomes a field, the field stays
                using (CombinedDocument fields = DocxUtils.ConvertTags(src, OptionsServer.TAG_FORMAT.FIELDS))
                    Assert.Equal(2, fields.Docx.MainDocumentPart.Document.Body.Descendants<SimpleField>().Count());
            }
        }

        /// <summary>
        /// A block-level control wraps a whole paragraph; its id1 entry, added to the table by
        /// hand, supplies the tag. The 2007 field format is expected to leave a single paragraph
        /// holding a single field whose instruction contains that tag.
        /// </summary>
        [Fact]
        public void DocxConvertTags_BlockControlBecomesField2007()
        {
            var tagTable = new Dictionary<string, string> { { "id1", Out } };
            // "[name]" is only the visible placeholder; the tag itself comes from the table entry
            // under id1.
            var block = new SdtBlock(new SdtProperties(new Tag { Val = "id1" }), new SdtContentBlock(new Paragraph(new Run(new Text("[name]")))));
            using (CombinedDocument src = new CombinedDocument(CombinedDocument.FILE_TYPE.DOCX))
            {
                src.Docx.AddMainDocumentPart().Document = new Document(new Body(block));
                DocxUtils.UpdateWrTags(src.Docx, tagTable);
                src.Flush();
                using (CombinedDocument fields = DocxUtils.ConvertTags(src, OptionsServer.TAG_FORMAT.FIELD_2007))
                    Assert.Contains(Out, fields.Docx.MainDocumentPart.Document.Body.Elements<Paragraph>().Single().Elements<SimpleField>().Single().Instruction.Value);
            }
        }

        [Fact]
        public void DocxConvertTags_FieldWithQuotesInItsSelectBecomesTheSameTag()
        {
            // The select holds double quotes inside a single-quoted attribute and a backslash,
            // characters that must survive being written into a field instruction and read back;
            // the text form must equal the tag's own text.
            BaseTag tag = BaseTag.factory("<wr:out select='[customer=\"Ines Varga\"]/a\\b'/>", 0, false);
            using (CombinedDocument src = Docx(DocxUtils.MakeTagField(tag)))
            using (CombinedDocument text = DocxUtils.ConvertTags(src, OptionsServer.TAG_FORMAT.TEXT))
                Assert.Equal(tag.toText(), BodyText(text));
        }

        [Fact]
        public void TagTable_RoundTripsAndAddTagTableRenamesTheIds()
        {
            var table = new Dictionary<string, string> { { "a", Out }, { "b", "<wr:endForEach/>" } };
            // The table round-trips through its encoded string form. An empty string reads as an
            // empty table, while any other text that is not a table throws ApplicationException.
            Assert.Equal(table, DocxUtils.GetTagTable(DocxUtils.ConvertToUue(table)));
            Assert.Empty(DocxUtils.GetTagTable(""));
            Assert.Throws<ApplicationException>(() => DocxUtils.GetTagTable("no table"));

            // A fresh folder per run keeps the saved file from clashing with earlier runs.
            string file = Path.Combine(TestSettings.NewFolder(), "t.docx");
            var design = new Dictionary<string, string>();
            using (CombinedDocument doc = Docx(DocxUtils.MakeTagControl(BaseTag.factory(Out, 0, false), design)))
            {
                // a tag table already stored keeps its entries
                DocxUtils.UpdateWrTags(doc.Docx, new Dictionary<string, string> { { "kept", "<wr:endForEach/>" } });
                doc.Flush();
                File.WriteAllBytes(file, doc.Stream.ToArray());
            }
            // AddTagTable works on the saved file and merges the design table into the stored one.
            // The assertions below expect the stored "kept" entry to survive, and the design
            // values to come back under new ids. The body's only Tag must carry that new id.
            DocxUtils.AddTagTable(file, design);
            using (var doc = WordprocessingDocument.Open(file, false))
            {
                var saved = DocxUtils.GetTagTable(doc);
                Assert.Equal("<wr:endForEach/>", saved["kept"]);
                saved.Remove("kept");
                Assert.Equal(design.Values, saved.Values);
                Assert.NotEqual(design.Keys, saved.Keys);
                // Single() also checks that, once "kept" is removed, exactly one design entry is
                // left and the body holds exactly one Tag.
                Assert.Equal(saved.Keys.Single(), doc.MainDocumentPart.Document.Descendants<Tag>().Single().Val.Value);
            }
        }

        [Fact]
        public void FontsFramingAndPaste()
        {
            using (CombinedDocument doc = Docx(new Run(new RunProperties(new RunFonts { Ascii = "Verdana" }), new Text(Out))))
            {
                // AddFonts is expected to add a font table entry for the font named in the run's
                // properties.
                DocxUtils.AddFonts(doc.Docx);
                Assert.Contains(doc.Docx.MainDocumentPart.FontTablePart.Fonts.Elements<Font>(), f => f.Name == "Verdana");
                // The next assertion expects the same document object back exactly when the global
                // framing option is NONE, whatever framing is passed here.
                CombinedDocument framed = DocxUtils.FramePod(doc, "pod", Guid.NewGuid().ToString(), OptionsServer.UDT_FRAMING.BOOKMARK);
                Assert.Contains(Out, BodyText(framed));
                Assert.Equal(OptionsServer.UdtFraming == OptionsServer.UDT_FRAMING.NONE, framed == doc);
                using (CombinedDocument safe = DocxUtils.MakeSafeForPaste(doc))
                    Assert.Contains(Out, BodyText(safe));
            }
            // an inline pod's block control inside a table cell becomes a paragraph in that cell
            var inCell = new SdtBlock(new SdtProperties(new Tag { Val = "pod" }), new SdtContentBlock(new Paragraph(new Run(new Text("pod")))));
            using (var doc = new CombinedDocument(CombinedDocument.FILE_TYPE.DOCX))
            {
                // The block control sits directly in a table cell, not inside a paragraph.
                doc.Docx.AddMainDocumentPart().Document = new Document(new Body(new Table(new TableRow(new TableCell(inCell)))));
                doc.Flush();
                // The expected result is a single paragraph in the cell holding the pod as an
                // inline run control.
                using (CombinedDocument safe = DocxUtils.MakeSafeForPaste(doc))
                    Assert.Equal("pod", safe.Docx.MainDocumentPart.Document.Body.Descendants<TableCell>().Single().Elements<Paragraph>().Single().Descendants<SdtContentRun>().Single().InnerText);
            }
            // one paragraph framed by a content control keeps its properties, outside the control
            var framing = typeof(OptionsServer).GetField("udtFraming", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object was = framing.GetValue(null);
            framing.SetValue(null, OptionsServer.UDT_FRAMING.CONTENT_CONTROL);
            try
            {
                using (CombinedDocument doc = Docx(DocxUtils.MakeTagText(Out)))
                {
                    // Centred justification gives the paragraph properties that must stay as the
                    // paragraph's first child, outside the run control the framing adds.
                    doc.Docx.MainDocumentPart.Document.Body.Elements<Paragraph>().Single().PrependChild(new ParagraphProperties(new Justification { Val = JustificationValues.Center }));
                    doc.Flush();
                    using (CombinedDocument framed = DocxUtils.FramePod(doc, "pod", Guid.NewGuid().ToString(), OptionsServer.UDT_FRAMING.CONTENT_CONTROL))
                    {
                        Paragraph para = framed.Docx.MainDocumentPart.Document.Body.Elements<Paragraph>().Single();
                        Assert.IsType<ParagraphProperties>(para.FirstChild);
                        Assert.Contains(Out, para.Descendants<SdtContentRun>().Single().InnerText);
                    }
                }
            }
            finally
            {
                framing.SetValue(null, was);
            }
        }

        [Fact]
        public void ReplaceStyles_CopiesTheStylesOfTheOtherDocument()
        {
            // Builds a one-paragraph document whose styles part holds a single paragraph style
            // with the given id. The package is disposed before the stream is rewound so that it
            // is written out, and position 0 lets the next reader start at the beginning.
            MemoryStream Make(string styleId)
            {
                var ms = new MemoryStream();
                using (var doc = WordprocessingDocument.Create(ms, WordprocessingDocumentType.Document))
                {
                    doc.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("x")))));
                    doc.MainDocumentPart.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(new Style { StyleId = styleId, Type = StyleValues.Paragraph });
                }
                ms.Position = 0;
                return ms;
            }
            MemoryStream from = Make("FromStyle"), to = Make("ToStyle");
            // ReplaceStyles writes into the second stream. After rewinding, the test expects
            // FromStyle to be its only style, so the styles are replaced rather than merged.
            DocxStyleExporter.ReplaceStyles(from, to);
            to.Position = 0;
            using (var doc = WordprocessingDocument.Open(to, false))
                Assert.Equal("FromStyle", doc.MainDocumentPart.StyleDefinitionsPart.Styles.Elements<Style>().Single().StyleId.Value);
        }

        // ---- flat XML and the other formats ----

        [Fact]
        public void FlatXml_RoundTripsAndConvertsToEachFormat()
        {
            using (CombinedDocument doc = Docx(new Run(new Text("Hello"))))
            {
                // The flat XML form is then turned back into a DOCX three ways: from its string,
                // from a loaded XmlDocument, and from the flat object itself with the last flag
                // true. Each way must give back the same body text.
                var flat = OpenXmlUtils.ToOpenXml(new MemoryStream(doc.Stream.ToArray()), CombinedDocument.FILE_TYPE.DOCX);
                var dom = new XmlDocument();
                dom.LoadXml(flat.ToString());
                foreach (CombinedDocument back in new[] { OpenXmlUtils.ToOpenXml(flat.ToString(), CombinedDocument.FILE_TYPE.DOCX, false), OpenXmlUtils.ToOpenXml(dom, CombinedDocument.FILE_TYPE.DOCX, false), OpenXmlUtils.ToOpenXml(flat, CombinedDocument.FILE_TYPE.DOCX, true) })
                    using (back)
                        Assert.Equal("Hello", BodyText(back));

                Assert.Equal("Hello", OpenXmlUtils.ToTXT(doc, false));
                Assert.Contains("<p>Hello</p>", OpenXmlUtils.ToHTML(doc, false));
                // The RTF export must begin with the RTF header group.
                Assert.StartsWith(@"{\rtf1", OpenXmlUtils.ToRTF(doc, OptionsServer.TAG_FORMAT.TEXT));
                using (CombinedDocument docx = OpenXmlUtils.ToDOCX(doc, OptionsServer.TAG_FORMAT.TEXT))
                    Assert.Equal("Hello", BodyText(docx));
            }
        }

        [Fact]
        public void XlsxConvertTags_HyperlinkTooltipTagsBecomeCellText()
        {
            // The Sheet entry's Id, rSheet, ties it to the worksheet part added with that
            // relationship id. A1's hyperlink carries the tag in its tooltip and an external
            // relationship, while B1's hyperlink has an ordinary tooltip and no relationship.
            var src = new CombinedDocument(CombinedDocument.FILE_TYPE.XLSX);
            var wb = src.Xlsx.AddWorkbookPart();
            wb.Workbook = new S.Workbook(new S.Sheets(new S.Sheet { Name = "S", SheetId = 1, Id = "rSheet" }));
            var sheet = wb.AddNewPart<WorksheetPart>("rSheet");
            var rel = sheet.AddHyperlinkRelationship(new Uri("http://127.0.0.1/"), true);
            sheet.Worksheet = new S.Worksheet(
                new S.SheetData(new S.Row(new S.Cell { CellReference = "A1", DataType = S.CellValues.InlineString, InlineString = new S.InlineString(new S.Text("[name]")) },
                    new S.Cell { CellReference = "B1", DataType = S.CellValues.InlineString, InlineString = new S.InlineString(new S.Text("link")) }) { RowIndex = 1 }),
                new S.Hyperlinks(new S.Hyperlink { Reference = "A1", Tooltip = Out, Id = rel.Id }, new S.Hyperlink { Reference = "B1", Tooltip = "just a link" }));
            src.Flush();

            // The 2007 field format is expected to keep both hyperlinks as they are.
            using (CombinedDocument same = OpenXmlUtils.ConvertTags(src, OptionsServer.TAG_FORMAT.FIELD_2007))
                Assert.Equal(2, same.Xlsx.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<S.Hyperlink>().Count());
            // The text format is expected to move A1's tooltip tag into A1's cell text in place of
            // "[name]", and to drop that hyperlink and its relationship. B1's link is left in
            // place.
            using (CombinedDocument text = OpenXmlUtils.ConvertTags(src, OptionsServer.TAG_FORMAT.TEXT))
            {
                var ws = text.Xlsx.WorkbookPart.WorksheetParts.Single();
                Assert.Equal(new[] { Out, "link" }, ws.Worksheet.Descendants<S.Cell>().Select(c => c.InnerText));
                Assert.Equal("B1", ws.Worksheet.Descendants<S.Hyperlink>().Single().Reference.Value);
                Assert.Empty(ws.HyperlinkRelationships);
            }
        }

        // ---- chart and picture tags ----

        [Fact]
        public void Chart_CreateParseAndUpdate()
        {
            // The tag names only graph 0's select. CreateChart is expected to write the default
            // type column:clustered onto the tag itself, as the next assertion shows.
            var tag = (ChartTag)BaseTag.factory("<wr:chart graph0-select='/root/x'/>", 0, false);
            string xml = ChartHandler.CreateChart(tag, null, 12);
            Assert.Equal("column:clustered", tag.getAttribute("graph0-type"));
            using (CombinedDocument doc = OpenXmlUtils.ToOpenXml(xml, CombinedDocument.FILE_TYPE.DOCX, false))
            {
                // ParseChart reads the tag back out of the chart part in the package.
                ChartTag parsed = ChartHandler.ParseChart(doc.Docx, true);
                Assert.Equal("/root/x", parsed.getAttribute("graph0-select"));
                Assert.Equal("column:clustered", parsed.getAttribute("graph0-type"));
            }
            // Two graph data sets: the first holds series Sales with Q1 = 7 and Q2 = 9, the second
            // holds series Costs with Q1 = 5.
            var data = new global::net.obteren.chart.ChartDataSet(new global::net.obteren.chart.GraphDataSet(new[]
                { new global::net.obteren.chart.ChartSeries("Sales", new[] { new global::net.obteren.chart.PlotPoint("Q1", 7), new global::net.obteren.chart.PlotPoint("Q2", 9) }) }),
                new global::net.obteren.chart.GraphDataSet(new[] { new global::net.obteren.chart.ChartSeries("Costs", new[] { new global::net.obteren.chart.PlotPoint("Q1", 5) }) }));
            // A SELECT_ONLY update with this data is expected to put the first series' name and
            // its value 9 into the chart XML; ">9<" matches 9 as the whole text of an element.
            string updated = ChartHandler.UpdateChart(xml, tag, ChartHandler.CHART_UPDATE.SELECT_ONLY, data, 12);
            using (CombinedDocument doc = OpenXmlUtils.ToOpenXml(updated, CombinedDocument.FILE_TYPE.DOCX, false))
            {
                string chart = doc.Docx.MainDocumentPart.ChartParts.Single().ChartSpace.OuterXml;
                Assert.Contains("Sales", chart);
                Assert.Contains(">9<", chart);
            }
            // every graph's series share one plot area, so their index runs on across graphs
            using (CombinedDocument doc = OpenXmlUtils.ToOpenXml(ChartHandler.CreateChart(tag, data, 12), CombinedDocument.FILE_TYPE.DOCX, false))
                Assert.Equal(new uint[] { 0, 1 }, doc.Docx.MainDocumentPart.ChartParts.Single().ChartSpace.Descendants<DocumentFormat.OpenXml.Drawing.Charts.Index>().Select(x => x.Val.Value));
        }

        [Fact]
        public void Picture_CreateBothWaysUpdateAndPosition()
        {
            BaseTag tag = BaseTag.factory("<wr:out select='/root/img' type='BITMAP'/>", 0, false);
            using (var bmp = new System.Drawing.Bitmap(40, 20))
            {
                // Builds a flat DOCX holding a drawing of the 40 by 20 bitmap; the overload of
                // CreatePict taking a Drawing then reads the tag back from that drawing.
                string xml = PictHandler.CreatePict(tag, bmp, 0);
                using (CombinedDocument doc = OpenXmlUtils.ToOpenXml(xml, CombinedDocument.FILE_TYPE.DOCX, false))
                {
                    Drawing drawing = doc.Docx.MainDocumentPart.Document.Descendants<Drawing>().Single();
                    Assert.Equal("/root/img", PictHandler.CreatePict(drawing).getAttribute("select"));
                }
                using (var bigger = new System.Drawing.Bitmap(80, 40))
                {
                    // Replacing the picture with an 80 by 40 bitmap must still leave a drawing in
                    // the returned XML.
                    string updated = new PictHandler(tag, 0).UpdatePicture(xml, bigger, true);
                    Assert.True(PictHandler.OpenXmlPartHasDrawing(updated));
                }
                // Converting to a positioned picture must leave exactly one Anchor element in the
                // document.
                string anchored = PictHandler.ConvertToPositioned(xml, 1, false, PictHandler.POS_HORZ.COLUMN, 0, PictHandler.POS_VERT.PARA, 0, PictHandler.WRAP.SQUARE);
                using (CombinedDocument doc = OpenXmlUtils.ToOpenXml(anchored, CombinedDocument.FILE_TYPE.DOCX, false))
                    Assert.Single(doc.Docx.MainDocumentPart.Document.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor>());
            }
        }

        // ---- the chart pickers ----

        [Fact]
        public void ChartPickers_CommandsLayoutsAndStyles()
        {
            IChartProvider provider = ChartProviderFactory.ChartProvider;
            ChartTypeCmd[] commands = provider.ChartCommands;
            // The picker's commands leave out stock, yet the loop below still expects layouts for
            // stock.
            Assert.DoesNotContain(commands, c => c.Command == "stock");
            // Sub-command ids take the form "command:sub"; Parent.Parent leads from the
            // sub-command up to its command.
            ChartTypeSubCmd line = ChartTypeCmd.GetSubCmdFromAllGraphs("line:standard");
            Assert.Equal("line", line.Parent.Parent.Command);
            Assert.Equal(ChartSelect.DATA.NUMBER, line.Prompts[1].Allowed);
            Assert.Equal("date", ChartSelect.DataWrapper.Factory(ChartSelect.DATA.DATE).ToString());
            Assert.Equal(ChartSelect.DATA.NUMBER, ChartSelect.ParseData("Number"));
            // The test expects the unlisted bin name "fortnight" to parse as DAY.
            Assert.Equal(ChartSelect.DATE_BIN.DAY, ChartSelect.ParseDateBin("fortnight"));
            foreach (string command in new[] { "column", "line", "pie", "bar", "area", "xy", "stock", "surface", "doughnut", "bubble", "radar" })
            {
                ChartOperation[] layouts = provider.GetChartLayouts(command, "standard");
                Assert.NotEmpty(layouts);
                // Equal distinct and total counts mean no two layouts of one chart type share an
                // id.
                Assert.True(layouts.Select(l => l.Command).Distinct().Count() == layouts.Length, command + ": two layouts with one id");
                Assert.All(layouts, l => Assert.NotNull(l.Thumbnail));
            }
            Assert.Empty(provider.GetChartLayouts("no such chart", ""));
            Assert.Equal(4, provider.GetChartStyles("pie", "standard").Length);
            // a pie has no axes, so no axis titles either; a column chart has both
            SupportedChartProperties pie = provider.GetSupportedChartProps("Pie", "3D");
            Assert.Equal(SupportedChartProperties.HORZ_AXIS_TITLE.NOT_SUPPORTED, pie.HorzAxisTitle);
            Assert.NotEqual(SupportedChartProperties.HORZ_AXIS_TITLE.NOT_SUPPORTED, provider.GetSupportedChartProps("Column", "standard").HorzAxisTitle);
        }

        [Fact]
        public void ChartPickers_AllGraphsKeepsWhatThePickerLeavesOut()
        {
            ChartTypeCmd[] commands = ChartProviderFactory.ChartProvider.ChartCommands;
            // 3d-clustered appears under none of the picker's headers, but it is still found when
            // searching all graphs.
            Assert.DoesNotContain(commands.SelectMany(c => c.SubHeaders).SelectMany(h => h.SubCmds), s => s.Command == "column:3d-clustered");
            Assert.Equal("column", ChartTypeCmd.GetSubCmdFromAllGraphs("column:3d-clustered").Parent.Parent.Command);
        }

        // ---- the small helpers ----

        [Fact]
        public void SmallHelpers_TagInfoExtensionsImagesAndSignatures()
        {
            // ToBaseTag with a node is expected to give a tag whose node is that path.
            var info = new TagInfo(BaseTag.factory(Out, 0, false));
            Assert.Equal("/root/name", info.ToBaseTag("/root/name").getNode());

            // Each report type must map to an extension and back to the same type.
            foreach (var type in new[] { global::net.obteren.api.csharp.Report.REPORT_TYPE.DOCX, global::net.obteren.api.csharp.Report.REPORT_TYPE.PDF, global::net.obteren.api.csharp.Report.REPORT_TYPE.XLSX_TRY_XLS })
                Assert.Equal(type, ExtensionConvert.ToFormat(type.ToExtension()));

            Assert.True(StockImages.TreeImages().Images.Count > 0);
            Assert.True(StockImages.TagIndex(BaseTag.factory(Out, 0, false)) >= 0);

            // A fresh key pair, so the signature below is made with a key other than the one
            // CheckSignature checks against.
            var rsa = new System.Security.Cryptography.RSACryptoServiceProvider(1024);
            var xml = new XmlDocument();
            xml.LoadXml("<license><user>someone</user></license>");
            Assert.False(XmlUtilities.CheckSignature(xml));
            // signed, but not with the key the check trusts
            XmlUtilities.SignXmlDocument(rsa.ToXmlString(true), xml);
            // Signing adds exactly one Signature element, but the check still fails because the
            // key does not match.
            Assert.Equal(1, xml.GetElementsByTagName("Signature").Count);
            Assert.False(XmlUtilities.CheckSignature(xml));
        }
    }
}
