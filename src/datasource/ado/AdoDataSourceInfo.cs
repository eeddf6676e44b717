using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using log4net;
using Kailua.net.obteren.utils;
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.antlrwrappers;
using Obteren.Core.Data.parser.languages.sql;
using ElraNo.net.obteren.arrow.datasource.ado.sql;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.rdl;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.utils;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsDrivers.net.obteren.AccessProviders;
using ObterenReportsDrivers.net.obteren.datasource.ado;
using net.obteren.api.csharp;
using net.obteren.datasource.ado;
using net.obteren.env;
using net.obteren.utils.ado;
using net.obteren.tags;
using net.obteren.util;
using net.obteren.xmlreport;
using StringUtils = net.obteren.util.StringUtils;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
	/// <summary>
	/// Some aspects of connecting to a database are the same across all database formats (odbc, sql server, etc ).
	/// </summary>
	public class AdoDataSourceInfo : IDataSourceInfo, ICodeGenerateElement
	{
		/// <summary>
		/// Credentials to connect to the database (with or without authentication).
		/// Should be accessed only by the <code>Credentials</code> property.
		/// </summary>
		protected WrCredentials credentials;

		/// <summary>
		/// machine that is (was?) connecting to the database.
		/// Should be accessed only by the <code>EngineDataSource</code> property.
		/// </summary>
		private IReportDataSource datasource;

		/// <summary>
		/// last server (machine) connection error. 
		/// </summary>
		protected Exception error;

		/// <summary>
		/// root node of the Database this was built for.
		/// </summary>
		protected DatabaseNode root;


		/// <summary>
		/// The datasets defined for this datasource.
		/// </summary>
		protected readonly List<AdoDataset> datasets = new List<AdoDataset>();

		/// <summary>
		/// The GUID we've generated for this connection. This is only set for our user defined types.
		/// </summary>
		protected internal string udtGuid;

		/// <summary>
		/// Everything needed to connect to a specific vendor
		/// (file: scheme: as well as SQL Server, Oracle, etc).
		/// </summary>
		protected WrVendor wrVendor;

		/// <summary>
		/// Server this connects to.
		/// </summary>
		protected IWrServer wrServer;

		/// <summary>
		/// Database this connects to.
		/// </summary>
		protected IWrDatabase wrDatabase;

		/// <summary>
		/// What type of tables to return when building metadata: System, Database objects or both.
		/// </summary>
		protected WrVendor.ELEM_OWNER tableOwner = WrVendor.ELEM_OWNER.SYSTEM_OBJECT | WrVendor.ELEM_OWNER.DATABASE_OBJECT | WrVendor.ELEM_OWNER.TABLE | WrVendor.ELEM_OWNER.VIEW;

		/// <summary>
		/// If we connect with a connection string this is the connnection sting. Otherwise this is null.
		/// </summary>
		protected String connStr;

		/// <summary>
		/// If the user asked to save other credentials (when they saved ours). Note this always starts with "SID"
		/// or thith is empty.
		/// </summary>
		private string[] otherCredentials = new string[0];

		/// <summary>
		/// For debugging and a Work Around for apparent framework bug 95368 this is the number of seconds all select statements delay.
		/// </summary>
		private static readonly int debugDelaySeconds = -1;

		internal static readonly ILog log = LogManager.GetLogger(typeof(AdoDataSourceInfo));

		/// <summary>
		/// Reports the progress of loading the metadata.
		/// </summary>
		public event WrDatabase.LoadStatus loadStatus;

		protected AdoDataSourceInfo()
		{
		}

		static AdoDataSourceInfo()
		{
			var localPath = ConfigurationManager.AppSettings;
			String strDelay = localPath["select-delay"];
			if (null == strDelay)
				return;
			int delay;
			if (!int.TryParse(strDelay, out delay))
				return;
			if (0 < delay && delay < 120) //only makes sense if really huge and shorter than the timeout
				debugDelaySeconds = delay;
		}

		/// <summary>
		/// Create a new AdoDataSourceInfo from the director database connection
		/// </summary>
		/// <param name="vendor"></param>
		/// <param name="connStr"></param>
		public AdoDataSourceInfo(WrVendor vendor, string connStr)
		{
			wrVendor = vendor;

			credentials = (vendor.CanUseTrustedConnection) ? new WrCredentials() : new WrCredentials("", "");
			tableOwner = vendor.ProviderClass == "Oracle.ManagedDataAccess.Client"
				? WrVendor.ELEM_OWNER.SYSTEM_OBJECT
				: WrVendor.ELEM_OWNER.DATABASE_OBJECT;
			tableOwner |= (WrVendor.ELEM_OWNER)(WrVendor.ELEM_OWNER.TABLE | WrVendor.ELEM_OWNER.VIEW);
			ctor(connStr);
		}

		protected void ctor(String connectionString)
		{
			try
			{
				otherCredentials = new string[0];
				connStr = connectionString;
				if (String.IsNullOrEmpty(connectionString))
				{
					wrServer = wrVendor.CreateServer("");
					wrDatabase = wrServer.CreateDatabase("", new WrCredentials());
					return;
				}
				WrConnectionParams wrcb = wrVendor.ConnectionParams(connectionString);
				if (null != wrcb.Provider)
					wrVendor.OdbcProvider = wrcb.Provider;
				wrServer = (null == wrcb.Server) ? wrVendor.CreateServer("") : wrVendor.CreateServer(wrcb.Server);
				credentials = (null == wrcb.Credentials) ? new WrCredentials() : wrcb.Credentials;
				wrDatabase = (null == wrcb.Database)
					? wrServer.CreateDatabase("", credentials)
					: wrServer.CreateDatabase(wrcb.Database, credentials);

			}
			catch (Exception ex)
			{
				if (ex is DataConnectionException)
					throw;
				throw new DataConnectionException("Create datasource", null, connectionString, null, null, ex);
			}
		}

		public AdoDataSourceInfo(WrVendor vendor, String provider, String server, String database, WrCredentials credentials)
		{
			wrVendor = vendor;
			tableOwner = vendor.ProviderClass == "Oracle.ManagedDataAccess.Client"
				? WrVendor.ELEM_OWNER.SYSTEM_OBJECT
				: WrVendor.ELEM_OWNER.DATABASE_OBJECT;
			tableOwner |= (WrVendor.ELEM_OWNER)(WrVendor.ELEM_OWNER.TABLE | WrVendor.ELEM_OWNER.VIEW);
			ctor(provider, server, database, credentials);
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public AdoDataSourceInfo(AdoDataSourceInfo src)
		{
			datasource = src.datasource;
			error = src.error;
			root = null;
			tableOwner = src.tableOwner;
			otherCredentials = src.otherCredentials;
			wrVendor = src.wrVendor;
			datasets = new List<AdoDataset>(src.datasets);
			udtGuid = src.udtGuid;
			if (!string.IsNullOrEmpty(src.connStr))
			{
				credentials = new WrCredentials(src.Credentials);
				ctor(src.connStr);
			}
			else
				ctor((wrVendor.HasProviders ? wrVendor.OdbcProvider : null), (null == src.wrServer) ? null : src.wrServer.Name,
					(null == src.wrDatabase) ? null : src.wrDatabase.Name, src.Credentials);
		}

		private void ctor(String provider, String server, String database, WrCredentials _credentials)
		{
			otherCredentials = new string[0];
			credentials = _credentials;
			if (!string.IsNullOrEmpty(provider))
				wrVendor.OdbcProvider = provider;
			connStr = null;
			wrServer = wrVendor.CreateServer(server);
			wrDatabase = wrServer.CreateDatabase(database, credentials);
		}

		/// <summary>How this is configured in its original form.</summary>
		/// <returns></returns>
		public VendorMetaData VendorMetaData()
		{
			return new AdoVendorMetaData(Vendor);
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public virtual IDataSourceInfo Duplicate()
		{
			return new AdoDataSourceInfo(this);
		}

		/// <summary>
		/// What to get when the ObjectTree asks for tables. Configurable for SQL Servers and Oracle.
		/// </summary>
		public WrVendor.ELEM_OWNER TableOwner
		{
			get { return tableOwner; }
			set { tableOwner = value; }
		}

		public IDatasourceCodeGenerator GetCodeGenerator()
		{
			return new AdoDatasourceCodeGenerator(this);
		}

		/// <summary>returns the query language for the new template v2 formats.</summary>
		/// <exception cref="System.Exception"></exception>
		/// <returns></returns>
		public IQueryLanguage QueryLanguage()
		{
			SqlQueryLanguage r = new SqlQueryLanguage();
			r.GetParser().AddQueryValidator(new SqlQueryValidator(root));
			return r;

		}

		/// <summary>
		/// Used to store additional credentials (if the user asked to save them).
		/// </summary>
		public string[] OtherCredentials
		{
			get { return otherCredentials; }
			set { otherCredentials = value; }
		}

		private bool hasConnectionInfo = true;

		/// <summary>True if we have the connection information (name and password, etc) for the datasource - setting this
		/// in a config will cause the document creation to prompt for this datasource.</summary>
		public bool HasConnectionInfo
		{
			get { return hasConnectionInfo; }
		}

		/// <summary>
		/// The connection to the target, across all platforms.
		/// </summary>
		public IReportDataSource EngineDataSource
		{
			get
			{
				try
				{
					if (null != datasource)
						return datasource;
					datasource = new AdoDataSourceImpl(wrVendor.ProviderClass, ConnectionString);
					RdlDataSourceInfo rdlSource = this as RdlDataSourceInfo;
					Trap.trap(null != rdlSource);
					AdoDataset[] dsa = (null == rdlSource) ? new AdoDataset[0] : AdoDataset.ReadRdl(rdlSource.Name, new FileStream(rdlSource.RdlFilename, FileMode.Open, FileAccess.Read, FileShare.Read));
					if (datasets.Count > 0)
					{
						Trap.trap(0 < dsa.Length);
						AdoDataset[] adataset = datasets.ToArray();
						dsa = adataset;
					}
					if (0 < dsa.Length)
						((AdoDataSourceImpl)datasource).Datasets = dsa;
					return datasource;
				}
				catch (Exception ex)
				{
					throw new DataConnectionException(string.Format("Connection to: {0} failed", StringUtils.removeConnectionStringProperty(ConnectionString, "Password")), ex);
				}
			}
		}

		/// <summary>
		/// The vendor name - OLEDB, ODBC, MySql, etc.
		/// </summary>
		public virtual String VendorName
		{
			get { return wrVendor.Name; }
		}

		/// <summary>
		/// The Connection info to the target.
		/// </summary>
		public string ConnectionInfo
		{
			get { return ConnectionStringNoPassword; }
		}

		/// <summary>
		/// The name of the ADO.NET provider class.
		/// </summary>
		public string FactoryClass
		{
			get { return (null == wrVendor) ? null : wrVendor.ProviderClass; }
		}


		/// <summary>
		/// Factory to create this type of DataProvider.
		/// </summary>
		public virtual IDataProviderFactory Factory
		{
			get { return DataProviderFactory.GetFactory("AdoDataSourceInfo"); }
		}

		/// <summary>
		/// ID of our UDT. Null if we are not a UDT.
		/// </summary>
		public virtual string GUID
		{
			get { return wrVendor.GUID; }
		}

		/// <summary>
		/// A dictionary of the advanced connection properties.
		/// </summary>
		public IDictionary<string, string> AdvancedConnection { get; set; }

		/// <summary>
		/// Build the metadata (tables, columns) of this instance.
		/// </summary>
		public virtual BaseNode BuildNodes(string filename)
		{
			try
			{
				if (null != root && root.Populated)
					return root;
				if (string.IsNullOrEmpty(connStr))
					wrDatabase.LoadMetadata(credentials, tableOwner, loadStatus);
				else
					wrDatabase.LoadMetadata(connStr, tableOwner, loadStatus);
				root = new DatabaseNode(this, loadStatus);
				return root;
			}
			catch (Exception ex)
			{
				if (ex is DataConnectionException)
					throw;
				throw new DataConnectionException("Load metadata", ex);
			}
		}

		#region Query Datasource hook
		/// <summary>
		/// When a datasource does not support queries, this will always be the empty array.
		/// </summary>
		/// <returns>all the Datasets defined thus far; in the order they were created.</returns>
		public DatasetBase[] Datasets
		{
			get
			{
				return datasets.ToArray();
			}
		}

		/// <summary>
		/// Add a dataset.
		/// </summary>
		/// <param name="dataset"></param>
		public void AddDataset(DatasetBase dataset)
		{
			datasets.Add((AdoDataset)dataset);
			ReloadMetadata();
		}

		/// <summary>
		/// Remove a dataset.
		/// </summary>
		/// <param name="datasetName"></param>
		public void RemoveDataset(string datasetName)
		{
			//remove any referencing this dataset
			datasets.RemoveAll((dsOn) => dsOn.Name == datasetName);
			ReloadMetadata();
		}

		/// <summary>
		/// Replace this dataset with a dataset of the same name.
		/// </summary>
		/// <param name="datasetName"></param>
		/// <param name="dataset"></param>
		public void UpdateDataset(string datasetName, DatasetBase dataset)
		{
			int ndx = datasets.FindIndex((dsOn) => dsOn.Name == datasetName);
			datasets[ndx] = (AdoDataset)dataset;
			ReloadMetadata();
		}

		/// <summary>
		/// Reset the connection to the database/machine for this datasource.
		/// </summary>
		public virtual void ResetConnection()
		{
			if (null != datasource)
			{
				datasource.Close();
				datasource = null;
			}
			error = null;
		}

		/// <summary>forces a reload of the metadata (say, if a field was added to the database).</summary>
		public void ReloadMetadata()
		{
			ResetConnection();
			root = null;
		}

		/// <summary>
		/// Checks to see if there is a Build Node.
		/// </summary>
		public bool HasBaseNode
		{
			get
			{
				return null != root;
			}
		}

		/// <summary>
		/// Loads a base node (used after meta-data erasure).
		/// </summary>
		/// <param name="node"></param>
		public void LoadBaseNode(BaseNode node)
		{
			root = node as DatabaseNode;
		}

		#endregion Query Datasource hook

		/// <summary>
		/// The last connection error (if any).
		/// </summary>
		public Exception Error
		{
			get { return error; }
		}

		/// <summary>
		/// Return class that represents the vendor of this DB
		/// </summary>
		public WrVendor Vendor
		{
			get { return wrVendor; }
		}

		/// <summary>
		/// Return class that represents this server.
		/// </summary>
		public IWrServer Server
		{
			get { return wrServer; }
		}

		/// <summary>
		/// Return class that represents this database.
		/// </summary>
		public IWrDatabase Database
		{
			get { return wrDatabase; }
		}

		/// <summary>
		/// The users' credentials.
		/// </summary>
		public WrCredentials Credentials
		{
			get { return credentials; }
			set { credentials = value; }
		}

		/// <summary>
		/// true if we were configured with a full connection string.
		/// </summary>
		public bool UseConnectionString
		{
			get { return !string.IsNullOrEmpty(connStr); }
		}

		/// <summary>
		/// The connection string used by ado.net to connect to the target, across all platforms.
		/// </summary>
		public virtual string ConnectionString
		{
			get { return GetConnStr(true); }
			set { ctor(value); }
		}

		/// <summary>Return all the properties needed to configure this database connection. Will be an empty list if connected with a connection string.</summary>
		public IEnumerable<BaseFullAccessProvider.PropertyInfo> ConnectionProperties { get; }

		/// <summary>
		/// True if any credentials required to connect are missing
		/// </summary>
		public bool NeedCredentials
		{
			get { return null != Credentials && Credentials.IncompleteCredentials; }
		}

		/// <summary>
		/// Get the connectionString from the specified pieces.
		/// </summary>
		private string GetConnStr(bool showPassword)
		{
			if (!string.IsNullOrEmpty(connStr))
				return connStr;
			if (null == wrServer || null == wrServer.Name || null == Credentials)
				return string.Empty;
			if (WrVendor.DATABASE_MODE.DATABASE == wrVendor.DatabaseMode && (null == wrDatabase || null == wrDatabase.Name))
				return string.Empty;
			return wrVendor.ConnectionString(wrServer.Name, (null == wrDatabase) ? null : wrDatabase.Name, Credentials, showPassword);

		}

		/// <summary>
		/// Get the connectionString from the specified pieces - excluding the password.
		/// </summary>
		public virtual string ConnectionStringNoPassword
		{
			get { return GetConnStr(false); }
		}

		/// <summary>described the connection to this database and can be used as a dimly memorable name for it.</summary>
		public String FullName
		{
			get { return ConnectionStringNoPassword; }
		}

		public string UdtGuid
		{
			get { return udtGuid; }
		}

		/// <summary>
		/// Set the Database (required if this is a multi-database vendor) and server. Also resets the Credentials, if passed in.
		/// </summary>
		/// <param name="_provider">opitional (this usually passed in constructor). Can be null.</param>
		/// <param name="_server">required.</param>
		/// <param name="_database">required if this vendor supports multiple databaseas on a server.</param>
		/// <param name="_credentials">required.</param>
		public void SetServerDatabase(String _provider, String _server, String _database, WrCredentials _credentials)
		{
			Trap.trap(null == _server);
			ctor(_provider, _server, _database, _credentials);
		}

		#region network-side

		private static async Task<int> Method(DbConnection conn)
		{
			await conn.OpenAsync();

			return 1;
		}

		private static void ExceptionHandler(Task task)
		{
			var exception = task.Exception;
			throw task.Exception;
		}

		/// <summary>Tests the connection and returns true if the machine is connected to a working database.</summary>
		public virtual bool CanConnect(IOpenDatasourceStatus status)
		{
			String connStrLoc = null;

			try
			{
				connStrLoc = ConnectionString;
				using (WrConnection wrConnection = wrVendor.CreateConnection())
				{
					wrConnection.ConnectionString = connStrLoc;
					DebugPause();
					Task conn = wrConnection.Connection.OpenAsync();
					while (!conn.IsCompleted)
					{
						Thread.Sleep(0);
						Application.DoEvents();
						if (null != status && status.IsCancelled)
							return false;
					}
					if (null != conn.Exception)
						throw conn.Exception.InnerException;
					wrConnection.Close();
				}
				error = null;
				return true;

			}
			catch (Exception ex)
			{
				String serverName = (null == wrServer) ? null : wrServer.Name;
				String databaseName = (null == wrDatabase) ? null : wrDatabase.Name;
				log.Warn(String.Format("CanConnect ({0}, {1}, {2})",
					(null == wrVendor) ? null : wrVendor.Name, serverName, databaseName), ex);
				DataConnectionException dce = ex as DataConnectionException;
				if (null != dce)
				{
					Trap.trap();
					dce.setProperties(connStrLoc, serverName, databaseName);
				}
				else
					ex = new DataConnectionException(ex.Message,
						(null == wrVendor) ? null : wrVendor.ProviderClass, connStrLoc, serverName, databaseName, ex);
				error = ex;
				return false;
			}
		}

		/// <summary>
		/// Get a (new) connection to this server/database.
		/// </summary>
		/// <returns></returns>
		public WrConnection GetConnection()
		{
			WrConnection r = wrVendor.CreateConnection();
			r.ConnectionString = ConnectionString;
			return r;
		}

		/// <summary>
		/// Get all tables for a datasource.
		/// </summary>
		public virtual WrTable[] GetTables()
		{
			try
			{
				if (null != wrDatabase)
				{
					error = null;
					return wrDatabase.Tables;
				}
				Trap.trap();
				return new WrTable[0];
			}
			catch (Exception ex)
			{
				log.Warn(String.Format("GetTables ({0}, {1}, {2})",
					(null == wrVendor) ? null : wrVendor.Name, (null == wrServer) ? null : wrServer.Name, (null == wrDatabase) ? null : wrDatabase.Name), ex);
				error = ex;
				throw;
			}
		}

		/// <summary>
		/// Get all views for a datasource.
		/// </summary>
		public virtual WrView[] GetViews()
		{
			try
			{
				if (null != wrDatabase)
				{
					error = null;
					return wrDatabase.Views;
				}
				Trap.trap();
				return new WrView[0];
			}
			catch (Exception ex)
			{
				log.Warn(String.Format("GetViews ({0}, {1}, {2})",
					(null == wrVendor) ? null : wrVendor.Name, (null == wrServer) ? null : wrServer.Name, (null == wrDatabase) ? null : wrDatabase.Name), ex);
				error = ex;
				throw;
			}
		}

		/// <summary>
		/// Get all columns for a database table.
		/// </summary>
		public virtual WrColumn[] GetColumns(WrBaseTable table)
		{
			try
			{
				error = null;
				return table.Columns;
			}
			catch (Exception ex)
			{
				log.Warn(String.Format("GetColumns ({0}, {1}, {2})",
					(null == wrVendor) ? null : wrVendor.Name, (null == wrServer) ? null : wrServer.Name, (null == wrDatabase) ? null : wrDatabase.Name), ex);
				error = ex;
				throw;
			}
		}

		/// <summary>
		/// Get all the stored procedures for a datasource.
		/// </summary>
		public virtual WrStoredProcedure[] GetStoredProcedures()
		{
			try
			{
				if (null != wrDatabase)
				{
					error = null;
					return wrDatabase.StoredProcedures;
				}
				Trap.trap();
				return new WrStoredProcedure[0];
			}
			catch (Exception ex)
			{
				log.Warn(String.Format("GetStoredProcedure ({0}, {1}, {2})",
					(null == wrVendor) ? null : wrVendor.Name, (null == wrServer) ? null : wrServer.Name, (null == wrDatabase) ? null : wrDatabase.Name), ex);
				error = ex;
				throw;
			}
		}

		/// <summary>
		/// Get all the parameters for a stored procedure.
		/// </summary>
		public virtual WrProcParam[] GetParams(WrStoredProcedure proc)
		{
			try
			{
				if (null != wrDatabase)
				{
					error = null;
					return proc.Parameters;
				}
				Trap.trap();
				return new WrProcParam[0];
			}
			catch (Exception ex)
			{
				log.Warn(String.Format("GetParams ({0}, {1}, {2})",
					(null == wrVendor) ? null : wrVendor.Name, (null == wrServer) ? null : wrServer.Name, (null == wrDatabase) ? null : wrDatabase.Name), ex);
				error = ex;
				throw;
			}
		}

		/// <summary>
		/// Given a variable (dataset) read in one line of the select the variable is based on.
		/// </summary>
		/// <param name="var"></param>
		public string SelectItem(TemplateVar var)
		{
			String selectCheck = var.Dataset.SelectCheck;
			if (!String.IsNullOrEmpty(selectCheck))
				return selectCheck;
			// if not, then add on unary condition to select to get just one line
			SqlStatement sqlSt = SqlParser.Parse(root, var.Dataset.Select);
			SelectComparison newCond = new SelectComparison(sqlSt.Columns[0].FullName, "=", "${" + var.Name + "}");
			if (0 == sqlSt.Wheres.Comparisons.Count || sqlSt.Wheres.AndOp)
			{
				Trap.trap(!sqlSt.Wheres.AndOp); // they can't have both 'and' and 'or'
				sqlSt.Wheres.AndOp = true;
				sqlSt.Wheres.Comparisons.Add(newCond);
			}
			else
			{
				Trap.trap();
				List<SelectWhereBase> orcond = new List<SelectWhereBase>(sqlSt.Wheres.Comparisons);
				sqlSt.Wheres.AndOp = true;
				sqlSt.Wheres.Comparisons.Clear();
				sqlSt.Wheres.Comparisons.Add(newCond);
				// the or-ed conditions stay together, as one condition beside the new one
				SelectWhere orWhere = new SelectWhere { AndOp = false };
				foreach (SelectWhereBase replace in orcond)
					orWhere.Comparisons.Add(replace);
				sqlSt.Wheres.Comparisons.Add(orWhere);
			}
			return sqlSt.SqlSelect;
		}

		/// <summary>
		/// Given a variable (dataset) read in the number of lines the variable is based on.
		/// </summary>
		/// <param name="var"></param>
		public string SelectCount(TemplateVar var)
		{
			if (!String.IsNullOrEmpty(var.Dataset.SelectCount))
				return var.Dataset.SelectCount;
			return Vendor.ConvertSelect(var.Dataset.Select + " count");
		}

		/// <summary>
		/// Takes a select string and adds a modifier to get max number of rows for this DB.
		/// </summary>
		/// <param name="select"></param>
		/// <param name="maxRows"></param>
		/// <returns></returns>
		public String SelectTopN(String select, int maxRows)
		{
			return Vendor.ConvertSelect(String.Format("{0} top {1}", select, maxRows));
		}


		#endregion network-side

		/// <summary>
		/// Save off the data source info.
		/// </summary>
		/// <param name="xmlWriter">the node to append info to</param>
		/// <param name="rootdirectory">the location of the mapping file, enabling local servers (non absolute) to be saved off
		/// in a way they can be found again. Should be null if the current version of the utility will be unable to read the file.</param>
		/// <param name="saveOtherCred">if true save the connection information for other users (encrypted) in the XML mapping file.</param>
		public virtual void ToXml(XmlWriter xmlWriter, String rootdirectory, bool saveOtherCred)
		{
			xmlWriter.WriteAttributeString("provider-class", wrVendor.ProviderClass);
			xmlWriter.WriteAttributeString("provider-name", VendorName);
			if (!string.IsNullOrEmpty(udtGuid))
				xmlWriter.WriteAttributeString("guid", udtGuid);
			xmlWriter.WriteAttributeString("table-owner", "" + (int)tableOwner);
			// for some reason the Server.ConnectionString uses .\SQLEXPRESS instead of envname\SQLEXPRESS, so just use the servername.
			if (wrVendor.HasProviders && (null != wrVendor.OdbcProvider) && (!String.IsNullOrEmpty(wrVendor.OdbcProvider)))
				xmlWriter.WriteAttributeString("provider", wrVendor.OdbcProvider);
			if (!OptionsServer.IsSaveConnectionInfo)
			{
				// if no datasource then we just tell the user to connect to the (previously) configured datasource.
				xmlWriter.WriteAttributeString("connection", "prompt");
			}
			else if (!string.IsNullOrEmpty(wrServer.Name) && !UseConnectionString)
			{
				if (wrServer.Name.Length > 2)
				{
					if ((wrServer.Name[1] == ':') && (wrServer.Name.IndexOf('.') != -1) && !String.IsNullOrEmpty(rootdirectory) &&
						(FileUtils.FilenameType.WINDOWS_UNC != FileUtils.GetFilesystemType(wrServer.Name)))
					{
						String relative = FileUtils.RelativePath(rootdirectory, wrServer.Name);
						if (!Path.IsPathRooted(relative) && File.Exists(FileUtils.CombineFullPath(rootdirectory, relative)))
							xmlWriter.WriteAttributeString("server-file", relative);
					}
				}
				xmlWriter.WriteAttributeString("server", wrServer.Name);
				if (!String.IsNullOrEmpty(wrDatabase.Name))
					xmlWriter.WriteAttributeString("database", wrDatabase.Name);
				WriteCredentials(xmlWriter, credentials, otherCredentials, saveOtherCred);
			}
			else
				xmlWriter.WriteAttributeString("connection-string", WriteCredentials(xmlWriter, ConnectionString, otherCredentials, true, saveOtherCred));

			if (0 == Datasets.Length)
				return;
			xmlWriter.WriteStartElement("datasets");
			foreach (DatasetBase dataset in Datasets)
				dataset.ToXml(xmlWriter);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Given (the description of) a query, figure out what type of query we are. For ODBC we look for a trailing ")" or '}".
		/// </summary>
		/// <param name="query"></param>
		/// <param name="tag"></param>
		/// <returns></returns>
		public DataSourceUtils.QUERY_MODE GetQueryMode(string query, BaseTag tag)
		{
			return DataSourceUtils.GetQueryMode(DataSourceUtils.SELECT_TYPE.SQL, query, tag);
		}

		/// <summary>
		/// report has completed.
		/// </summary>
		public void Close()
		{
			if (null != datasource)
			{
				datasource.Close();
				datasource = null;
			}
		}


		/// <summary>
		/// Create a database object from the XML saved off by a previous version.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="rootdirectory"></param>
		/// <returns></returns>
		public static IDataSourceInfo FromXml(XmlElement node, string rootdirectory)
		{
			String providerClass = node.GetAttribute("provider-class");
			String providerName = node.GetAttribute("provider-name");
			// nicely handle special transitions due to them changing provider names to have the ".Net 4.0" notation added
			WrProviderFactories.AdjustProvider(ref providerClass, ref providerName);

			WrVendor vendor;
			if (providerName.ToLower().Equals("access (odbc)"))
				vendor = WrProviderFactories.CreateProvider(providerName);
			else if (providerName.ToLower().Equals("excel (oledb)"))
				vendor = WrProviderFactories.CreateProvider(providerName);
			else if (providerName.ToLower().Equals("sharepoint list (oledb)"))
				vendor = WrProviderFactories.CreateProvider(providerName);
			else if (providerName.ToLower().Equals("sharepoint list"))
				vendor = WrProviderFactories.CreateProvider(providerName);
			else if (providerName.ToLower().Equals("redshift"))
				vendor = WrProviderFactories.CreateProvider(providerName);
			else
				vendor = WrProviderFactories.CreateProvider(providerClass);
			if (!vendor.IsInstalled)
				throw new DataProviderException(providerClass, DataProviderException.PROBLEM.NO_CONNECTOR);

			AdoDataSourceInfo cd;
			if (node.HasAttribute("connection") && ("prompt" == node.GetAttribute("connection")))
			{
				cd = new AdoDataSourceInfo(vendor, "") {hasConnectionInfo = false};
				var provider = (node.HasAttribute("provider")) ? node.GetAttribute("provider") : null;
				if (!String.IsNullOrEmpty(provider))
					cd.wrVendor.OdbcProvider = provider;
			}
			else if (node.HasAttribute("connection-string"))
			{
				var otherConnCredentials = new List<String>();
				cd = new AdoDataSourceInfo(vendor, ReadCredentials(node.GetAttribute("connection-string"), node, otherConnCredentials));
				if (otherConnCredentials.Count > 0)
					cd.OtherCredentials = otherConnCredentials.ToArray();
			}
			else
			{
				var provider = (node.HasAttribute("provider")) ? node.GetAttribute("provider") : null;
				var database = (node.HasAttribute("database")) ? node.GetAttribute("database") : null;
				String server = (node.HasAttribute("server-file")) ? node.GetAttribute("server-file") : null;
				if (String.IsNullOrEmpty(rootdirectory) || String.IsNullOrEmpty(server))
					server = node.GetAttribute("server");
				else
				{
					server = FileUtils.CombineFullPath(rootdirectory, server);
					if (!File.Exists(server))
						server = node.GetAttribute("server");
				}
				var otherCredentialsList = new List<String>();
				WrCredentials credentials = ReadCredentials(node, otherCredentialsList);
				cd = new AdoDataSourceInfo(vendor, provider, server, database, credentials);
				if (otherCredentialsList.Count > 0)
					cd.OtherCredentials = otherCredentialsList.ToArray();
			}
			if (node.HasAttribute("guid"))
				cd.udtGuid = node.GetAttribute("guid");
			if (node.HasAttribute("table-owner"))
				cd.TableOwner = (WrVendor.ELEM_OWNER)Convert.ToInt32(node.GetAttribute("table-owner"));
			XmlNodeList nodes = node.SelectNodes("./datasets/dataset");
			if (null != nodes && nodes.Count > 0)
			{
				foreach (XmlElement childNode in nodes)
					cd.AddDataset(new AdoDataset(childNode));
			}
			return cd;
		}

		/// <summary>
		/// Save off the data source credentials into the config file (or perhaps doNotSave value and remove credentials).
		/// </summary>
		/// <param name="xmlWriter">the node to append info to</param>
		/// <param name="credentials"></param>
		/// <param name="otherCredentials"></param>
		/// <param name="saveOtherCred">if true save the connection information for other users (encrypted) in the XML mapping file.</param>
		public static void WriteCredentials(XmlWriter xmlWriter, WrCredentials credentials, String[] otherCredentials, bool saveOtherCred)
		{
			if (credentials.UseWindowsIdentity)
				xmlWriter.WriteAttributeString("windows-identity", "true");
			else
			{
				switch (OptionsServer.DatasourceCredentials)
				{
					case OptionsServer.DATASOURCE_CREDENTIALS.ENCRYPTED:
						xmlWriter.WriteAttributeString("credentials", "encrypted");
						WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
						String sid = Sid(windowsIdentity);
						sid = "SID-" + HttpUtility.HtmlEncode(sid);

						if (saveOtherCred && (null != otherCredentials))
						{
							foreach (String other in otherCredentials)
							{
								var ndx = other.IndexOf('=');
								var key = other.Substring(0, ndx);
								if (key == sid)
									continue;
								xmlWriter.WriteAttributeString(key, other.Substring(ndx + 1));
							}
						}
						if (!credentials.IncompleteCredentials && !credentials.UseWindowsIdentity)
							xmlWriter.WriteAttributeString(sid, MiscUtils.EncryptCredentials(credentials));
						break;
					case OptionsServer.DATASOURCE_CREDENTIALS.DO_NOT_STORE:
						xmlWriter.WriteAttributeString("credentials", "prompt");
						break;
					default:
						xmlWriter.WriteAttributeString("username", credentials.Username);
						xmlWriter.WriteAttributeString("password", credentials.Password);
						if (credentials.HasSecurityToken)
							xmlWriter.WriteAttributeString("security-token", credentials.SecurityToken);
						break;
				}
			}
		}

		/// <summary>
		/// Save off the data source credentials into the config file OR to the connection string.
		/// </summary>
		/// <param name="xmlWriter">the node to append info to</param>
		/// <param name="connectionString"></param>
		/// <param name="otherCredentials"></param>
		/// <param name="writeToXml">false if we are not goiong to write it to an xml node and will just update the connection string.</param>
		/// <param name="saveOtherCred">if true save the connection information for other users (encrypted) in the XML mapping file.</param>
		public static String WriteCredentials(XmlWriter xmlWriter, string connectionString, String[] otherCredentials, bool writeToXml, bool saveOtherCred)
		{
			switch (OptionsServer.DatasourceCredentials)
			{
				case OptionsServer.DATASOURCE_CREDENTIALS.ENCRYPTED:
					if (writeToXml)
						xmlWriter.WriteAttributeString("credentials", "encrypted");
					WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
					String sid = Sid(windowsIdentity);
					sid = "SID-" + HttpUtility.HtmlEncode(sid);

					if (saveOtherCred && (null != otherCredentials))
					{
						foreach (String other in otherCredentials)
						{
							var ndx = other.IndexOf('=');
							var key = other.Substring(0, ndx);
							if (key == sid)
								continue;
							if (writeToXml)
								xmlWriter.WriteAttributeString(key, other.Substring(ndx + 1));
						}
					}
					String username = StringUtils.getConnectionStringProperty(connectionString, "Username") ?? "";
					String password = StringUtils.getConnectionStringProperty(connectionString, "Password") ?? "";
					if (0 < password.Length)
					{
						if (writeToXml)
							xmlWriter.WriteAttributeString(sid, MiscUtils.EncryptCredentials(username, password));
					}
					return StringUtils.removeConnectionStringProperty(connectionString, "Password");
				case OptionsServer.DATASOURCE_CREDENTIALS.DO_NOT_STORE:
					if (writeToXml)
						xmlWriter.WriteAttributeString("credentials", "prompt");
					return StringUtils.removeConnectionStringProperty(connectionString, "Password");
			}
			return connectionString;
		}

		/// <summary>
		/// Read the data source credentials from the node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="allCredentials">if not null will be filled with all credentials in this node - returned to us.</param>
		/// <returns>found credentials for the Windows user; if not found new username/password.</returns>
		public static WrCredentials ReadCredentials(XmlElement node, ICollection<String> allCredentials)
		{
			if (allCredentials.Count == 0)
				ReadAllCredentials(node, allCredentials);
			if (node.HasAttribute("windows-identity"))
				return new WrCredentials();
			WrCredentials credentials;
			switch (node.GetAttribute("credentials"))
			{
				case "":
					if (node.HasAttribute("security-token"))
						credentials = new WrCredentials(node.GetAttribute("username"), node.GetAttribute("password"), node.GetAttribute("security-token"),
						                                WrCredentials.TOKEN_TYPE.EC2_TOKEN);
					else
						credentials = new WrCredentials(node.GetAttribute("username"), node.GetAttribute("password"));
					break;
				case "encrypted":
					Trap.trap();
					WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
					String sid = Sid(windowsIdentity);
					sid = "SID-" + HttpUtility.HtmlEncode(sid);
					String encrypted = node.GetAttribute(sid);
					if (!String.IsNullOrEmpty(encrypted))
					{
						credentials = MiscUtils.DecryptCredentials(encrypted);
						if (null != credentials)
							break;
					}
					credentials = new WrCredentials(WrCredentials.CREDENTIALS_MODE.PROMPT);
					break;
				default:
					Trap.trap();
					credentials = new WrCredentials(WrCredentials.CREDENTIALS_MODE.PROMPT);
					break;
			}

			return credentials;
		}

		/// <summary>
		/// Read the data source credentials from the node into the connection string. These are not always required.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <param name="node"></param>
		/// <param name="allCredentials">if not null will be filled with all credentials in this node - returned to us.</param>
		/// <returns>the new updated connection string.</returns>
		public static string ReadCredentials(string connectionString, XmlElement node, ICollection<String> allCredentials)
		{
			if (allCredentials.Count == 0)
				ReadAllCredentials(node, allCredentials);
			switch (node.GetAttribute("credentials"))
			{
				case "prompt":
					return StringUtils.removeConnectionStringProperty(connectionString, "Password");
				case "encrypted":
					WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
					String sid = Sid(windowsIdentity);
					sid = "SID-" + HttpUtility.HtmlEncode(sid);
					String encrypted = node.GetAttribute(sid);
					if (!String.IsNullOrEmpty(encrypted))
					{
						var creds = MiscUtils.DecryptCredentials(encrypted);
						if (null != creds)
						{
							connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Domain", creds.Domain);
							connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Username", creds.Username);
							connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Password", creds.Password);
						}
					}
					else
					{
						connectionString = StringUtils.removeConnectionStringProperty(connectionString, "Domain");
						connectionString = StringUtils.removeConnectionStringProperty(connectionString, "Username");
						connectionString = StringUtils.removeConnectionStringProperty(connectionString, "Password");
					}
					return connectionString;
				default:
					return connectionString;
			}
		}

		/// <summary>
		/// Find all the SID-file credentials ("SID-[SID]=X", where X is the encrypted user credentials).
		/// </summary>
		/// <param name="node"></param>
		/// <param name="allCredentials">must not be null - will be filled with all credentials in this node - returned to us.</param>
		public static void ReadAllCredentials(XmlElement node, ICollection<String> allCredentials)
		{
			String credentials = node.GetAttribute("credentials");
			if ("encrypted" != credentials)
				return;
			foreach (XmlAttribute att in node.Attributes)
			{
				if (att.Name.StartsWith("SID-"))
					allCredentials.Add(att.Name + "=" + att.Value);
			}
		}


		/// <summary>The SID of this identity; "" if there is none or the platform gives none (Mono).</summary>
		private static string Sid(WindowsIdentity windowsIdentity)
		{
			try
			{
				return ((null == windowsIdentity) || (null == windowsIdentity.User)) ? "" : windowsIdentity.User.Value;
			}
			catch (NotImplementedException)
			{
				return "";
			}
		}

		private static void DebugPause()
		{
			//this below is one way to step past bug 95368
			if (0 < debugDelaySeconds)
				Thread.Sleep(debugDelaySeconds * 1000);
		}

		public void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor)
		{
			visitor.VisitAdoDataSource(this);
		}
	}
}
