// Stand-in for the reporting engine's chart types, as this library calls them.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace net.obteren.chart
{
    /// <summary>One point of a series: its values by position (0 the category, 1 the value, ...).</summary>
    public partial class PlotPoint
    {
        /// <summary>
        /// Holds chart data as titled series of plot points. For the designer, ChartProvider draws
        /// one small bar-chart PNG thumbnail for each of its four colours. ChartUtils writes the
        /// series of the first graph into the c:ser elements of DrawingML chart XML, in order, as
        /// strLit or numLit values.
        /// </summary>
        private readonly object[] values;
        public PlotPoint(params object[] values) { this.values = values; }
        public object getObject(int index) => index < values.Length ? values[index] : null;
    }

    public partial class ChartSeries
    {
        private readonly string title;
        private readonly PlotPoint[] points;
        public ChartSeries(string title, PlotPoint[] points) { this.title = title; this.points = points; }
        public string getTitle() => title;
        public PlotPoint[] getPlotPoints() => points;
    }

    public partial class GraphDataSet
    {
        private readonly List<ChartSeries> series;
        public GraphDataSet(IEnumerable<ChartSeries> series) { this.series = series.ToList(); }
        public java.util.Iterator getSeries() => new java.util.ArrayList(series).iterator();
    }

    /// <summary>The data of a chart: one data set per graph.</summary>
    public partial class ChartDataSet
    {
        private readonly GraphDataSet[] graphSets;
        public ChartDataSet(params GraphDataSet[] graphSets) { this.graphSets = graphSets; }
        public GraphDataSet[] graphs() => graphSets;
        public virtual void close() { }
    }

    /// <summary>Sample data for drawing a chart of a type before it has data.</summary>
    public partial class ThumbnailDataSet : ChartDataSet
    {
        public ThumbnailDataSet(string type) : base(new GraphDataSet(new[]
        {
            new ChartSeries("Series 1", new[] { new PlotPoint("A", 4), new PlotPoint("B", 2), new PlotPoint("C", 3) }),
            new ChartSeries("Series 2", new[] { new PlotPoint("A", 2), new PlotPoint("B", 5), new PlotPoint("C", 1) })
        }))
        {
            Type = type;
        }

        public string Type { get; }
    }

    public partial interface IChartResults
    {
        void close();
    }

    public partial class StyleThumbnail
    {
        private readonly string style;
        private readonly byte[] thumbnail;
        private readonly string tooltip;

        public StyleThumbnail(string style, byte[] thumbnail, string tooltip)
        {
            this.style = style;
            this.thumbnail = thumbnail;
            this.tooltip = tooltip;
        }

        public string getStyle() => style;
        public byte[] getThumbnail() => thumbnail;
        public string getTooltip() => tooltip;

        public partial class StyleThumbnailSet
        {
            private readonly java.util.ArrayList thumbnails = new java.util.ArrayList();
            public java.util.List getThumbnails() => thumbnails;
            public void add(StyleThumbnail thumb) => thumbnails.add(thumb);
        }
    }

    /// <summary>Draws charts for the designer.</summary>
    public partial class ChartProvider
    {
        private static readonly Color[] StyleColors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.DarkOrange };

        /// <summary>One thumbnail per colour style of the chart type (the command), as PNG bytes.</summary>
        public virtual StyleThumbnail.StyleThumbnailSet buildThumbnails(string command)
        {
            var set = new StyleThumbnail.StyleThumbnailSet();
            for (int i = 0; i < StyleColors.Length; i++)
            {
                using (var bmp = new Bitmap(48, 36))
                using (var g = Graphics.FromImage(bmp))
                using (var brush = new SolidBrush(StyleColors[i]))
                using (var mem = new MemoryStream())
                {
                    g.Clear(Color.White);
                    for (int bar = 0; bar < 3; bar++)
                        g.FillRectangle(brush, 6 + bar * 14, 30 - (bar + 1) * 8, 10, (bar + 1) * 8);
                    bmp.Save(mem, ImageFormat.Png);
                    set.add(new StyleThumbnail("style" + (i + 1), mem.ToArray(), (command ?? "") + " style " + (i + 1)));
                }
            }
            return set;
        }
    }

    public static partial class ChartUtils
    {
        private static readonly XNamespace C = "http://schemas.openxmlformats.org/drawingml/2006/chart";

        /// <summary>The tag for the chart: the chart's own settings live in its XML, so the tag is kept as given.</summary>
        public static global::net.obteren.tags.ChartTag getCombinedTag(object parent, global::net.obteren.tags.ChartTag tag, string chartXml) => tag;

        /// <summary>
        /// Writes the data into the chart XML: the n-th series of the chart gets the title, categories
        /// and values of the n-th series of the first graph. Without data the chart stays as it is.
        /// </summary>
        public static string updateChart(string chartXml, global::net.obteren.tags.ChartTag tag, ChartDataSet data, int officeVersion)
        {
            var graphs = data?.graphs();
            if (graphs == null || graphs.Length == 0)
                return chartXml;
            var doc = XDocument.Parse(chartXml);
            var series = new List<ChartSeries>();
            for (var it = graphs[0].getSeries(); it.hasNext();)
                series.Add((ChartSeries)it.next());
            var serElems = doc.Descendants(C + "ser").ToList();
            for (int i = 0; i < serElems.Count && i < series.Count; i++)
            {
                var points = series[i].getPlotPoints();
                SetLiteral(serElems[i].Element(C + "tx"), new object[] { series[i].getTitle() }, false);
                SetLiteral(serElems[i].Element(C + "cat"), points.Select(p => p.getObject(0)).ToArray(), false);
                SetLiteral(serElems[i].Element(C + "val"), points.Select(p => p.getObject(1)).ToArray(), true);
            }
            return doc.ToString(SaveOptions.DisableFormatting);
        }

        private static void SetLiteral(XElement parent, object[] values, bool numeric)
        {
            if (parent == null)
                return;
            if (parent.Name.LocalName == "tx")
            {
                parent.RemoveNodes();
                parent.Add(new XElement(C + "v", values[0]?.ToString() ?? ""));
                return;
            }
            parent.RemoveNodes();
            var lit = new XElement(C + (numeric ? "numLit" : "strLit"));
            if (numeric)
                lit.Add(new XElement(C + "formatCode", "General"));
            lit.Add(new XElement(C + "ptCount", new XAttribute("val", values.Length)));
            for (int i = 0; i < values.Length; i++)
                if (values[i] != null)
                    lit.Add(new XElement(C + "pt", new XAttribute("idx", i), new XElement(C + "v", values[i].ToString())));
            parent.Add(lit);
        }
    }
}

namespace net.obteren.xmlreport
{
    public partial class ProcessReport
    {
        private static readonly global::net.obteren.chart.ChartProvider chartProvider = new global::net.obteren.chart.ChartProvider();

        /// <summary>The engine's chart drawer.</summary>
        public static global::net.obteren.chart.ChartProvider getChartProvider() => chartProvider;
    }
}
