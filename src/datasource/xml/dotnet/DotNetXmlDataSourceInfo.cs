using System;
using log4net;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using net.obteren.api.csharp;
using net.obteren.datasource;
using net.obteren.env;
using net.obteren.util;
using net.obteren.xmlreport;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenReportsDrivers.net.obteren.AccessProviders;
using ObterenReportsDrivers.net.obteren.datasource.xml;
using AccessProviderFactory = net.obteren.env.AccessProviderFactory;
using BaseTag = net.obteren.tags.BaseTag;
using ChartTag = net.obteren.tags.ChartTag;
using LoadStream = net.obteren.xmlreport.LoadStream;
using Trap = Kailua.net.obteren.utils.Trap;
using Win32 = System.Windows.Forms.IWin32Window;


namespace ElraNo.net.obteren.arrow.datasource.xml.dotnet
{
	/// <summary>
	/// Represents a datasource for the .Net XML driver.
	/// </summary>
	public class DotNetXmlDataSourceInfo : XmlDataSourceInfo
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(XmlDataSourceInfo));

		#region Constructors...
		/// <summary>
		/// Creats a datasource that is empty.
		/// </summary>
		public DotNetXmlDataSourceInfo()
		{
		}

		/// <summary>
		/// Creates a datasource with the given strings.
		/// </summary>
		/// <param name="connectionString">The connection string to the XML database.</param>
		/// <param name="schema">The type of schema the datasource contains.</param>
		/// <param name="schemaConnectionString">The URL or connection string to the schema.</param>
		public DotNetXmlDataSourceInfo(string connectionString, SCHEMA schema, string schemaConnectionString)
			: base(connectionString, schema, schemaConnectionString)
		{
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="src">The datasource to copy.</param>
		private DotNetXmlDataSourceInfo(XmlDataSourceInfo src)
			: base(src)
		{
		}

		#endregion

		/// <summary>
		/// Duplicates all aspects of the datasource.
		/// </summary>
		public override IDataSourceInfo Duplicate()
		{
			return new DotNetXmlDataSourceInfo(this);
		}

		/// <summary>
		/// Gets information about connection properties for this provider.
		/// </summary>
		public override IEnumerable<BaseFullAccessProvider.PropertyInfo> ConnectionProperties
		{
			get
			{
				var preserveWhitespace =
					(StringUtils.getConnectionStringProperty(ConnectionString, "PreserveWhitespace") ?? "").ToLower().Trim();
				if (preserveWhitespace.Length > 0)
					preserveWhitespace = Char.ToUpper(preserveWhitespace[0]) + preserveWhitespace.Substring(1);
				List<BaseFullAccessProvider.PropertyInfo> propInfos = new List<BaseFullAccessProvider.PropertyInfo>();
				propInfos.Add(
					new BaseFullAccessProvider.PropertyInfo("PreserveWhitespace", "Retain whitespace in returned text from nodes", "PreserveWhitespace",
					                                        preserveWhitespace, typeof(bool), false));
				return propInfos;
			}
		}

		/// <summary>
		/// Gets the code generator to use for code generation.
		/// </summary>
		/// <returns></returns>
		public override IDatasourceCodeGenerator GetCodeGenerator()
		{
			return new DotNetXmlDatasourceCodeGenerator(this);
		}

		/// <summary>
		/// Strongly typed version of datasource.
		/// </summary>
		public override IReportDataSource EngineDataSource
		{
			get
			{
				try
				{
					if (datasource != null)
						return datasource;
					if (Schema != SCHEMA.url)
						datasource = new XmlDataSourceImpl(ConnectionString);
					else
						datasource = new XmlDataSourceImpl(ConnectionString, SchemaConnectionString);
					if (datasets.Count > 0)
					{
						var data = datasets.ToArray();
						if (data.Length > 0)
							((XmlDataSourceImpl)datasource).Datasets = data;
					}

					return (datasource);
				}
				catch (Exception ex)
				{
					if (Schema != SCHEMA.url)
						throw new DataConnectionException(string.Format("Connection to: {0}", ConnectionString), ex);
					throw new DataConnectionException(string.Format("Connection to: {0}, schema: {1}", ConnectionString, SchemaConnectionString), ex);
				}
			}
		}

		/// <summary>
		/// Returns the name of this data source driver on screen. May not be null or "".
        /// Also used on command line to look up driver.
		/// </summary>
		/// <returns></returns>
		public override string VendorName
		{
			get
			{
				return "XML (XPath 1.0)";
			}
		}

		/// <summary>
		/// The provider factory responsible for this datasource.
		/// </summary>
		public override IDataProviderFactory Factory
		{
			get
			{
				return DataProviderFactory.GetFactory("XmlDataSourceInfo");
			}
		}

		/// <summary>
		/// The string GUID (no brackets/dashes) for this datasource.
		/// </summary>
		public override string GUID
		{
			get { return "BEE5484C-5CEC-41c2-A8E3-9919317D1432"; }
		}

		/// <summary>
		/// See if we can connect to the datasource.
		/// </summary>
		/// <param name="status">Status window to check for user cancelling operation.</param>
		/// <returns>True if we could connect.</returns>
		public override bool CanConnect(IOpenDatasourceStatus status)
		{
			try
			{
				var xmlSettings = new XmlReaderSettings {DtdProcessing = DtdProcessing.Parse, XmlResolver = null};
				switch (schema)
				{
					case SCHEMA.none:
						xmlSettings.ValidationType = ValidationType.Schema;
						xmlSettings.ValidationFlags |= (XmlSchemaValidationFlags.ProcessInlineSchema | XmlSchemaValidationFlags.ReportValidationWarnings | XmlSchemaValidationFlags.AllowXmlAttributes);
						break;
					case SCHEMA.xsi:
						Trap.trap();
						// schema locations in the document are loaded through the resolver; the DTD is not processed.
						xmlSettings.DtdProcessing = DtdProcessing.Ignore;
						xmlSettings.XmlResolver = new XmlUrlResolver();
						xmlSettings.ValidationType = ValidationType.Schema;
						xmlSettings.ValidationFlags |= (XmlSchemaValidationFlags.ProcessSchemaLocation | XmlSchemaValidationFlags.ReportValidationWarnings | XmlSchemaValidationFlags.AllowXmlAttributes);
						xmlSettings.ValidationEventHandler += SettingsValidationEventHandler;
						break;
					case SCHEMA.url:
						xmlSettings.ValidationType = ValidationType.Schema;
						xmlSettings.ValidationFlags |= (XmlSchemaValidationFlags.ReportValidationWarnings | XmlSchemaValidationFlags.AllowXmlAttributes);
						xmlSettings.ValidationEventHandler += SettingsValidationEventHandler;

						var schemaProvider = AccessProviderFactory.getAccessProvider(SchemaConnectionString);
						var schemaLoadStream =schemaProvider.readImport(SchemaConnectionString, null);
                        XmlSchema xmlSchema =
                            XmlSchema.Read(new global::net.obteren.morph.DotNetInputStream(schemaLoadStream.getStream()), SettingsValidationEventHandler);
						xmlSettings.Schemas.Add(xmlSchema);
						schemaLoadStream.close();
						break;
				}
				validateErrors.Length = 0;
				prevError = "";

				var provider = FullAccessProviderFactory.GetAccessProvider(ConnectionString);
                LoadStream loadStream = provider.readImport(ConnectionString, null);
                using (XmlReader reader = XmlReader.Create(new global::net.obteren.morph.DotNetInputStream(loadStream.getStream()), xmlSettings, Url))
				{
					while (reader.Read())
					{ }
				}
				loadStream.close();

				if (validateErrors.Length > 0)
				{
					string errs = validateErrors.ToString();
					// error messages sometimes get pretty long, and this message sometimes gets put in a tool tip or status bar
					// truncate it to something manageable.
					if (errs.Length > 1024)
						errs = errs.Substring(0, 1024) + "...";
					error = new XmlException(errs);
					return false;
				}
				error = null;
				return true;
			}
			catch (Exception e)
			{
				log.Warn(string.Format("CanConnect ({0}, {1})", ConnectionString, SchemaConnectionString), e);
				var dce = e as DataConnectionException;
				if (dce != null)
				{
					Trap.trap();
					dce.setProperties(ConnectionString, SchemaConnectionString, null);
				}
				else
					e = new DataConnectionException(e.Message, typeof(XmlReader).FullName, ConnectionString, SchemaConnectionString, null, e);
				error = e;
				return false;
			}
		}

		/// <summary>
		/// Holds the last error message, to prevent repeats.
		/// </summary>
		private string prevError;

		/// <summary>
		/// Holds the error messages to return from validation.
		/// </summary>
		private readonly StringBuilder validateErrors = new StringBuilder();

		/// <summary>
		/// Event called for every error/warning found during xml validation.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">Contains the validation info for this error/warning.</param>
		private void SettingsValidationEventHandler(object sender, ValidationEventArgs e)
		{
			// no point printing out same error twice
			if (e.Message == prevError)
				return;
            XmlSchemaValidationException xmlException = e.Exception as XmlSchemaValidationException;

			if (xmlException != null)
				validateErrors.Append(string.Format("{0}; position:{1}, {2}", e.Message, xmlException.LineNumber, xmlException.LinePosition)).Append("; ");
			else
				validateErrors.Append(e.Message).Append("; ");
			prevError = e.Message;
		}


		/// <summary>
		/// Create one of these from an XML node.
		/// </summary>
		/// <param name="node">Node in XML file used to initialize this datasource.</param>
		/// <param name="rootdirectory">Directory of root of document (so we can find relative references) or null if not
		/// in a document (or the document has not been saved).</param>
		/// <returns>The new datasource.</returns>
		internal static IDataSourceInfo FromXml(XmlElement node, string rootdirectory)
		{
			return BaseFromXml(node, rootdirectory,
				(connStr, schema, schemaConnStr) => new DotNetXmlDataSourceInfo(connStr, schema, schemaConnStr));
		}

		/// <summary>
		/// Tells the datasource to accept a visitor for code generation.
		/// </summary>
		/// <param name="visitor">The code generator visiting this datasource.</param>
		public override void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor)
		{
			visitor.VisitXPath10DataSource(this);
		}
	}
}
