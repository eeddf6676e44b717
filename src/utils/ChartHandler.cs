/*
 * Builds and updates a single-chart Word document that is carried around as an XML string, with
 * the chart's tag text stored in the drawing's description. CreateChart assembles a one-paragraph
 * docx in memory: CreateParts writes a body holding an inline drawing and a linked chart part with
 * a clustered column chart. It then serialises the package and passes the result to UpdateChart.
 * UpdateChart prunes the tag's attributes, writes the remaining tag text back into the
 * description, and hands the chart XML to ChartUtils.updateChart together with the data.
 * ParseChart reverses the process by reading the tag back from the description and combining it
 * with the chart XML.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.data_objects;
using Drawing = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using net.obteren.chart;

namespace ElraNo.net.obteren.arrow.utils
{
    public class ChartHandler
    {
        /// <summary>
        /// Called by BaseDocument to format the ChartTag. Note that tag is modified.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="chartData"></param>
        /// <param name="templateOfficeVersion"></param>
        /// <returns></returns>
        public static string CreateChart(ChartTag tag, ChartDataSet chartData, int templateOfficeVersion)
        {
            // Attribute-name pattern for a graph's type, filled in below with index 0 for the
            // first graph.
            const string graphType = "graph{0}-type";
            // Only a data set created here is closed in the finally block; a data set supplied by
            // the caller is left open for the caller to close.
            bool needToClose = (chartData == null);
            if (chartData == null)
            {
                string attrGraphType = BaseTag.indexProperty(graphType, 0);
                // With no data supplied, a thumbnail data set is built from the first graph's
                // type, or from "column:clustered" when the tag has no type attribute.
                string type = (tag.containsAttribute(attrGraphType) ? tag.getAttribute(attrGraphType) : "column:clustered");
                chartData = new ThumbnailDataSet(type);
                // This is the tag modification the summary mentions: the default type is written
                // into the tag, so later use of the tag sees the same type the thumbnail was drawn
                // with.
                if (!tag.containsAttribute(attrGraphType))
                    tag.getAttributes().put(attrGraphType, type);
            }

            try
            {
                using (var mem = new System.IO.MemoryStream())
                {
                    using (var document = WordprocessingDocument.Create(mem, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                    {
                        // The main part and the chart part must both exist before validation,
                        // because the drawing refers to the chart by relationship id.
                        CreateParts(document, tag, chartData);

                        OpenXmlUtils.Validate(document);
                        // The package is closed before the stream is read, so that every part is
                        // written into the memory stream first.
                        document.Close();

                        // The stream is rewound so the conversion reads the package from its start
                        // rather than from the end of what was written.
                        mem.Position = 0;
                        string xml = OpenXmlUtils.ToOpenXml(mem, CombinedDocument.FILE_TYPE.DOCX).ToString();
                        // With SELECT_ONLY, UpdateChart prunes the tag, stores its text in the
                        // description and refills the chart from the data set; the string it
                        // returns becomes this method's result.
                        return UpdateChart(xml, tag, CHART_UPDATE.SELECT_ONLY, chartData, templateOfficeVersion);
                    }
                }
            }
            finally
            {
                if (needToClose)
                    chartData.close();
            }
        }

        // Adds child parts and generates content of the specified part.
        private static void CreateParts(DocumentFormat.OpenXml.Packaging.WordprocessingDocument document, ChartTag tag, ChartDataSet chartData)
        {
            MainDocumentPart mainDocumentPart1 = document.AddMainDocumentPart();
            GenerateMainDocumentPart1Content(mainDocumentPart1, tag);

            // "rId4" is the relationship id that the ChartReference in the main document uses, so
            // the two strings must stay identical.
            ChartPart chartPart1 = mainDocumentPart1.AddNewPart<ChartPart>("rId4");
            GenerateChartPart1Content(chartPart1, chartData);
        }

        // Generates content of mainDocumentPart1.
        private static void GenerateMainDocumentPart1Content(DocumentFormat.OpenXml.Packaging.MainDocumentPart mainDocumentPart1, ChartTag tag)
        {
            W.Document document1 = new W.Document();
            W.Body body1 = new W.Body();
            W.Paragraph paragraph1 = new W.Paragraph();
            W.Run run1 = new W.Run();

            W.Drawing drawing1 = new W.Drawing();

            DW.Inline inline1 = new DW.Inline() { DistanceFromTop = (UInt32Value)0U, DistanceFromBottom = (UInt32Value)0U, DistanceFromLeft = (UInt32Value)0U, DistanceFromRight = (UInt32Value)0U };
            // Extent is in EMUs, where 914400 make one inch, so the inline chart is 5 inches wide
            // (4572000) and 3 inches high (2743200).
            DW.Extent extent1 = new DW.Extent() { Cx = 4572000L, Cy = 2743200L };
            DW.EffectExtent effectExtent1 = new DW.EffectExtent() { LeftEdge = 19050L, TopEdge = 0L, RightEdge = 19050L, BottomEdge = 0L };
            // The tag's full text goes into the drawing's description, which is where ParseChart
            // later reads it back from.
            DW.DocProperties docProperties1 = new DW.DocProperties() { Id = (UInt32Value)1U, Name = "AutoTag Chart", Description = tag.toText() };
            DW.NonVisualGraphicFrameDrawingProperties nonVisualGraphicFrameDrawingProperties1 = new DW.NonVisualGraphicFrameDrawingProperties();

            Drawing.Graphic graphic1 = new Drawing.Graphic();

            Drawing.GraphicData graphicData1 = new Drawing.GraphicData() { Uri = "http://schemas.openxmlformats.org/drawingml/2006/chart" };
            // Must match the id given to the chart part in CreateParts, or the drawing points at
            // no chart.
            C.ChartReference chartReference1 = new C.ChartReference() { Id = "rId4" };

            graphicData1.Append(chartReference1);

            graphic1.Append(graphicData1);

            inline1.Append(extent1);
            inline1.Append(effectExtent1);
            inline1.Append(docProperties1);
            inline1.Append(nonVisualGraphicFrameDrawingProperties1);
            inline1.Append(graphic1);

            drawing1.Append(inline1);

            run1.Append(drawing1);

            paragraph1.Append(run1);

            body1.Append(paragraph1);

            document1.Append(body1);

            mainDocumentPart1.Document = document1;
        }

        // Generates content of chartPart1.
        private static void GenerateChartPart1Content(ChartPart chartPart1, ChartDataSet chartData)
        {
            C.ChartSpace chartSpace1 = new C.ChartSpace();
            // Date1904 set to true selects the 1904 date system for any date values in the chart.
            C.Date1904 date19041 = new C.Date1904() { Val = true };
            C.EditingLanguage editingLanguage1 = new C.EditingLanguage() { Val = "en-US" };

            C.Chart chart1 = new C.Chart();

            C.PlotArea plotArea1 = new C.PlotArea();
            C.Layout layout1 = new C.Layout();

            C.BarChart barChart1 = new C.BarChart();
            C.BarDirection barDirection1 = new C.BarDirection() { Val = C.BarDirectionValues.Column };
            barChart1.Append(barDirection1);
            C.BarGrouping barGrouping1 = new C.BarGrouping() { Val = C.BarGroupingValues.Clustered };
            barChart1.Append(barGrouping1);
            // The counter runs across all graphs, not per graph, so every series gets a distinct
            // index and order; two graphs with 2 and 3 series give 0 and 1, then 2, 3 and 4.
            uint i = 0;
            foreach (GraphDataSet graph in chartData.graphs())
            {
                // Series come through a Java-style iterator, so each one is fetched with hasNext
                // and next rather than through foreach.
                java.util.Iterator seriesIter = graph.getSeries();
                while (seriesIter.hasNext())
                {
                    ChartSeries series = (ChartSeries)seriesIter.next();
                    C.BarChartSeries barChartSeries1 = new C.BarChartSeries();
                    C.Index index1 = new C.Index() { Val = i };
                    C.Order order1 = new C.Order() { Val = i };
                    barChartSeries1.Append(index1);
                    barChartSeries1.Append(order1);

                    C.SeriesText seriesText1 = new C.SeriesText();
                    C.NumericValue numericValue1 = new C.NumericValue();
                    // The series title is stored as the literal text of the series name.
                    numericValue1.Text = series.getTitle();
                    seriesText1.Append(numericValue1);

                    C.CategoryAxisData categoryAxisData1 = new C.CategoryAxisData();
                    C.StringLiteral stringLiteral1 = new C.StringLiteral();
                    // Categories and values use the same point count, so both literals describe
                    // the same number of points.
                    C.PointCount pointCount1 = new C.PointCount() { Val = (uint)series.getPlotPoints().Length };
                    stringLiteral1.Append(pointCount1);
                    for (uint p = 0; p < series.getPlotPoints().Length; p++)
                    {
                        C.StringPoint stringPoint1 = new C.StringPoint() { Index = p };
                        C.NumericValue numericValue2 = new C.NumericValue();
                        // Each plot point's first object is written as the category label at the
                        // same index as its value.
                        numericValue2.Text = series.getPlotPoints()[p].getObject(0).ToString();
                        stringPoint1.Append(numericValue2);
                        stringLiteral1.Append(stringPoint1);
                    }
                    categoryAxisData1.Append(stringLiteral1);
                    C.Values values1 = new C.Values();
                    C.NumberLiteral numberLiteral1 = new C.NumberLiteral();
                    C.FormatCode formatCode1 = new C.FormatCode();
                    formatCode1.Text = "General";
                    C.PointCount pointCount2 = new C.PointCount() { Val = (uint)series.getPlotPoints().Length };

                    numberLiteral1.Append(formatCode1);
                    numberLiteral1.Append(pointCount2);
                    for (uint p = 0; p < series.getPlotPoints().Length; p++)
                    {
                        C.NumericPoint numericPoint1 = new C.NumericPoint() { Index = p };
                        C.NumericValue numericValue3 = new C.NumericValue();
                        // The second object is the value; a null leaves the point's value element
                        // with no text instead of writing a string.
                        object pp = series.getPlotPoints()[p].getObject(1);
                        if (pp != null)
                            numericValue3.Text = pp.ToString();
                        numericPoint1.Append(numericValue3);
                        numberLiteral1.Append(numericPoint1);
                    }
                    values1.Append(numberLiteral1);
                    barChartSeries1.Append(seriesText1);
                    barChartSeries1.Append(categoryAxisData1);
                    barChartSeries1.Append(values1);

                    barChart1.Append(barChartSeries1);

                    i++;
                }
            }

            // The bar chart names both axes by id; the category axis takes the first id and
            // crosses the second, and the value axis does the reverse, so all four id values must
            // stay paired.
            C.AxisId axisId1 = new C.AxisId() { Val = (UInt32Value)299214720U };
            C.AxisId axisId2 = new C.AxisId() { Val = (UInt32Value)316227968U };

            barChart1.Append(axisId1);
            barChart1.Append(axisId2);

            C.CategoryAxis categoryAxis1 = new C.CategoryAxis();
            C.AxisId axisId3 = new C.AxisId() { Val = (UInt32Value)299214720U };

            C.Scaling scaling1 = new C.Scaling();
            C.Orientation orientation1 = new C.Orientation() { Val = C.OrientationValues.MinMax };

            scaling1.Append(orientation1);
            C.Delete delete1 = new C.Delete() { Val = false };
            C.AxisPosition axisPosition1 = new C.AxisPosition() { Val = C.AxisPositionValues.Bottom };
            C.TickLabelPosition tickLabelPosition1 = new C.TickLabelPosition() { Val = C.TickLabelPositionValues.NextTo };
            C.CrossingAxis crossingAxis1 = new C.CrossingAxis() { Val = (UInt32Value)316227968U };
            C.Crosses crosses1 = new C.Crosses() { Val = C.CrossesValues.AutoZero };
            C.AutoLabeled autoLabeled1 = new C.AutoLabeled() { Val = true };
            C.LabelAlignment labelAlignment1 = new C.LabelAlignment() { Val = C.LabelAlignmentValues.Center };
            C.LabelOffset labelOffset1 = new C.LabelOffset() { Val = (UInt16Value)100U };

            categoryAxis1.Append(axisId3);
            categoryAxis1.Append(scaling1);
            categoryAxis1.Append(delete1);
            categoryAxis1.Append(axisPosition1);
            categoryAxis1.Append(tickLabelPosition1);
            categoryAxis1.Append(crossingAxis1);
            categoryAxis1.Append(crosses1);
            categoryAxis1.Append(autoLabeled1);
            categoryAxis1.Append(labelAlignment1);
            categoryAxis1.Append(labelOffset1);

            C.ValueAxis valueAxis1 = new C.ValueAxis();
            C.AxisId axisId4 = new C.AxisId() { Val = (UInt32Value)316227968U };

            C.Scaling scaling2 = new C.Scaling();
            C.Orientation orientation2 = new C.Orientation() { Val = C.OrientationValues.MinMax };

            scaling2.Append(orientation2);
            C.Delete delete2 = new C.Delete() { Val = false };
            C.AxisPosition axisPosition2 = new C.AxisPosition() { Val = C.AxisPositionValues.Left };
            C.MajorGridlines majorGridlines1 = new C.MajorGridlines();
            C.NumberingFormat numberingFormat1 = new C.NumberingFormat() { FormatCode = "General", SourceLinked = true };
            C.TickLabelPosition tickLabelPosition2 = new C.TickLabelPosition() { Val = C.TickLabelPositionValues.NextTo };
            C.CrossingAxis crossingAxis2 = new C.CrossingAxis() { Val = (UInt32Value)299214720U };
            C.Crosses crosses2 = new C.Crosses() { Val = C.CrossesValues.AutoZero };
            C.CrossBetween crossBetween1 = new C.CrossBetween() { Val = C.CrossBetweenValues.Between };

            valueAxis1.Append(axisId4);
            valueAxis1.Append(scaling2);
            valueAxis1.Append(delete2);
            valueAxis1.Append(axisPosition2);
            valueAxis1.Append(majorGridlines1);
            valueAxis1.Append(numberingFormat1);
            valueAxis1.Append(tickLabelPosition2);
            valueAxis1.Append(crossingAxis2);
            valueAxis1.Append(crosses2);
            valueAxis1.Append(crossBetween1);

            // Children are appended in the order the chart schema expects (layout, chart, then
            // axes), which the validation in CreateChart and UpdateChart checks.
            plotArea1.Append(layout1);
            plotArea1.Append(barChart1);
            plotArea1.Append(categoryAxis1);
            plotArea1.Append(valueAxis1);

            C.Legend legend1 = new C.Legend();
            C.LegendPosition legendPosition1 = new C.LegendPosition() { Val = C.LegendPositionValues.Right };
            C.Overlay overlay1 = new C.Overlay() { Val = false };

            legend1.Append(legendPosition1);
            legend1.Append(overlay1);
            // With PlotVisibleOnly set, only data in visible cells is plotted.
            C.PlotVisibleOnly plotVisibleOnly1 = new C.PlotVisibleOnly() { Val = true };

            chart1.Append(plotArea1);
            chart1.Append(legend1);
            chart1.Append(plotVisibleOnly1);

            chartSpace1.Append(date19041);
            chartSpace1.Append(editingLanguage1);
            chartSpace1.Append(chart1);

            chartPart1.ChartSpace = chartSpace1;
        }

        /// <summary>
        /// Returns null when the first drawing has no description or the description doesn't parse
        /// to a chart tag. When the document has at least one chart part, the first part's XML is
        /// merged into the tag through ChartUtils.getCombinedTag. Otherwise the parsed tag is
        /// returned as it is.
        /// </summary>
        public static ChartTag ParseChart(WordprocessingDocument docx, bool fullTag)
        {
            DW.DocProperties docProp = docx.MainDocumentPart.Document.Descendants<DW.DocProperties>().FirstOrDefault();
            if (docProp == null || string.IsNullOrEmpty(docProp.Description))
                return null;
            ChartTag tag = BuildTag(docProp.Description);
            if (tag == null)
                return null;
           
            // The condition passed to the trap call holds when the document does not contain
            // exactly one chart part.
            Kailua.net.obteren.utils.Trap.trap(docx.MainDocumentPart.ChartParts.Count() != 1);
            if (docx.MainDocumentPart.ChartParts.Any())
            {
                var chartPart = docx.MainDocumentPart.ChartParts.First();
                string chart = chartPart.ChartSpace.OuterXml;
                return ChartUtils.getCombinedTag(null, tag, chart);
            }
            Kailua.net.obteren.utils.Trap.trap();

            return tag;
        }

        /// <summary>
        /// Any exception from the tag factory yields null, as does a parsed tag that is not a
        /// ChartTag, because of the "as" cast.
        /// </summary>
        private static ChartTag BuildTag(string str)
        {
            ChartTag tag = null;
            try
            {
                tag = BaseTag.factory(str, 0, true, false) as ChartTag;
            }
            catch (Exception)
            {
                return null;
            }

            return tag;
        }

        /// <summary>
        /// In the shown UpdateChart, only ALL_PROPS takes a separate step, a trap call; SELECT_ONLY
        /// and SELECT_AND_GENERAL_PROPS follow the same path.
        /// </summary>
        public enum CHART_UPDATE
        {
            /// <summary>
            /// just the <c>select</c> command
            /// </summary>
            SELECT_ONLY,
            /// <summary>
            /// <c>select</c> and <CODE>source</CODE>
            /// </summary>
            SELECT_AND_GENERAL_PROPS,
            /// <summary>
            /// everything other than those left by <c>getCombinedTag</c>
            /// </summary>
            ALL_PROPS
        };

        /// <summary>
        /// Attribute names that survive the pruning in UpdateChart in addition to the graph
        /// attributes.
        /// </summary>
        static readonly string[] generalProps = { "enabled", "nickname", "description", "datasource" };

        /// <summary>
        /// Called by CombinedDocument to set the data for a combined tag.
        /// </summary>
        /// <param name="openXmlChart"></param>
        /// <param name="tag"></param>
        /// <param name="updateWhat"></param>
        /// <param name="chartData"></param>
        /// <param name="templateOfficeVersion"></param>
        /// <returns>new xml</returns>
        public static string UpdateChart(string openXmlChart, ChartTag tag, CHART_UPDATE updateWhat, ChartDataSet chartData, int templateOfficeVersion)
        {
            Kailua.net.obteren.utils.Trap.trap(tag == null);
            using (CombinedDocument combinedDocument = OpenXmlUtils.ToOpenXml(openXmlChart, CombinedDocument.FILE_TYPE.DOCX, true))
            {
                string number = null;
                if (tag != null)
                {
                    if (updateWhat == CHART_UPDATE.ALL_PROPS)
                    {
                        Kailua.net.obteren.utils.Trap.trap();
                    }

                    // The axis number attribute is read before pruning, because the loop below
                    // removes every non-graph attribute outside generalProps, including this one.
                    number = tag.getAttribute(BaseTag.indexProperty("layout-axis{0}-number", 0));
                    DW.DocProperties docProp = combinedDocument.Docx.MainDocumentPart.Document.Descendants<DW.DocProperties>().First();
                    // The pruning and every later step act on the tag returned by duplicate; it is
                    // that tag whose text is stored and that is passed to ChartUtils.updateChart.
                    tag = (ChartTag)tag.duplicate(1, 0);
                    // Removal goes through the iterator's own remove, which is how a Java map can
                    // shed entries while it is being iterated.
                    for (java.util.Iterator iter = tag.getAttributes().entrySet().iterator(); iter.hasNext(); )
                    {
						java.util.Map.Entry entry = (java.util.Map.Entry)iter.next();
                        string name = (string)entry.getKey();
                        if (generalProps.Contains(name))
                            continue;
                        // Example: "nickname" and "graph0-type" are kept, while "graph0-format"
                        // and "layout-axis0-number" are removed.
                        if (name.StartsWith("graph") && !name.EndsWith("-format"))
                            continue;
                        iter.remove();
                    }
                    docProp.Description = tag.toText();
                }

                Kailua.net.obteren.utils.Trap.trap(combinedDocument.Docx.MainDocumentPart.ChartParts.Count() != 1);

                if (chartData != null && combinedDocument.Docx.MainDocumentPart.ChartParts.Any())
                {
                    var chartPart = combinedDocument.Docx.MainDocumentPart.ChartParts.First();
                    if (!string.IsNullOrEmpty(number))
                    {
                        // Extracts the text between "format:" and the next semicolon;
                        // "format:0.00;x" gives "0.00" because 7 skips the "format:" prefix. If
                        // there is no "format:" marker, the axis format is left untouched.
                        var ix = number.IndexOf("format:");
                        if (ix != -1)
                        {
                            number = number.Substring(ix + 7);
                            ix = number.IndexOf(';');
                            if (ix != -1)
                                number = number.Substring(0, ix);
                            if (number.Length > 0)
                            {
                                // Only category axes positioned at the bottom receive the format.
                                var axes = chartPart.ChartSpace.Descendants<C.CategoryAxis>().Where(elem => (C.AxisPositionValues)elem.AxisPosition.Val == C.AxisPositionValues.Bottom);
                                foreach (C.CategoryAxis axis in axes)
                                {
                                    // When the axis has no format, one is inserted right after
                                    // AxisPosition so that the schema order holds. An existing
                                    // format is replaced only when it is "General", so a specific
                                    // format already on the axis is kept.
                                    if (axis.NumberingFormat == null)
                                    {
                                        C.NumberingFormat format = new C.NumberingFormat() { FormatCode = number, SourceLinked = false };
                                        axis.InsertAfter(format, axis.AxisPosition);
                                    }
                                    else if (axis.NumberingFormat.FormatCode.Value == "General")
                                    {
                                        axis.NumberingFormat.FormatCode.Value = number;
                                        // SourceLinked is set to false so that the given code
                                        // applies instead of the source data's format.
                                        axis.NumberingFormat.SourceLinked.Value = false;
                                    }
                                }
                            }
                        }
                    }

                    string chart = chartPart.ChartSpace.OuterXml;
                    // The chart is passed to ChartUtils.updateChart as XML text, and the returned
                    // text is parsed back into a new ChartSpace that replaces the part's content.
                    chart = ChartUtils.updateChart(chart, tag, chartData, templateOfficeVersion);
                    var doc = new C.ChartSpace(chart);
                    chartPart.ChartSpace = doc;
                }

                combinedDocument.Validate();
                // The package is closed before its stream is converted, so the updated parts are
                // written into the stream first.
                combinedDocument.Docx.Close();
                var xml = OpenXmlUtils.ToOpenXml(combinedDocument.Stream, CombinedDocument.FILE_TYPE.DOCX);
                return xml.ToString();
            }
        }
    }
}
