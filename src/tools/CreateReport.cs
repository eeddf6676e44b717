using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Kailua.net.obteren.utils;
using net.obteren.api.csharp;
using net.obteren.debug;
using net.obteren.datasource;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.utils;
using ElraNo.net.obteren.arrow.utils.options;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;
using ElraNo.Resources;
using Condition = ObterenInterfaces.net.obteren.datasource.FilterCondition.Condition;
using FilterList = ObterenInterfaces.net.obteren.datasource.FilterList;

using log4net;

namespace ElraNo.net.obteren.arrow.tools
{

    public class CreateReport
    {
        //Log
        private static readonly ILog log = LogManager.GetLogger(typeof(CreateReport));

        public class RunReportVariables
        {
            private TemplateVar[] variables;

            public RunReportVariables(TemplateVar[] variables)
            {
                this.variables = variables;
            }

            public TemplateVar[] Variables
            {
                get { return variables; }
                set { variables = value; }
            }
        }

        public class RunReportParams
        {
            public enum CTOR
            {
                COLORIZE,
                LIST_IMPORTS
            }

            /// <summary>
            /// use one of constructors, do not call this directly!
            /// </summary>
            /// <param name="reportType"></param>
            public RunReportParams(Report.REPORT_TYPE reportType)
            {
                ReportType = reportType;
                ApplyDatasources = true;
                LaunchGeneratedReport = true;
                PromptVars = PROMPT_VARS.ALWAYS;
                TagStyle = Report.TAG_STYLE.COLON;
                Parameters = OptionsServer.DatasourceParameters;
                SmartQuote = true;    // put single quotes around param.
                RemoveUnusedStyles = false;
                CopyMetadata = Report.COPY_METADATA.NONE;
                TemplateVersion = 0;
                PromptDirty = true;
                FixExpressions = false;
                UpdateTemplatePods = false;
            }

            /// <summary>
            /// report to colorize the template.
            /// </summary>
            /// <param name="reportType">required template before we are ready</param>
            /// <param name="ctor">required to make signature different than otheres</param>
            public RunReportParams(Report.REPORT_TYPE reportType, CTOR ctor)
            {
                ReportType = reportType;
                TagStyle = OptionsServer.TagStyle;
                Parameters = OptionsServer.DatasourceParameters;
                SmartQuote = false;
                RemoveUnusedStyles = false;
                PromptVars = PROMPT_VARS.ALWAYS;
                CopyMetadata = Report.COPY_METADATA.NORMAL;
                TemplateVersion = 0;
                PromptDirty = true;

                switch (ctor)
                {
                    case CTOR.COLORIZE: // colorize
                        Colorize = true;
                        ApplyDatasources = false;
                        LaunchGeneratedReport = true;
                        CopyMetadata = Report.COPY_METADATA.COLORIZE;
                        break;
                    case CTOR.LIST_IMPORTS: // list imports
                        TrackImports = true;
                        ApplyDatasources = true;
                        LaunchGeneratedReport = false;
                        CopyMetadata = Report.COPY_METADATA.NONE;
                        break;
                }
                FixExpressions = false;
                UpdateTemplatePods = false;
            }

            /// <summary>
            /// report created from one of the export to templates
            /// </summary>
            /// <param name="reportType">extension of the template to be generated</param>
            /// <param name="reportFilename">filename of the template to be generated</param>
            /// <param name="tagStyle">pass null to use default</param>
            /// <param name="parameters">pass null to use default</param>
            public RunReportParams(Report.REPORT_TYPE reportType, string reportFilename, Report.TAG_STYLE tagStyle, DataSourceWrapper.PARAM_MODE parameters, bool smartQuote, bool removeUnusedStyles)
            {
                ApplyDatasources = false;
                LaunchGeneratedReport = false;
                CopyMetadata = Report.COPY_METADATA.COLORIZE;
                PromptVars = PROMPT_VARS.ALWAYS;

                ReportType = reportType;
                ReportFilename = reportFilename;
                TagStyle = tagStyle;
                Parameters = parameters;
                SmartQuote = smartQuote;
                RemoveUnusedStyles = removeUnusedStyles;
                TemplateVersion = 0;
                PromptDirty = true;
                FixExpressions = false;
                UpdateTemplatePods = false;
            }

            /// <summary>
            /// report created from clean datasources.
            /// </summary>
            /// <param name="reportType"></param>
            /// <param name="reportFilename"></param>
            /// <param name="tagStyle"></param>
            /// <param name="parameters"></param>
            public RunReportParams(Report.REPORT_TYPE reportType, string reportFilename, Report.TAG_STYLE tagStyle, DataSourceWrapper.PARAM_MODE parameters, bool smartQuote, bool removeUnusedStyles, string unnamedDataSourceRename)
            {
                ApplyDatasources = false;
                LaunchGeneratedReport = false;
                CopyMetadata = Report.COPY_METADATA.COLORIZE;
                PromptVars = PROMPT_VARS.ALWAYS;

                ReportType = reportType;
                ReportFilename = reportFilename;
                TagStyle = tagStyle;
                Parameters = parameters;
                SmartQuote = smartQuote;
                RemoveUnusedStyles = removeUnusedStyles;
                TemplateVersion = 0;
                PromptDirty = true;
                UnnamedDatasourceRename = unnamedDataSourceRename;
                FixExpressions = false;
                UpdateTemplatePods = false;
            }

            public Report.REPORT_TYPE ReportType { get; private set; }

            /// <summary>
            /// true if datasources should be applied to the report before returning it.
            /// </summary>
            public bool ApplyDatasources { get; set; }

            public string UnnamedDatasourceRename { get; set; }

            public enum PROMPT_VARS
            {
                /// <summary>
                /// prompt for all vars every time
                /// </summary>
                ALWAYS,
                /// <summary>
                /// prompt only when we need them
                /// </summary>
                NECESSARY,
                /// <summary>
                /// never prompt
                /// </summary>
                NEVER
            }

            /// <summary>
            /// what to do with any variables we encounter that have not been defined.
            /// </summary>
            public PROMPT_VARS PromptVars { get; set; }

            /// <summary>
            /// true if just to colorize the template.
            /// </summary>
            public bool Colorize { get; private set; }
            /// <summary>
            /// true if just to clean the template.
            /// </summary>
            public bool CleanDatasources { get; set; }

            /// <summary>
            /// true if just to track the generated template imports.
            /// </summary>
            public bool TrackImports { get; private set; }

            /// <summary>
            /// type of extra sets of metadata to copy to new file.
            /// </summary>
            public Report.COPY_METADATA CopyMetadata { get; set; }

            /// <summary>
            /// set to false if the generated report should NOT be lanuched.
            /// </summary>
            public bool LaunchGeneratedReport { get; set; }

            public bool UpdateTemplatePods { get; set; }

            public string PrinterName { get; set; }

            // -------------- things originally from the report server --------
            /// <summary>
            /// name of the template
            /// </summary>
            public string ReportFilename { get; set; }
            /// <summary>
            /// vertical line (0x007c) or colon (0x003a).  Default colon if null
            /// </summary>
            public Report.TAG_STYLE TagStyle { get; set; }
            /// <summary>
            /// what datasource 'parameters' features to use
            /// </summary>
            public DataSourceWrapper.PARAM_MODE Parameters { get; set; }
            /// <summary>
            /// true if each parameter item t be made quoted ("item")
            /// </summary>
            public bool SmartQuote { get; set; }
            /// <summary>
            /// true if unused styles should be removed from the styles area.
            /// </summary>
            public bool RemoveUnusedStyles { get; set; }
            /// <summary>
            /// template version the user is trying to override.
            /// </summary>
            public int TemplateVersion { get; set; }
            /// <summary>
            /// true if we want to fix expressions which are not in the correct place
            /// </summary>
            public bool FixExpressions { get; set; }
            /// <summary>
            /// updated during process to tell what it is working on
            /// </summary>
            public string ProcessLocation { get; set; }  // works better that way
            /// <summary>
            /// if true, we will prompt user to save report first.
            /// </summary>
            public bool PromptDirty { get; set; }  // works better that way

            /// <summary>
            /// our private instance of Report that is used for running the report
            /// </summary>
            public Report ProcessReport { get; internal set; }

            public IDebugHandler DebugHandler { get; set; }

            /// <summary>
            /// true if we should retain the horizontal framing of the images if they are put to the HTML file.
            /// </summary>
            public bool RetainFraming { get; set; }
            
            /// <summary>
            /// base path of the HTML reports image folder.
            /// </summary>
            public string HtmlImageDiskPath { get; set; }
            /// <summary>
            /// HTML path representing the folder where the images (HtmlImageDiskPath).
            /// </summary>
            public string HtmlImageHtmlPath { get; set; }
            /// <summary>
            /// prefix to add to the image filenames
            /// </summary>
            public string HtmlImageFilenamePrefix { get; set; }

            // /or collection of updates to make to the pods (used in Designer to update files linking to the template).
            public List<PodUpdate> UpdatePodsList { get; set; }
        }

		/// <summary>
		/// code to process the template
		/// </summary>
		/// <param name="props"></param>
		/// <param name="variables">not null to specify you want the variables / dataset filters
		/// replaced.
		/// </param>
		/// <param name="drillDownInfo">A array of ReportDataSource (parent/child), and a arraylist
		/// of a long array (corresponding to the ReportDataSource) and the id.  Pass null if
		/// this is not a drill-down report.</param>
		/// <param name="templateFilename"></param>
		/// <param name="template"></param>
		/// <param name="outStream"></param>
		/// <returns>the generated report (used for printing)</returns>
		public static Report RunReport(RunReportParams props, RunReportVariables variables, DocGlobal docData, Report.DrillDownInfo drillDownInfo, string templateFilename, System.IO.Stream template, System.IO.Stream outStream, IDocumentInfo docInfo = null)
        {
            DataSourceProfileCollection colDatasource = docData.AllDataSources;

            if (log.IsDebugEnabled)
                log.Debug(String.Format("RunReport({0})", templateFilename));

            Report run = null;

            try
            {
                switch (props.ReportType)
                {
                    case Report.REPORT_TYPE.DOCX:
                        run = new ReportDocx(template, outStream);
                        break;
                    case Report.REPORT_TYPE.HTML_WORD_DIV:
                        run = new ReportHtml(template, outStream);
                        if (!String.IsNullOrEmpty(props.HtmlImageDiskPath) && !String.IsNullOrEmpty(props.HtmlImageHtmlPath))
                            ((ReportHtml)run).SetImagePath(props.HtmlImageDiskPath, props.HtmlImageHtmlPath, props.HtmlImageFilenamePrefix);
                        break;
                    case Report.REPORT_TYPE.PDF:
                        run = new ReportPdf(template, outStream);
                        break;
                    case Report.REPORT_TYPE.PRINTER:
                        run = new ReportPrinter(template, props.PrinterName);
                        break;
                    case Report.REPORT_TYPE.PPTX:
                        run = new ReportPptx(template, outStream);
                        break;
                    case Report.REPORT_TYPE.RTF:
                        run = new ReportRtf(template, outStream);
                        break;
                    case Report.REPORT_TYPE.TEXT:
                        run = new ReportText(template, outStream);
                        break;
                    case Report.REPORT_TYPE.XLSX_TRY_XLS:
                        run = new ReportXlsx(template, outStream);
                        break;
                    default:
                        throw new ApplicationException("unknown report extension " + props.ReportType);
                }
                lock (props)
                {
                    props.ProcessReport = run;
                }

                if (props.DebugHandler != null)
                    run.DebugHandler = props.DebugHandler;
                
                run.RemoveUnusedFormats = props.RemoveUnusedStyles;

                run.PreservePodFraming = props.RetainFraming;

                run.TagStyle = props.TagStyle;
                run.CopyMetadata = props.CopyMetadata;
                if (props.TrackImports)
                    run.TrackImports = true;
                run.Description = templateFilename;
                run.UseExternalOutputBuilder = UIOptions.Instance.UseOfficeForOutput;
	      
                string locale = MiscUtils.LocaleAsString;
                if (locale != null)
                    run.Locale = locale;
                if (props.TemplateVersion > 0)
                    run.TemplateVersion = props.TemplateVersion;

                props.ProcessLocation = String.Format(GlobalStrings.CreateReport_ParseTemplate, templateFilename);

                run.ProcessSetup();

                if (props.ApplyDatasources)
                {
                    IDictionary<string, object> templateVars = new Dictionary<string, object>();
                    if (variables != null && variables.Variables != null)
                    {
                        foreach (var varOn in variables.Variables)
                            templateVars.Add(varOn.Name, CreateReport.ConvertFromBI(varOn));
                    }
                    else
                    {
                        foreach (var varOn in docData.TemplateVars)
                            templateVars.Add(varOn.Name, CreateReport.ConvertFromBI(varOn));
                    }


                    if (colDatasource.Count >= 2)
                    {
                        IDictionary<string, IReportDataSource> datasources = new Dictionary<string, IReportDataSource>();
                        // combine all the datasources, and then pass them along.
                        foreach (DataSourceProfile profile in colDatasource)
                        {
                            IReportDataSource ds = null;
                            try {
                                var xds = profile.DataSourceInfo as XmlDataSourceInfo;
                                if (xds != null && (xds.Url.Length == 0))
                                    throw new ApplicationException("Data source " + profile.Name + " has no xml file");

                                profile.DataSourceInfo.ResetConnection();
                                ds = profile.DataSourceInfo.EngineDataSource;

                                ds.Map = templateVars;
                                run.BaseDirectory = profile.CalculateRootPath(System.IO.Path.GetDirectoryName(templateFilename));
                                if (drillDownInfo != null)
                                    run.TemplateDrillDownInfo = drillDownInfo;
                                props.ProcessLocation = String.Format(GlobalStrings.CreateReport_ProcessDatasource, profile.Name);
                                datasources.Add(profile.Name, ds);
                            }
                            catch
                            {
                                if (ds != null)
                                    ds.Close();
                                throw;
                            }
                        }

                        // do every thing.
                        try
                        {
                            run.ProcessData(datasources);
                        }
                        finally
                        {
                            // shut down everything, which release all pointers both file and MS access (which
                            // would otherwise keep file locked
                            IReportDataSource ds = null;
                            foreach (DataSourceProfile profile in colDatasource)
                            {
                                ds = profile.DataSourceInfo.EngineDataSource;
                                if (ds != null)
                                    ds.Close();
                            }
                            GC.Collect();
                        }

                    }
                    else
                    {
                        // only single - for legacy (for now)
                        foreach (DataSourceProfile profile in colDatasource)
                        {
                            IReportDataSource ds = null;
                            try {
                                var xds = profile.DataSourceInfo as XmlDataSourceInfo;
                                if (xds != null && (xds.Url.Length == 0))
                                    throw new ApplicationException("Data source " + profile.Name + " has no xml file");

                                profile.DataSourceInfo.ResetConnection();
                                ds = profile.DataSourceInfo.EngineDataSource;

                                ds.Map = templateVars;
                                run.BaseDirectory = profile.CalculateRootPath(System.IO.Path.GetDirectoryName(templateFilename));
                                if (drillDownInfo != null)
                                    run.TemplateDrillDownInfo = drillDownInfo;
                                props.ProcessLocation = String.Format(GlobalStrings.CreateReport_ProcessDatasource, profile.Name);
                                run.ProcessData(ds, profile.Name);
                            }
                            finally
                            {
                                if (ds != null)
                                    ds.Close();
                            }
                            GC.Collect();   // closing the data may not release till collect
                        }
                    }
                }
                else if (props.CleanDatasources)
                {
                    bool quoteStrings = props.SmartQuote && (props.Parameters != DataSourceWrapper.PARAM_MODE.PASSTHROUGH);

                    // clean these selects
                    List<Report.CleanDatasource> cleanDatasources =
                        new List<Report.CleanDatasource>();
                    foreach (DataSourceProfile profileOn in docData.AllDataSources)
                        cleanDatasources.Add(
                            new Report.CleanDatasource(
                                profileOn.DataSourceInfo is AdoDataSourceInfo ? Report.CleanDatasource.DATASOURCE_TYPE.ADO : profileOn.DataSourceInfo is XmlDataSourceInfo ? Report.CleanDatasource.DATASOURCE_TYPE.XML : Report.CleanDatasource.DATASOURCE_TYPE.RDL,
                                profileOn.Name, quoteStrings));
                    if (cleanDatasources.Count > 0)
                        run.CleanSelects(cleanDatasources.ToArray(), props.Parameters, props.FixExpressions);
                }

                props.ProcessLocation = GlobalStrings.CreateReport_GenerateReport;

                if (props.UpdatePodsList != null)
                    run.UpdatePods(props.UpdatePodsList);

                run.ProcessComplete();
            }
            catch (Exception ex)
            {
                log.Warn(String.Format("RunReport({0})", templateFilename), ex);
                throw;
            }
            finally
            {
                if (template != null)
                    template.Close();
                lock (props)
                {
                    props.ProcessReport = null;
                }
                if (run != null)
                    run.Close();
            }
            return run;
        }

        /// <summary>
        /// convert from binding to engine types.
        /// </summary>
        /// <param name="varOn"></param>
        /// <returns></returns>
        public static object ConvertFromBI(TemplateVar varOn)
        {
            object data = varOn.ActiveValue;
            var oldFilter = data as Filter;
            if (oldFilter != null)
            {
                List<Condition> cons = oldFilter.Ops.Select(opOn => new Condition(opOn.Field.Metadata.FullName, opOn.OpCode, opOn.Value)).ToList();
                FilterCondition nFilter = new FilterCondition(varOn.ActiveSort, varOn.Name, cons, oldFilter.IsAnd);
                if (varOn.VarType == TemplateVariable.VAR_TYPE.DATASET_FILTER)
                    nFilter.setGlobal(varOn.AutoMetadata);
                return nFilter;
            }

            List<VariableValuePair> oldFilterList = data as List<VariableValuePair>;
            if (oldFilterList != null)
            {
                List<object> neList = oldFilterList.Select(item => item.DataElement).ToList();
                FilterList nFilter = new FilterList(varOn.ActiveSort, varOn.Name, neList);
                if (varOn.VarType == TemplateVariable.VAR_TYPE.DATASET_FILTER)
                    nFilter.setGlobal(varOn.AutoMetadata);
                return nFilter;
            }

            VariableValuePair[] entryOldList = data as VariableValuePair[];
            if (entryOldList != null)
            {
                Kailua.net.obteren.utils.Trap.trap();
                var neList = entryOldList.Select(item => item.DataElement).ToList();
                FilterList nFilter = new FilterList(varOn.ActiveSort, varOn.Name, neList);

                if (varOn.VarType == TemplateVariable.VAR_TYPE.DATASET_FILTER)
                    nFilter.setGlobal(varOn.AutoMetadata);
                return nFilter;
            }

            VariableValuePair entryOld = data as VariableValuePair;
            if (entryOld != null)
                return entryOld.DataElement;

            List<object> newList = data as List<object>;
            if (newList != null)
            {
                Kailua.net.obteren.utils.Trap.trap();
                FilterList nFilter = new FilterList(varOn.ActiveSort, varOn.Name, newList);

                if (varOn.VarType == TemplateVariable.VAR_TYPE.DATASET_FILTER)
                    nFilter.setGlobal(varOn.AutoMetadata);
                return nFilter;
            }

            return data;
        }
    }
}
