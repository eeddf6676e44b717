using Kailua.net.obteren.utils;
using log4net;
using Microsoft.Data.Edm.Csdl;
using Microsoft.Data.Edm.Validation;
using Microsoft.OData.Edm;
using MongoDB.Bson;
using Newtonsoft.Json;
using net.obteren.env;
using net.obteren.tags;
using net.obteren.util;
using StringUtils = net.obteren.util.StringUtils;
using net.obteren.utils.ado;
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.languages.odata;
using ElraNo.Resources;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.schedule;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsAPI.net.obteren.api.csharp;
using ObterenReportsDrivers.net.obteren.AccessProviders;
using ObterenReportsDrivers.net.obteren.datasource.authentication;
using ObterenReportsDrivers.net.obteren.datasource.odata;
using ObterenReportsDrivers.net.obteren.datasource.odata.odatav123;
using ObterenReportsDrivers.net.obteren.datasource.odata.odatav4;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Linq;
using System.Text;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;



namespace ElraNo.net.obteren.arrow.datasource.odata {
	/// <summary>
	///  Data source of OData web services.
	/// </summary>
	public class ODataSourceInfo : IDataSourceInfo, ICodeGenerateElement {
		private const string VENDOR_NAME = "OData";
		private static readonly ILog log = LogManager.GetLogger(typeof(ODataSourceInfo));

		private ODataDataSourceImpl engineDatasource;


		/// <summary>
		/// called when loading nodes and need to tell the user.
		/// </summary>
		public event WrDatabase.LoadStatus loadStatus;

		/// <summary>
		/// default ctor
		/// </summary>
		public ODataSourceInfo() {
			Credentials = new WrCredentials(WrCredentials.CREDENTIALS_MODE.NONE);
			Version = 3;
		}
		/// <summary>
		/// default ctor
		/// </summary>
		public ODataSourceInfo(string connectionString) {
			Version = 3;
			if (connectionString.Contains("Url=")) {
				ConnectionString = connectionString;
			} else {
				Trap.trap(!string.IsNullOrEmpty(connectionString));
				Url = connectionString;
			}
		}
		/// <summary>
		/// default ctor
		/// </summary>
		public ODataSourceInfo(string url, WrCredentials credentials) {
			if (credentials != null)
				Credentials = credentials;
			Url = url;
			Version = 3;
		}
		/// <summary>
		///  copy ctor
		/// </summary>
		public ODataSourceInfo(ODataSourceInfo src) {
			loadStatus = src.loadStatus;
			engineDatasource = src.engineDatasource;
			if (src.OtherCredentials != null)
				this.OtherCredentials = new List<string>(src.OtherCredentials).ToArray();
			this.ConnectionString = src.ConnectionString;
			this.UdtGuid = src.UdtGuid;
			if (src.OAuthInfo != null)
				this.OAuthInfo = new OAuthCredentials(src.OAuthInfo);
			this.Vendor = src.Vendor;
		}

		/// <summary>
		/// Create a copy of the current IDataProviderSource object
		/// </summary>
		/// <returns>a copy of the IDataProviderSource object</returns>
		public IDataSourceInfo Duplicate() {
			return new ODataSourceInfo(this);
		}


		/// <summary>
		/// turn on/off windows credentials
		/// </summary>
		public WrCredentials Credentials {
			get {
				string username = StringUtils.getConnectionStringProperty(ConnectionString, "Username");
				string password = StringUtils.getConnectionStringProperty(ConnectionString, "Password");
				if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password)) {
					string windowsIdentity = StringUtils.getConnectionStringProperty(ConnectionString, "WindowsIdentity");
					if (windowsIdentity == "true") {
						Trap.trap();
						return new WrCredentials(WrCredentials.CREDENTIALS_MODE.WINDOWS_IDENTITY);
					}
					return new WrCredentials(WrCredentials.CREDENTIALS_MODE.NONE);
				}
				return new WrCredentials(StringUtils.getConnectionStringProperty(ConnectionString, "Domain"), username, password);
			}
			set {
				if (value.UseWindowsIdentity) {
					Trap.trap();
					this.ConnectionString = StringUtils.updateConnectionStringProperty(this.ConnectionString, "WindowsIdentity", "true");
				} else {
					this.ConnectionString = StringUtils.updateConnectionStringProperty(this.ConnectionString, "Domain", value.Domain);
					this.ConnectionString = StringUtils.updateConnectionStringProperty(this.ConnectionString, "Username", value.Username);
					this.ConnectionString = StringUtils.updateConnectionStringProperty(this.ConnectionString, "Password", value.Password);
				}
			}
		}

		/// <summary>
		///  Connection string.
		/// </summary>
		public string ConnectionString { get; set; }

		public System.Collections.Generic.IEnumerable<ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider.PropertyInfo> ConnectionProperties {
			get {
				List<ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider.PropertyInfo> ret = new List<ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider.PropertyInfo>();
				ret.Add(new ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider.PropertyInfo("Version", "The OData API version", "Version", Convert.ToString(Version), typeof(string), false, new string[] { "1", "2", "3", "4" }));
				return ret;
			}
		}


		/// <summary>
		///  return true if the connection string contains a username and must also contain a password.
		/// </summary>
		public bool NeedCredentials {
			get {
				string password = StringUtils.getConnectionStringProperty(ConnectionString, "Password");
				if (!string.IsNullOrEmpty(password))
					return false;
				string username = StringUtils.getConnectionStringProperty(ConnectionString, "Username");
				if (!string.IsNullOrEmpty(username)) {
					Trap.trap();
					return true;
				}
				ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider accessProvider = ObterenReportsDrivers.net.obteren.AccessProviders.FullAccessProviderFactory.GetAccessProvider(ConnectionString);
				if (accessProvider.NeedCredentials(ConnectionString)) {
					Trap.trap();
					return true;
				}
				return false;
			}
		}

		/// <summary>
		///  list of secondary credentials
		/// </summary>
		public string[] OtherCredentials { get; set; }

		/// <summary>
		///  false if this database connects without a connection string.
		/// </summary>
		public bool HasConnectionInfo {
			get { return hasConnectionInfo; }
		}

		/// <summary>
		/// addess of the web service (ie, http://services.odata.org/OData/OData.svc)
		/// </summary>
		public string Url {
			get {
				return StringUtils.getConnectionStringProperty(this.ConnectionString, "Url");
			}
			set {
				if (string.IsNullOrEmpty(value))
					ConnectionString = StringUtils.removeConnectionStringProperty(ConnectionString, "Url");
				else
					ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "Url", value);
			}
		}

		public int Version {
			get {
				string ver = StringUtils.getConnectionStringProperty(ConnectionString, "Version");
				int iver;
				if (int.TryParse(ver, out iver))
					return iver;
				return 3;
			}
			set {
				ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "Version", Convert.ToString(value));
			}
		}

		/// <summary>
		/// What the vendor is suppplying as the data source.
		/// </summary>
		public string Vendor { get; set; }

		/// <summary>
		///  The API data source
		/// </summary>
		public IReportDataSource EngineDataSource {
			get {
				if (engineDatasource != null)
					return engineDatasource;

				try {
					engineDatasource = new ODataDataSourceImpl(ConnectionString);
				} catch (Exception e) {
					throw new DataConnectionException("Could not connect to data source. Credentials incorrect or service unavailable.", e);
				}
				return engineDatasource;
			}
		}

		private void CreateWithOAuth() {
			if (log != null && log.IsDebugEnabled) {
				log.Debug(string.Format("Crate with Oauth credentails: AuthorityUri:{0}, Resource:{1}, RedirectUri:{2}, ClientId{3}",OAuthInfo.AuthorityUri, OAuthInfo.Resource, OAuthInfo.RedirectUri, OAuthInfo.ClientId));
			}
			AuthenticationToken token = OAuthInfo.Authenticator.Authenticate(OAuthInfo.Resource, OAuthInfo.ClientId, OAuthInfo.RedirectUri);

			Credentials.SecurityToken = token.AccessToken;
			Trap.trap();
			throw new DataConnectionException("Need to implement OAuth2 in access providers");
		}


		/// <summary>
		///  Name of the vendor for this data source.
		/// </summary>
		public string VendorName {
			get { return VENDOR_NAME; }
		}

		/// <summary>
		/// gets a string telling the user the most important connection items.
		/// For instance, for a URL it returns just the URL, but for a database it includes
		/// database type, url, server name, port, and any other info they need to access it.
		/// It is intentionally not localized.
		/// </summary>
		public string ConnectionInfo {
			get { return Url; }
		}

		/// <summary>
		///  Factory to create IReportDataSource object.
		/// </summary>
		public string FactoryClass {
			get { return "WindwardODataClient"; }
		}

		public IDataProviderFactory Factory {
			get { return DataProviderFactory.GetFactory("ODataSourceInfo"); }
		}



		/// <summary>
		///  The GUID that identifies this object instance.
		/// </summary>
		public string GUID {
			get { return "EEA798C1-DA0C-4d6e-9FDF-EBE22DC82378"; }
		}

		/// <summary>
		///  Resets the connection. Should be called if any of the data on which it is based
		///  changed (such as credentials or connection string).
		/// </summary>
		public void ResetConnection() {
			if (engineDatasource != null) {
				engineDatasource.Close();
				engineDatasource = null;
			}
			Error = null;
		}

		/// <summary>
		/// forces a reload of the metadata. Only call after all tags are killed off.
		/// </summary>
		public void ReloadMetadata() {
			ResetConnection();
			metadataRootNode = null;
		}

		private ODataServiceNode metadataRootNode;
		private bool hasConnectionInfo = true;

		public BaseNode BuildNodes(string filename) {
			if (this.EngineDataSource.Datasource is ObterenReportsDrivers.net.obteren.datasource.odata.odatav123.ODataDataSource)
				return BuildNodes123(filename);
			return BuildNodes4(filename);
		}

		public BaseNode BuildNodes123(string filename) {
			if (metadataRootNode != null)
				return metadataRootNode;
			if (loadStatus != null)
				loadStatus(WrDatabase.TYPE.BUILD, Url);

			Microsoft.Data.Edm.IEdmModel oMetadataModel;
			try {
				XmlReaderSettings oMetadataSettings = new XmlReaderSettings();
				oMetadataSettings.ProhibitDtd = true;
				oMetadataSettings.XmlResolver = null;
				oMetadataSettings.ValidationType = ValidationType.Schema;
				oMetadataSettings.ValidationFlags = oMetadataSettings.ValidationFlags | XmlSchemaValidationFlags.ProcessInlineSchema | XmlSchemaValidationFlags.ReportValidationWarnings;
				try {
					string serviceBaseUriString = StringUtils.getConnectionStringProperty(ConnectionString, "Url");
					string metadataUri = FileUtils.UrlCombine(serviceBaseUriString, "$metadata");
					string connectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "Url", metadataUri);
					ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider accessProvider = ObterenReportsDrivers.net.obteren.AccessProviders.FullAccessProviderFactory.GetAccessProvider(ConnectionString);
					using (ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider.ResponseFull result = (ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider.ResponseFull)accessProvider.readImport(connectionString, null)) {
						using (XmlReader reader = XmlReader.Create(result.GetResponseStream(), oMetadataSettings)) {
							IEnumerable<EdmError> metadataErrors;
							if (!EdmxReader.TryParse(reader, out oMetadataModel, out metadataErrors)) {
								Trap.trap();
								StringBuilder sb = new StringBuilder();
								foreach (EdmError error in metadataErrors)
									sb.Append(error.ErrorMessage + "; ");
								return new ErrorNode(null, this, new ApplicationException(sb.ToString().Trim(new char[] { ' ', ';' })));
							}
						}
					}
				}
				catch (Exception e) {
					throw new DataConnectionException(string.Format("Querying metadata failed. {0}", e.Message), e);
				}
			}
			catch (Exception e) {
				return new ErrorNode(null, this, e);
			}
			return metadataRootNode = ODataServiceNode.ODataServiceNodeFactory(this, oMetadataModel);
		}

		/** <summary>
		 * For OData V4
		 </summary>*/
		public BaseNode BuildNodes4(string filename) {
			if (metadataRootNode != null)
				return metadataRootNode;
			if (loadStatus != null)
				loadStatus(WrDatabase.TYPE.BUILD, Url);

			Microsoft.OData.Edm.IEdmModel oMetadataModel;
			try
			{

				XmlReaderSettings oMetadataSettings = new XmlReaderSettings();
				oMetadataSettings.ProhibitDtd = true;
				oMetadataSettings.XmlResolver = null;
				oMetadataSettings.ValidationType = ValidationType.Schema;
				oMetadataSettings.ValidationFlags = oMetadataSettings.ValidationFlags | XmlSchemaValidationFlags.ProcessInlineSchema | XmlSchemaValidationFlags.ReportValidationWarnings;

				try
				{
					Trap.trap();
					string serviceBaseUriString = StringUtils.getConnectionStringProperty(ConnectionString, "Url");
					string metadataUri = FileUtils.UrlCombine(serviceBaseUriString, "$metadata");
					string connectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "Url", metadataUri);
					ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider accessProvider = ObterenReportsDrivers.net.obteren.AccessProviders.FullAccessProviderFactory.GetAccessProvider(ConnectionString);
					using (ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider.ResponseFull result = (ObterenReportsDrivers.net.obteren.AccessProviders.BaseFullAccessProvider.ResponseFull)accessProvider.readImport(connectionString, null))
					{
						using (XmlReader reader = XmlReader.Create(result.GetResponseStream(), oMetadataSettings))
						{
							IEnumerable<Microsoft.OData.Edm.Validation.EdmError> metadataErrors;
							if (!Microsoft.OData.Edm.Csdl.EdmxReader.TryParse(reader, out oMetadataModel, out metadataErrors))
							{
								Trap.trap();
								StringBuilder sb = new StringBuilder();
								foreach (Microsoft.OData.Edm.Validation.EdmError error in metadataErrors)
									sb.Append(error.ErrorMessage + "; ");
								return new ErrorNode(null, this, new ApplicationException(sb.ToString().Trim(new char[] { ' ', ';' })));
							}
						}
					}
				}
				catch (Exception e)
				{
					throw new DataConnectionException("Could not connect to data source. Credentials incorrect or service unavailable.", e);
				}
			}
			catch (Exception e)
			{
				return new ErrorNode(null, this, e);
			}
			return metadataRootNode = ODataServiceNode.ODataServiceNodeFactory(this, oMetadataModel);
		}


		/// <summary>
		///  return all our datasets as an array.
		/// </summary>
		public DatasetBase[] Datasets {
			get { return new DatasetBase[0]; }
		}

		/// <summary>
		/// adds an item to the collection.
		/// </summary>
		/// <param name="dataset">what to add.</param>
		public void AddDataset(DatasetBase dataset) {
			throw new System.NotSupportedException("OData does not support datasets.");
		}
		/// <summary>
		/// remove an item from the collection.
		/// </summary>
		/// <param name="datasetName">name of dataset to remove.</param>
		public void RemoveDataset(string datasetName) {
			throw new System.NotSupportedException("OData does not support datasets.");
		}
		/// <summary>
		/// update an item (base upon name) in the collection.
		/// </summary>
		/// <param name="datasetName">name of dataset to update.</param>
		/// <param name="dataset">what to replace it with.</param>
		public void UpdateDataset(string datasetName, DatasetBase dataset) {
			throw new System.NotSupportedException("OData does not support datasets.");
		}

		public bool HasBaseNode {
			get { return metadataRootNode != null; }
		}

		public void LoadBaseNode(BaseNode node) {
			metadataRootNode = node as ODataServiceNode;
		}

		/// <summary>
		///  the error generated by the last CanConnect call (null if no error occurred).
		/// </summary>
		public Exception Error { get; private set; }

		/// <summary>
		/// return true or false depending on if all connection info for this connection is complete and
		/// we can access data. Also sets Error if this is false with a description of what is wrong.
		/// and accesses the database if it has one and redoes the connection.
		/// </summary>
		public bool CanConnect(IOpenDatasourceStatus status) {
			try {
				ReloadMetadata();

				// using HandlerBase to reuse SQLIntrospector only used for ODBC/SQL, but instantiate object in case other/future scenarios
				DataSourceProfile dsp = new DataSourceProfile(this, "", "");
				DataSourceHandlerBase hb = new DataSourceHandlerBase(new BaseTag[] { }, dsp, new List<TemplateVar>());
				hb.TestConnection();

				Error = null;
				return true;
			} catch (Exception e) {
			    log.Warn("CanConnect ("+this.Url+")", e);
				Error = e;
				return false;
			}
		}

		/// <summary>
		///  return full name for the connection as a string.
		/// </summary>
		public string FullName {
			get {
				return Url;
			}
		}

		/// <summary>
		///  UDT Guid.
		/// </summary>
		public string UdtGuid { get; private set; }


		/// <summary>
		///  null or the credentials to create a security token for OAuth protocols.
		/// </summary>
		public OAuthCredentials OAuthInfo { get; set; }

		/// <summary>
		/// Takes the select expression in the parent dataset and turns it into a select to return one row based upon the TemplateVar value.
		/// The value of the variable is represented as an unsubstituted variable in the expression.
		/// </summary>
		/// <param name="var">the loop expression var</param>
		/// <returns>a select expression that returns the row associated with the value of the variable</returns>
		public string SelectItem(TemplateVar var) {
			string select = var.Dataset.Select;

			string filter = select.Substring(select.IndexOf("select="));
			string datasetPath = select.Substring(0, select.IndexOf("?"));

			//strip off stuff before we get to the first variable
			if (filter.Contains("$"))
				filter = filter.Substring(filter.IndexOf("=") + 1, filter.IndexOf("$") - filter.IndexOf("=") - 2);
			else {
				filter = filter.Substring(filter.IndexOf("=") + 1);
			}

			string newSelect = string.Format("{0}?$filter=({1} eq ${{{2}}})", datasetPath, filter, var.Name);
			return newSelect;
		}

		public string SelectCount(TemplateVar var) {
			string retSelect = var.Dataset.SelectCount;
			if (retSelect != null)
				return retSelect;
			// the count segment ends the path, before any query options
			int query = var.Dataset.Select.IndexOf('?');
			return query < 0 ? var.Dataset.Select + "/$count" : var.Dataset.Select.Insert(query, "/$count");
		}

		public string SelectTopN(string select, int maxRows) {
			if (select.Contains("$top="))
				return select;   // already has a max row

			string add = string.Format("$top={0}", maxRows);
			add = select.Contains("?") ? "&" + add : "?" + add;
			return select + add;
		}


		/// <summary>
		///  Write the datasource (connection) information to an XML file.
		/// </summary>
		/// <param name="xmlWriter">the XML stream to write to.</param>
		/// <param name="rootdirectory">the directory the ULT file is in - used to is known to save datasources in the same directory as the ULT or below it.</param>
		/// <param name="saveOtherCred">true to save OtherCredentials</param>
		public void ToXml(XmlWriter xmlWriter, string rootdirectory, bool saveOtherCred) {
			string newUrl = AdoDataSourceInfo.WriteCredentials(xmlWriter, ConnectionString, OtherCredentials, false, saveOtherCred);
			xmlWriter.WriteAttributeString("connection-string", newUrl);
			if (!string.IsNullOrEmpty(UdtGuid))
				xmlWriter.WriteAttributeString("guid", UdtGuid);
			AdoDataSourceInfo.WriteCredentials(xmlWriter, Credentials, OtherCredentials, saveOtherCred);
		}

		/// <summary>
		///  Loads the object's values from an XML file.
		/// </summary>
		/// <param name="node">the XML XmlDocument element node to pull information from.</param>
		/// <param name="rootdirectory">the directory the ULT file is in - used to is known to save datasources in the same directory as the ULT or below it.</param>
		/// <returns>a newly created IDataSource object from the XML</returns>
		internal static IDataSourceInfo FromXml(XmlElement node, string rootdirectory) {
			string connectionString = node.GetAttribute("connection-string");
			if (string.IsNullOrEmpty(connectionString)) {
				// this is an old version.
				string url = node.GetAttribute("url");
				string verStr = node.GetAttribute("version");
				int ver;
				if (!int.TryParse(verStr, out ver))
					ver = 3;
				connectionString = StringUtils.updateConnectionStringProperty("", "Url", url);
				connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Version", Convert.ToString(ver));

				string prop = node.GetAttribute("username");
				if (!string.IsNullOrEmpty(prop))
					connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Username", prop);
				prop = node.GetAttribute("password");
				if (!string.IsNullOrEmpty(prop))
					connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Password", prop);
				prop = node.GetAttribute("security-token");
				if (!string.IsNullOrEmpty(prop))
					connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Token", prop);
				prop = node.GetAttribute("protocol");
				if (prop == "IDENTITY")
					connectionString = StringUtils.updateConnectionStringProperty(connectionString, "WindowsIdentity", "true");
				else if (prop == "BASIC")
					connectionString = StringUtils.updateConnectionStringProperty(connectionString, "AccessProvider", "Basic");
				else if (prop == "WINDOWS_AUTH")
					connectionString = StringUtils.updateConnectionStringProperty(connectionString, "AccessProvider", "Negotiate");
			}
			List<string> otherCred = new List<string>();
			connectionString = AdoDataSourceInfo.ReadCredentials(connectionString, node, otherCred);
			ODataSourceInfo ret = new ODataSourceInfo(connectionString) {OtherCredentials = otherCred.ToArray()};
			if (node.HasAttribute("guid"))
				ret.UdtGuid = node.GetAttribute("guid");

			return ret;
		}


		public DataSourceUtils.QUERY_MODE GetQueryMode(string query, BaseTag tag) {
			return DataSourceUtils.GetQueryMode(DataSourceUtils.SELECT_TYPE.ODATA, query, tag);
		}

		#region ICodeGenerateElement Members

		public IDatasourceCodeGenerator GetCodeGenerator() {
			return new ODataDatasourceCodeGenerator(this);
		}

		public IQueryLanguage QueryLanguage() {
			return new ODataQueryLanguage();
		}

		/// <summary>
		/// Closes and releases the connection to the database
		/// </summary>
		public void Close() {
			if (engineDatasource == null)
				return;
			engineDatasource.Close();
			engineDatasource = null;
		}


		/// <summary>
		/// Returns Vendor metadata about OData Data Source
		///	</summary>
		public VendorMetaData VendorMetaData()
		{
			return new VendorMetaData()
			{
				Name = VENDOR_NAME,
				Category = "Web/File",
				Logo = DataSourceLogos.OData
			};
		}

		public void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor) {
			visitor.VisitODataDataSource(this);
		}

		#endregion
	}
}
