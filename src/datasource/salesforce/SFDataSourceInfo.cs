/*
 * Describes a connection to the SOAP sales-data service: the login fields, the web-service
 * binding, and a lazily created engine data source. CanConnect logs in, points the binding at the
 * server URL returned by the login, and attaches the session header that later calls need.
 * BuildNodes requires that login before it builds and caches the metadata root node. ToXml and
 * FromXml save and restore the credentials, protocol and guid, but not the session. A restored
 * instance therefore logs in again when it is first used. Datasets are not supported, and their
 * mutators throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using log4net;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.utils;
using ElraNo.Resources;
using ObterenReportsAPI.net.obteren.api.csharp;
using ObterenReportsDrivers.net.obteren.AccessProviders;
using ObterenReportsDrivers.SalesForce;
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.languages.sql;
using net.obteren.utils.ado;
using ObterenInterfaces.net.obteren.api.csharp;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.data_objects;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using net.obteren.env;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.salesforce
{
    public class SFDataSourceInfo : IDataSourceInfo, ICodeGenerateElement
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(SFDataSourceInfo));

        public event WrDatabase.LoadStatus loadStatus;

        const string VENDOR_NAME = "Salesforce";

        public WrVendor Vendor = null;

        /// <summary>
        /// CanConnect sends these three fields, not Credentials, to the login call. The
        /// constructors that take no credentials set them to empty strings. A null credentials
        /// argument leaves them null.
        /// </summary>
        public string username;
        public string password;
        public string securityToken;

        /// <summary>
        /// Non-null only after a successful login. BuildNodes and FullName check it to decide
        /// whether to log in first.
        /// </summary>
        public LoginResult lr;
        public SforceService binding;
        public SFDataSourceImpl datasource;

        Kailua.net.obteren.utils.FileUtils.CONNECT_MODE protocol = Kailua.net.obteren.utils.FileUtils.CONNECT_MODE.Null;
        private bool hasConnectionInfo = true;
        /// <summary>
        /// Cached metadata tree built by BuildNodes. It is cleared by ReloadMetadata and replaced
        /// by LoadBaseNode.
        /// </summary>
        private SFDataBaseNode root;

        public SFDataSourceInfo()
        {
            Credentials = new WrCredentials();
            binding = new SforceService();
            username = "";
            password = "";
            securityToken = "";
            Vendor = null;
            ctor();
        }

        public SFDataSourceInfo(SforceService binding)
        {
            Credentials = new WrCredentials();
            this.binding = binding;
            username = "";
            password = "";
            securityToken = "";
            Vendor = null;
            ctor();
        }

        public SFDataSourceInfo(SforceService binding, WrCredentials credentials)
        {
            Credentials = credentials ?? new WrCredentials();
            this.binding = binding;
            Vendor = null;
            if (credentials != null)
            {
                username = credentials.Username;
                password = credentials.Password;
                securityToken = credentials.SecurityToken;
            }
            ctor();
        }

        public SFDataSourceInfo(SforceService binding, WrCredentials credentials, WrVendor vendor)
        {
            Credentials = credentials ?? new WrCredentials();
            this.binding = binding;
            if (credentials != null)
            {
                username = credentials.Username;
                password = credentials.Password;
                securityToken = credentials.SecurityToken;
            }
            Vendor = vendor;
            ctor();
        }

        /// <summary>
        /// The copy shares the source's engine data source and the same Credentials object, but
        /// gets a new, unauthenticated binding. The login result, root node and vendor are not
        /// copied, so the copy logs in again on first use. OtherCredentials is copied into a new
        /// array, so later changes to that array do not affect the source.
        /// </summary>
        public SFDataSourceInfo(SFDataSourceInfo src)
        {
            loadStatus = src.loadStatus;
            datasource = src.datasource;
            Credentials = src.Credentials;
            binding = new SforceService();
            username = src.Credentials.Username;
            password = src.Credentials.Password;
            securityToken = src.Credentials.SecurityToken;
            if (src.OtherCredentials != null)
                OtherCredentials = new List<String>(src.OtherCredentials).ToArray();
            protocol = src.protocol;
            UdtGuid = src.UdtGuid;
            ctor();
        }

        /// <summary>
        /// Every constructor calls this. It sets the process-wide TLS versions, so it affects all
        /// web requests in the process, not just this binding.
        /// </summary>
        private void ctor()
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
        }

        public IDataSourceInfo Duplicate()
        {
            return new SFDataSourceInfo(this);
        }

        public WrCredentials Credentials { get; set; }

        public string ConnectionString { get { return null; } set { } }

        public IEnumerable<BaseFullAccessProvider.PropertyInfo> ConnectionProperties { get; }

        public bool NeedCredentials => Credentials != null && Credentials.IncompleteCredentials;

        public String[] OtherCredentials { get; set; }
        public Kailua.net.obteren.utils.FileUtils.CONNECT_MODE Protocol { get { return protocol; } set { protocol = value; } }

        public bool HasConnectionInfo { get { return hasConnectionInfo; } }

        /// <summary>
        /// Created on first read and then reused until ResetConnection or Close clears it.
        /// Windows-identity credentials choose the constructor without the security token.
        /// </summary>
        public IReportDataSource EngineDataSource
        {
            get
            {
                if (datasource != null)
                    return datasource;
                datasource = Credentials.UseWindowsIdentity ? new SFDataSourceImpl(binding, Credentials.Username, Credentials.Password, true)
                    : new SFDataSourceImpl(binding, Credentials.Username, Credentials.Password, Credentials.SecurityToken, true);
                return datasource;
            }
        }

        public string VendorName { get { return VENDOR_NAME; } }
        /// <summary>
        /// Before login this is the binding's default endpoint. After CanConnect it is the server
        /// URL returned by the login.
        /// </summary>
        public string ConnectionInfo { get { return binding != null ? binding.Url : ""; } }
        public string FactoryClass { get { return "GarviTro"; } }
        public IDataProviderFactory Factory { get { return DataProviderFactory.GetFactory("SFDataSourceInfo"); } }
        public string GUID { get { return "16993917-A819-4130-A777-19B7D8C9EC9D"; } }
        public IDictionary<string, string> AdvancedConnection { get; set; }

        /// <summary>
        /// Closes and drops the engine data source and clears Error, but keeps the login result and
        /// the cached node tree.
        /// </summary>
        public void ResetConnection()
        {
            if (datasource != null)
            {
                datasource.Close();
                datasource = null;
            }
            Error = null;
        }

        /// <summary>
        /// Also drops the node tree, so the next BuildNodes rebuilds it.
        /// </summary>
        public void ReloadMetadata()
        {
            ResetConnection();
            root = null;
        }

        /// <summary>
        /// The cached root is returned even if the session has since changed. Without a login
        /// result it logs in first and throws DataConnectionException on failure, leaving Error set
        /// by CanConnect.
        /// </summary>
        public BaseNode BuildNodes(string filename)
        {
            if (root != null)
                return root;

            if (lr == null)
            {
                if (!CanConnect(null))
                    throw new DataConnectionException("Failed to connect");
            }
            root = new SFBlankNode(null, this, binding, lr);
            return root;
        }

        public ObterenInterfaces.net.obteren.datasource.DatasetBase[] Datasets => new ObterenInterfaces.net.obteren.datasource.DatasetBase[0];

        public void AddDataset(ObterenInterfaces.net.obteren.datasource.DatasetBase dataset) { throw new NotSupportedException("Salesforce does not support datasets."); }
        public void RemoveDataset(String datasetName) { throw new NotSupportedException("Salesforce does not support datasets."); }
        public void UpdateDataset(String datasetName, ObterenInterfaces.net.obteren.datasource.DatasetBase dataset) { throw new NotSupportedException("Salesforce does not support datasets."); }

        public bool HasBaseNode => root != null;

        public void LoadBaseNode(BaseNode node)
        {
            // The 'as' cast sets root to null for any node that is not an SFDataConnectionNode.
            // HasBaseNode then becomes false and BuildNodes rebuilds the tree.
            root = node as SFDataConnectionNode;
        }

        public Exception Error { get; private set; }

        /// <summary>
        /// The service expects the security token appended directly to the password. Only
        /// SoapException is caught and recorded in Error with a false result. Other exceptions
        /// reach the caller, and a failed login leaves lr as it was.
        /// </summary>
        public bool CanConnect(IOpenDatasourceStatus status)
        {
            try
            {
                lr = binding.login(username, (password + securityToken));
                string ep = binding.Url; // Set the service URL, which might be different for each user.
                // Later calls must go to the server URL returned by the login, not to the endpoint
                // used for the login itself.
                binding.Url = lr.serverUrl;

                // Set the session header for subsequent calls
                binding.SessionHeaderValue = new SessionHeader();
                binding.SessionHeaderValue.sessionId = lr.sessionId;
                Error = null;
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                Error = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reading this property may perform a login. It returns null when the login fails.
        /// </summary>
        public string FullName { get { if (lr == null) CanConnect(null); return lr?.sessionId; } }

        public string UdtGuid { get; private set; } = null;

        public string SelectItem(TemplateVar var)
        {
            Trap.trap();
            throw new NotImplementedException();
        }

        public string SelectCount(TemplateVar var)
        {
            Trap.trap();
            throw new NotImplementedException();
        }

        public string SelectTopN(string select, int maxRows)
        {
            // The row limit is appended as text. For example, "SELECT Id FROM Account" with 10
            // becomes "SELECT Id FROM Account LIMIT 10".
            return select + " LIMIT " + maxRows;
        }

        /// <summary>
        /// Each attribute is written only when it has a value, and all of them come before the
        /// credentials. The session id is saved but FromXml never reads it back.
        /// </summary>
        public void ToXml(XmlWriter xmlWriter, string rootdirectory, bool saveOtherCred)
        {
            if (lr != null)
                xmlWriter.WriteAttributeString("SessionID", lr.sessionId);
            if (protocol != Kailua.net.obteren.utils.FileUtils.CONNECT_MODE.Null)
                xmlWriter.WriteAttributeString("protocol", protocol.ToString());
            if (!string.IsNullOrEmpty(UdtGuid))
                xmlWriter.WriteAttributeString("guid", UdtGuid);
            AdoDataSourceInfo.WriteCredentials(xmlWriter, Credentials, OtherCredentials, saveOtherCred);
        }

        static internal IDataSourceInfo FromXml(XmlElement node, string rootdirectory)
        {
            List<String> lOtherCred = new List<string>();
            WrCredentials credentials = AdoDataSourceInfo.ReadCredentials(node, lOtherCred);
            SFDataSourceInfo SFsource = new SFDataSourceInfo(new SforceService(), credentials);
            SFsource.OtherCredentials = lOtherCred.ToArray();
            Kailua.net.obteren.utils.FileUtils.CONNECT_MODE mode;
            // An unknown or missing protocol value leaves Protocol at CONNECT_MODE.Null.
            if (node.HasAttribute("protocol") && Enum.TryParse(node.GetAttribute("protocol"), out mode))
                SFsource.Protocol = mode;

            if (node.HasAttribute("guid"))
                SFsource.UdtGuid = node.GetAttribute("guid");
            return SFsource;
        }

        public DataSourceUtils.QUERY_MODE GetQueryMode(string query, global::net.obteren.tags.BaseTag tag)
        {
            return DataSourceUtils.GetQueryMode(DataSourceUtils.SELECT_TYPE.SFDATA, query, tag);
        }

        /// <summary>
        /// Logs in only when there is no login result yet, using the password without the security
        /// token. A SoapException is swallowed, leaving lr null.
        /// </summary>
        public void loginCheck()
        {
            if (lr == null)
            {
                try
                {
                    lr = binding.login(username, password);
                    lr = binding.login(username, password);
                    string ep = binding.Url; // Set the service URL, which might be different for each user.
                    binding.Url = lr.serverUrl;

                    // Set the session header for subsequent calls
                    binding.SessionHeaderValue = new SessionHeader();
                    binding.SessionHeaderValue.sessionId = lr.sessionId;
                }
                catch (System.Web.Services.Protocols.SoapException)
                {
                }

            }
        }

        public IDatasourceCodeGenerator GetCodeGenerator()
        {
            return new SalesForceDatasourceCodeGenerator(this);
        }

        public Obteren.Core.Data.parser.IQueryLanguage QueryLanguage()
        {
            return new SqlQueryLanguage();
        }

        /// <summary>
        /// Like ResetConnection, but leaves Error untouched.
        /// </summary>
        public void Close()
        {
            if (datasource != null)
            {
                datasource.Close();
                datasource = null;
            }
        }

        public VendorMetaData VendorMetaData()
        {
            return new VendorMetaData()
            {
                Name = VENDOR_NAME,
                Category = "Apps",
                Logo = DataSourceLogos.SForce_logo,
            };
        }

        /// <summary>
        /// Double dispatch: the visitor's data-source-specific method receives this instance.
        /// </summary>
        public void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor) => visitor.VisitSalesForceDataSource(this);
    }
}
