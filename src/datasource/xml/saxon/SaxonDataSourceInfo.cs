using System;
using log4net;
using System.Xml;
using net.obteren.api.csharp;
using net.obteren.datasource;
using net.obteren.env;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenReportsDrivers.net.obteren.AccessProviders;
using ObterenReportsDrivers.net.obteren.datasource.xml;
using Trap = Kailua.net.obteren.utils.Trap;
using Win32 = System.Windows.Forms.IWin32Window;

namespace ElraNo.net.obteren.arrow.datasource.xml.saxon
{
    public class SaxonDataSourceInfo : XmlDataSourceInfo
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SaxonDataSourceInfo));

        #region Constructor...
        /// <summary>
        /// Creats a datasource that is empty.
        /// </summary>
        public SaxonDataSourceInfo() { }

		/// <summary>
		/// Creates a datasource with the given strings.
		/// </summary>
		/// <param name="connectionString">The connection string to the XML database.</param>
		/// <param name="schema">The type of schema the datasource contains.</param>
		/// <param name="schemaConnectionString">The URL or connection string to the schema.</param>
		public SaxonDataSourceInfo(string connectionString, SCHEMA schema, string schemaConnectionString)
			: base(connectionString, schema, schemaConnectionString)
        {
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="src">The datasource to copy.</param>
        private SaxonDataSourceInfo(SaxonDataSourceInfo src) : base(src) { }

        public override IDataSourceInfo Duplicate()
        {
            return new SaxonDataSourceInfo(this);
        }

		/// <summary>
		/// Gets the code generator to use for code generation.
		/// </summary>
		/// <returns></returns>
		public override IDatasourceCodeGenerator GetCodeGenerator()
		{
			return new SaxonDatasourceCodeGenerator(this);
		}

		#endregion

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
						datasource = new SaxonDataSourceImpl(ConnectionString);
					else
					{
						Trap.trap();
						datasource = new SaxonDataSourceImpl(ConnectionString, SchemaConnectionString);
					}
					if (datasets.Count > 0)
					{
						var data = datasets.ToArray();
						if (data.Length > 0)
							((SaxonDataSourceImpl)datasource).Datasets = data;
					}

					return (datasource);
				}
				catch (Exception ex)
				{
					throw new DataConnectionException(ex.Message, ex);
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
                return "XML (XPath 2.0)";
            }
        }

        /// <summary>
        /// The provider factory responsible for this datasource.
        /// </summary>
        public override IDataProviderFactory Factory
        {
            get
            {
                return DataProviderFactory.GetFactory("SaxonDataSourceInfo");
            }
        }

        /// <summary>
        /// The string GUID (no brackets/dashes) for this datasource.
        /// </summary>
        public override string GUID
        {
            get { return "7ebadfe4-5cc8-4103-8be5-b92ef78367fe"; }
        }

        /// <summary>
        /// See if we can connect to the datasource.
        /// </summary>
        /// <param name="status">Status window to check for user cancelling operation.</param>
        /// <returns>True if we could connect.</returns>
        public override bool CanConnect(IOpenDatasourceStatus status)
        {
            datasource = null;
            try
            {
				if (Schema != SCHEMA.url)
					datasource = new SaxonDataSourceImpl(ConnectionString);
				else
					datasource = new SaxonDataSourceImpl(ConnectionString, SchemaConnectionString);
				if (datasets.Count > 0)
				{
					var data = datasets.ToArray();
					if (data.Length > 0)
						((SaxonDataSourceImpl)datasource).Datasets = data;
				}
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                error = ex;
                return false;
            }
            finally
            {
                if (datasource != null)
                    datasource.Close();
                datasource = null;
            }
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
			return BaseFromXml(node, rootdirectory, (connStr, schema, schemaConnStr) => new SaxonDataSourceInfo(connStr, schema, schemaConnStr));
		}

		/// <summary>
		/// Tells the datasource to accept a visitor for code generation.
		/// </summary>
		/// <param name="visitor">The code generator visiting this datasource.</param>
		public override void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor)
		{
			visitor.VisitSaxonDataSource(this);
		}
	}
}
