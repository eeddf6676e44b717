using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Kailua.net.obteren.utils;
using log4net;
using net.obteren.api.csharp;
using net.obteren.env;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.ado;
using Kailua.net.obteren.utils.xml;
using ObterenReportsDrivers.net.obteren.datasource.xml;
using XmlException = System.Xml.XmlException;
using XmlReader = System.Xml.XmlReader;
using XmlReaderSettings = System.Xml.XmlReaderSettings;
using ElraNo.net.obteren.arrow.generatecode;

namespace ElraNo.net.obteren.arrow.datasource.xml.xpath1
{
    /// <summary>
    /// XML (XPath 1.0) data source information
    /// </summary>
    public class XPath1DataSourceInfo : XmlDataSourceInfo
    {

        /// <summary>
        /// Default constructor.
        /// </summary>
        public XPath1DataSourceInfo()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="url">URL to connect to.</param>
        /// <param name="schema">The schema enum.</param>
        /// <param name="schemaUrl">The schema URL (if any).</param>
        public XPath1DataSourceInfo(string url, SCHEMA schema, string schemaUrl)
            : base(url, schema, schemaUrl)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="url">URL to connect to.</param>
        /// <param name="credentials">The user ID and password needed to connect.</param>
        /// <param name="schema">The schema enum.</param>
        /// <param name="schemaUrl">The schema URL (if any).</param>
        private XPath1DataSourceInfo(string url, WrCredentials credentials, SCHEMA schema, string schemaUrl)
            : base(url, credentials, schema, schemaUrl)
        {
        }

        /// <summary>
        /// clones the XmlDataSourceInfo
        /// </summary>
        /// <param name="src">The XmlDataSourceInfo to clone.</param>
        private XPath1DataSourceInfo(XmlDataSourceInfo src)
            : base(src)
        {
        }

        #region IDataSourceInfo Members

        /// <summary>
        ///  returns a copy of the DatasourceInfo
        /// </summary>
        /// <returns>Duplicate of the DatasourceInfo</returns>
        public override IDataSourceInfo Duplicate()
        {
            // Copies this object through the base class's copy constructor.
            return new XPath1DataSourceInfo(this);
        }

        /// <summary>
        /// returns the IReportDataSource for this type of database connection\
        /// </summary>
        public override ObterenInterfaces.net.obteren.api.csharp.IReportDataSource EngineDataSource
        {
            // Creates the engine data source once and caches it; each later read returns the same
            // object.
            get
            {
                try
                {
                    if (null != this.datasource)
                        return (datasource);

                    AdvancedConnectionUrl advUrl = AdvancedConnectionInfo;
                    if (null != advUrl)
                    {
                        // An advanced connection is checked first and wins over the plain url and
                        // schema settings.
                        if (AdvancedConnectionUrl.MODE.DATASTREAM == advUrl.Mode)
                        	this.datasource = new XmlDataSourceImpl(advUrl.DataStream, true);
                        else
                        {
	                        Stream stream = FileUtils.GetStream(StringUtils.URLEncode(advUrl.Url), advUrl.HeaderProperties);
                        	this.datasource = new XmlDataSourceImpl(stream, true);
                        }
                    }
                    else
                    {
                        // DTDs are parsed, but with a null XmlResolver no external entities or
                        // DTDs are fetched.
                        XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                        // Every schema mode except url opens the file through an XPath navigator;
                        // url mode opens the data and the schema as two streams.
                        if (Schema != SCHEMA.url)
                            this.datasource = new XmlDataSourceImpl(XmlFileOpen.XPathNavigatorCreate(StringUtils.URLEncode(url), settings, ConnectMode, credentials.Username, credentials.Password));
                        else
                        {
                            Stream xmlStream = FileUtils.GetStream(StringUtils.URLEncode(url), ConnectMode, credentials.Username, credentials.Password);
                            Stream schemaStream = FileUtils.GetStream(StringUtils.URLEncode(schemaUrl), ConnectMode, credentials.Username, credentials.Password);
                            this.datasource = new XmlDataSourceImpl(xmlStream, schemaStream, true);
                        }
                    }
                    // Saved datasets are copied onto the engine data source only when there is at
                    // least one.
                    if (datasets.Count > 0)
                    {
                        XPathDataset[] ds = datasets.ToArray();
                        if (ds.Length > 0)
                            ((XmlDataSourceImpl)datasource).Datasets = ds;
                    }
                    return (this.datasource);
                }
                catch (Exception ex)
                {
                    // Any failure is wrapped in a DataConnectionException that names the URL and
                    // connect mode.
                    throw new DataConnectionException("Connection to: " + url + ", mode: " + ConnectMode + " failed", ex);
                }
            }
        }

        /// <summary>
        /// Gets the name of the vendor.
        /// </summary>
        /// <value>
        /// Name of the vendor (like "Oracle Data Provider .NET" and "Informix Data Source Info).
        /// </value>
        public override string VendorName
        {
            get { return "XML (XPath 1.0)"; }
        }

        /// <summary>
        /// Gets IDataProviderFactory for the IDataSourceInfo.
        /// </summary>
        /// <value>
        /// The IDataProviderFactory.
        /// </value>
        public override IDataProviderFactory Factory
        {
            get { return DataProviderFactory.GetFactory(XPath1DataProviderFactory.FACTORY_NAME); }
        }

        /// <summary>
        /// GUID for this DatasourceInfo class
        /// </summary>
        public override string GUID
        {
            get { return "BEE5484C-5CEC-41c2-A8E3-9919317D1432"; }
        }

        /// <summary>
        /// returns true if we can create the data source (i.e. connect to the DB).<p>
        /// if the connect fails, throws an exception with a description of why, or if the connect
        /// dialog was closed without a connection, return false
        /// </summary>
        /// <param name="status">Thread to update with status of the opening.</param>
        /// <returns>
        /// true if we can connect
        /// </returns>
        public override bool CanConnect(IOpenDatasourceStatus status)
        {
            string workingUrl = null;

            try
            {
                workingUrl = GetActualUrl(null);
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                switch (schema)
                {
                    case SCHEMA.none:
                        // With no schema set, validation still runs, but only against inline
                        // schemas. No event handler is attached here, so a validation error throws
                        // and is caught below.
                        settings.ValidationType = ValidationType.Schema;
                        settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema |
                                                    System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings |
                                                    System.Xml.Schema.XmlSchemaValidationFlags.AllowXmlAttributes;
                        break;
                    case SCHEMA.xsi:
                        settings.ValidationType = ValidationType.Schema;
                        settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation |
                                                    System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings |
                                                    System.Xml.Schema.XmlSchemaValidationFlags.AllowXmlAttributes;
                        settings.ValidationEventHandler += SettingsValidationEventHandler;
                        break;
                    case SCHEMA.url:
                        settings.ValidationType = ValidationType.Schema;
                        settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings |
                                                    System.Xml.Schema.XmlSchemaValidationFlags.AllowXmlAttributes;
                        // The schema has to be loaded into the settings before the data reader is
                        // created from them.
                        using (XmlReader schemaReader = XmlFileOpen.XmlReaderCreate(schemaUrl, settings, ConnectMode, credentials.FullName, credentials.Password))
                            settings.Schemas.Add(null, schemaReader);
                        settings.ValidationEventHandler += SettingsValidationEventHandler;
                        break;
                }
                // Clears what the last test connect left, because the handler appends to these
                // fields.
                validateErrors.Length = 0;
                prevError = "";

                AdvancedConnectionUrl advUrl = AdvancedConnectionInfo;
                if (null != advUrl)
                {
                    Stream stream;
                    if (AdvancedConnectionUrl.MODE.DATASTREAM == advUrl.Mode)
                        stream = advUrl.DataStream;
                    else
                    {
                        stream = FileUtils.GetStream(advUrl.Url, advUrl.HeaderProperties);
                        settings.CloseInput = true;
                    }

                    using (XmlReader reader = XmlReader.Create(stream, settings))
                    {
                        while (reader.Read()) ;
                    }
                }
                else
                {
                    using (XmlReader reader = XmlFileOpen.XmlReaderCreate(workingUrl, settings, ConnectMode, credentials.FullName, credentials.Password))
                    {
                        while (reader.Read()) ;
                    }
                }
                if (validateErrors.Length > 0)
                {
                    var msg = validateErrors.ToString();
                    // Long error lists are cut to 1024 characters and "..." is added.
                    if (msg.Length > 1024)
                        msg = msg.Substring(0, 1024) + "...";
                    error = new XmlException(msg);
                    return (false);
                }
                error = null;
                return (true);
            }
            catch (Exception ex)
            {
                log.Warn("CanConnect (" + url + ")", ex);
                DataConnectionException dce = ex as DataConnectionException;
                if (null != dce)
                {
                    Trap.trap();
                    // An existing DataConnectionException keeps its type and gets the working URL
                    // added; any other exception is wrapped in a new one.
                    dce.setProperties(workingUrl, workingUrl, null);
                }
                else
                    ex = new DataConnectionException(ex.Message, typeof(XmlReader).FullName, workingUrl, workingUrl, null, ex);
                error = ex;
                return (false);
            }
        }

	    private void SettingsValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
	    {
		    // Skips a message that is the same as the one just before it, so repeated errors are
		    // only listed once in a row.
		    if (e.Message == prevError)
			    return;
		    var xmlex = e.Exception as System.Xml.Schema.XmlSchemaValidationException;
		    if (xmlex != null)
		    {
			    validateErrors.Append(string.Format("{0}; position:{1}, {2}", e.Message, xmlex.LineNumber, xmlex.LinePosition)).Append("; ");
		    }
		    else
			    validateErrors.Append(e.Message).Append("; ");
		    prevError = e.Message;
	    }

	    /// <summary>
		/// The previous error message that we reported.
		/// </summary>
		private string prevError;

		/// <summary>
		/// The validation errors when doing test connect..
		/// </summary>
		private readonly StringBuilder validateErrors = new StringBuilder();

        /// <summary>
        /// logging object
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(XmlDataSourceInfo));

        #endregion

        internal static IDataSourceInfo FromXml(XmlElement node, string rootdirectory) 
        {
	        // Relative url and schema-url values are resolved against rootdirectory when it is
	        // given.
	        string url = node.GetAttribute("url");
	        if (!string.IsNullOrEmpty(rootdirectory))
		        url = FileUtils.CombineFullPath(rootdirectory, url);
	        SCHEMA schema;
	        string schemaName = node.GetAttribute("schema");
	        string schemaUrl = null;
	        // A missing or empty schema attribute means SCHEMA.none; schema-url is only read in
	        // url mode.
	        if (string.IsNullOrEmpty(schemaName))
		        schema = SCHEMA.none;
	        else
	        {
		        schema = StringToSchema(schemaName);
		        if (schema == SCHEMA.url)
		        {
			        schemaUrl = node.GetAttribute("schema-url");
			        if (!string.IsNullOrEmpty(rootdirectory))
			        	schemaUrl = FileUtils.CombineFullPath(rootdirectory, schemaUrl);
		        }
	        }

	        List<string> errors = new List<string>();
            // Errors found while reading credentials are collected in this list and not looked at
            // afterwards.
            WrCredentials creds = AdoDataSourceInfo.ReadCredentials(node, errors);

	        XPath1DataSourceInfo ret = new XPath1DataSourceInfo(url, creds, schema, schemaUrl);
	        if (node.HasAttribute("guid"))
		        ret.udtGuid = node.GetAttribute("guid");
	        if (node.HasAttribute("protocol"))
                ret.Protocol = (PROTOCOL)Enum.Parse(typeof(PROTOCOL), node.GetAttribute("protocol"));
            ReadAdvancedConnection(node, ret); 

	        XmlNodeList pierlist = node.SelectNodes("./datasets/dataset");
	        if (null != pierlist && pierlist.Count > 0)
	        {
		        foreach (XmlElement elem in pierlist)
			        ret.AddDataset(new XPathDataset(elem));
	        }

	        return (ret);
        }

        /// <summary>
        /// Visits this node with a visitor class to generate code. This is the definitive method call to call off a visitor.
        /// </summary>
        /// <param name="visitor"></param>
        public override void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor)
        {
            visitor.VisitXPath10DataSource(this);
        }
    }
}
