// Stand-in for the reporting engine's report classes (template in, report out), as this library calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;

namespace net.obteren.api.csharp
{
    /// <summary>
    /// One run of a template: ProcessSetup, then ProcessData for each data source, then ProcessComplete; GetReport then
    /// returns the output.
    /// </summary>
    public abstract partial class Report : IDisposable
    {
        /// <summary>The output formats.</summary>
        public enum REPORT_TYPE
        {
            generic, DOCX, HTML_WORD_DIV, PDF, PPTX, RTF, SML, TEXT, WML, XLS_TRY_XLSX, XLSX_TRY_XLS, PRINTER
        }

        /// <summary>How tags are written in the template.</summary>
        public enum TAG_STYLE
        {
            TEXT, COLON, FIELDS, FIELD_2007, CONTROL_2007, PPHYPERLINK
        }

        /// <summary>Which of the template's metadata goes into the output.</summary>
        public enum COPY_METADATA
        {
            NONE, NORMAL, COLORIZE
        }

        /// <summary>The parent/child data of a drill down report.</summary>
        public partial class DrillDownInfo
        {
        }

        /// <summary>A data source whose selects are cleaned in the template.</summary>
        public partial class CleanDatasource
        {
            public enum DATASOURCE_TYPE
            {
                ADO, XML, RDL
            }

            public CleanDatasource(DATASOURCE_TYPE type, string name, bool quoteStrings)
            {
                Type = type;
                Name = name;
                QuoteStrings = quoteStrings;
            }

            public DATASOURCE_TYPE Type { get; private set; }
            public string Name { get; private set; }
            public bool QuoteStrings { get; private set; }
        }

        private readonly Stream template;
        private readonly Stream output;
        private readonly Dictionary<string, IReportDataSource> dataSources = new Dictionary<string, IReportDataSource>();
        private byte[] templateData;
        private MemoryStream report;

        protected Report(Stream template) : this(template, null)
        {
        }

        protected Report(Stream template, Stream output)
        {
            this.template = template;
            this.output = output;
            TagStyle = TAG_STYLE.TEXT;
        }

        /// <summary>Set up the engine once per process.</summary>
        public static void Init()
        {
        }

        private static readonly Regex tagRegex = new Regex(@"<\s*wr:[^>]*>", RegexOptions.Singleline);
        private static readonly Regex datasourceRegex = new Regex(@"\bdatasource\s*=\s*[""']([^""']*)[""']");
        private static readonly Regex varDefRegex = new Regex(@"\bvar(?:Status)?\s*=\s*[""']([^""']*)[""']");
        private static readonly Regex varUseRegex = new Regex(@"\$\{\s*([^}.\[\s]+)");

        /// <summary>Read the metrics of a template: the data sources its tags name and the variables they use that no tag defines.</summary>
        public static TemplateMetrics GetMetrics(Stream template)
        {
            TemplateMetrics metrics = new TemplateMetrics();
            MemoryStream data = new MemoryStream();
            template.CopyTo(data);
            metrics.AutoTagData = DesignerData(data.ToArray());
            data.Position = 0;
            List<string> tags = tagRegex.Matches(TemplateText(data)).Cast<Match>().Select(m => System.Net.WebUtility.HtmlDecode(m.Value)).ToList();
            HashSet<string> defined = new HashSet<string>(tags.SelectMany(t => varDefRegex.Matches(t).Cast<Match>()).Select(m => m.Groups[1].Value));
            metrics.Datasources.AddRange(tags.SelectMany(t => datasourceRegex.Matches(t).Cast<Match>()).Select(m => m.Groups[1].Value)
                .Where(name => name.Length > 0).Distinct());
            metrics.Vars.AddRange(tags.SelectMany(t => varUseRegex.Matches(t).Cast<Match>()).Select(m => m.Groups[1].Value)
                .Where(name => !defined.Contains(name)).Distinct());
            return metrics;
        }

        /// <summary>The text of a template: the text of each XML part of an Office (zip) file, else the file read as UTF-8.</summary>
        protected static string TemplateText(Stream template)
        {
            MemoryStream ms = new MemoryStream();
            template.CopyTo(ms);
            byte[] data = ms.ToArray();
            if (data.Length < 2 || data[0] != 'P' || data[1] != 'K')
                return Encoding.UTF8.GetString(data);
            StringBuilder text = new StringBuilder();
            using (Package package = Package.Open(new MemoryStream(data), FileMode.Open, FileAccess.Read))
            {
                foreach (PackagePart part in package.GetParts().Where(p => p.ContentType.EndsWith("xml")))
                {
                    XmlDocument doc = new XmlDocument { XmlResolver = null };
                    using (Stream strm = part.GetStream())
                        doc.Load(strm);
                    if (doc.DocumentElement != null)
                        text.Append(doc.DocumentElement.InnerText).Append('\n');
                }
            }
            return text.ToString();
        }

        public net.obteren.debug.IDebugHandler DebugHandler { get; set; }
        public bool RemoveUnusedFormats { get; set; }
        public bool PreservePodFraming { get; set; }
        public TAG_STYLE TagStyle { get; set; }
        public COPY_METADATA CopyMetadata { get; set; }
        public bool TrackImports { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public bool UseExternalOutputBuilder { get; set; }
        public string Locale { get; set; }
        public int TemplateVersion { get; set; }
        public string BaseDirectory { get; set; }
        public DrillDownInfo TemplateDrillDownInfo { get; set; }

        /// <summary>Read the template.</summary>
        public void ProcessSetup()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                template.CopyTo(ms);
                templateData = ms.ToArray();
            }
        }

        /// <summary>Apply one data source to the template.</summary>
        public void ProcessData(IReportDataSource dataSource, string name)
        {
            dataSources[name ?? ""] = dataSource;
            Apply(dataSource, name);
        }

        /// <summary>Apply all data sources to the template at once.</summary>
        public void ProcessData(IDictionary<string, IReportDataSource> sources)
        {
            foreach (KeyValuePair<string, IReportDataSource> pair in sources)
            {
                dataSources[pair.Key ?? ""] = pair.Value;
                Apply(pair.Value, pair.Key);
            }
        }

        /// <summary>Clean the selects of the given data sources in the template.</summary>
        public void CleanSelects(CleanDatasource[] datasources, DataSourceWrapper.PARAM_MODE parameters, bool fixExpressions)
        {
            Clean(datasources);
        }

        /// <summary>Update the imported pods in the template.</summary>
        public void UpdatePods(List<PodUpdate> updates)
        {
            Update(updates);
        }

        /// <summary>Build the report.</summary>
        public void ProcessComplete()
        {
            report = new MemoryStream();
            byte[] data = Render();
            report.Write(data, 0, data.Length);
            if (output != null)
                report.WriteTo(output);
            report.Position = 0;
        }

        /// <summary>The report built by ProcessComplete.</summary>
        public Stream GetReport()
        {
            if (report != null)
                report.Position = 0;
            return report;
        }

        public void Close()
        {
            if (output != null)
                output.Flush();
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>A Word (docx) report.</summary>
    public partial class ReportDocx : Report
    {
        public ReportDocx(Stream template) : base(template) { }
        public ReportDocx(Stream template, Stream output) : base(template, output) { }
    }

    /// <summary>An HTML report.</summary>
    public partial class ReportHtml : Report
    {
        public enum CSS
        {
            NO_CSS, INCLUDE, LINK, INLINE
        }

        public ReportHtml(Stream template) : base(template) { }
        public ReportHtml(Stream template, Stream output) : base(template, output) { }

        public CSS CssType { get; set; }

        /// <summary>The images of the report.</summary>
        public HtmlBitmap[] Bitmaps { get; private set; } = new HtmlBitmap[0];

        public void SetImagePath(string diskPath, string htmlPath, string filenamePrefix)
        {
            ImageDiskPath = diskPath;
            ImageHtmlPath = htmlPath;
            ImageFilenamePrefix = filenamePrefix;
        }

        public string ImageDiskPath { get; private set; }
        public string ImageHtmlPath { get; private set; }
        public string ImageFilenamePrefix { get; private set; }
    }

    /// <summary>A PDF report.</summary>
    public partial class ReportPdf : Report
    {
        public ReportPdf(Stream template) : base(template) { }
        public ReportPdf(Stream template, Stream output) : base(template, output) { }
    }

    /// <summary>A PowerPoint (pptx) report.</summary>
    public partial class ReportPptx : Report
    {
        public ReportPptx(Stream template) : base(template) { }
        public ReportPptx(Stream template, Stream output) : base(template, output) { }
    }

    /// <summary>An RTF report.</summary>
    public partial class ReportRtf : Report
    {
        public ReportRtf(Stream template) : base(template) { }
        public ReportRtf(Stream template, Stream output) : base(template, output) { }
    }

    /// <summary>A plain text report.</summary>
    public partial class ReportText : Report
    {
        public ReportText(Stream template) : base(template) { }
        public ReportText(Stream template, Stream output) : base(template, output) { }
    }

    /// <summary>An Excel (xlsx) report.</summary>
    public partial class ReportXlsx : Report
    {
        public ReportXlsx(Stream template) : base(template) { }
        public ReportXlsx(Stream template, Stream output) : base(template, output) { }
    }

    /// <summary>A report sent to a printer.</summary>
    public partial class ReportPrinter : Report
    {
        public ReportPrinter(Stream template, string printerName) : base(template)
        {
            PrinterName = printerName;
        }

        public string PrinterName { get; private set; }
    }

    /// <summary>An image of an HTML report.</summary>
    public partial class HtmlBitmap
    {
        public HtmlBitmap(string filename, byte[] filedata)
        {
            Filename = filename;
            Filedata = filedata;
        }

        public string Filename { get; private set; }
        public byte[] Filedata { get; private set; }
    }

    /// <summary>What a template holds: its variables, the data sources it names and the designer's metadata.</summary>
    public partial class TemplateMetrics
    {
        public string AutoTagData { get; set; }
        public List<string> Vars { get; private set; } = new List<string>();
        public List<string> Datasources { get; private set; } = new List<string>();
    }

    /// <summary>An update to make to the pods a template imports.</summary>
    public partial class PodUpdate
    {
        public PodUpdate(string oldSelect, string newSelect)
        {
            OldSelect = oldSelect;
            NewSelect = newSelect;
        }

        /// <summary>The select (file) of the import tags to point elsewhere.</summary>
        public string OldSelect { get; private set; }
        public string NewSelect { get; private set; }
    }
}
