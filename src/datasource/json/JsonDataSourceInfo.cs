namespace ElraNo.net.obteren.arrow.datasource.json
{
    using Kailua.net.obteren.utils;
    using log4net;
    using global::net.obteren.util;
    using StringUtils = global::net.obteren.util.StringUtils;
    using global::net.obteren.util.AccessProviders;
    using global::net.obteren.utils.ado;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml;
    using ElraNo.net.obteren.arrow.datasource.ado;
    using ElraNo.net.obteren.arrow.datasource.nodes;
    using ElraNo.net.obteren.arrow.generatecode;
    using ElraNo.net.obteren.arrow.generatecode.datasource;
    using ElraNo.net.obteren.arrow.schedule;
    using ObterenReportsAPI.net.obteren.api.csharp;
    using ObterenReportsDrivers.net.obteren.AccessProviders;
    using ElraNo.Resources;

    /// <summary>
    /// Implements writing a JSON datasource out.
    /// </summary>
    public class JsonDataSourceInfo : IDataSourceInfo, ICodeGenerateElement
    {
        #region Member Data

        /// <summary>
        ///     record a log for this class
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(JsonDataSourceInfo));

        /// <summary>
        /// Root node as best we understand it, of this dataset.
        /// </summary>
        private BaseNode root;

        private string _jsonText = null;
        private JsonDataSourceImpl datasource = null;

        public Encoding JsonEncoding { get; private set; } = Encoding.UTF8;

        #endregion

        #region Constructors

        /// <summary>
        /// load from the info
        /// </summary>
        /// <param name="connectionString"></param>
        public JsonDataSourceInfo(string connectionString)
        {
            if (!string.IsNullOrEmpty(connectionString) && !connectionString.Contains("Url="))
            {
                Trap.trap();
                connectionString = "Url=" + connectionString + ";";
            }
            ConnectionString = connectionString;
            string encoding = StringUtils.getConnectionStringProperty(ConnectionString, "Encoding");
            if (!string.IsNullOrEmpty(encoding))
                JsonEncoding = Encoding.GetEncoding(encoding); 
            else
                JsonEncoding = Encoding.UTF8;
            root = null;
        }

        /// <summary>
        /// create a default - can use to create for editing. Cannot connect in this state.
        /// </summary>
        public JsonDataSourceInfo()
        {
            Trap.trap();
        }

        public JsonDataSourceInfo(JsonDataSourceInfo src)
        {
            ConnectionString = src.ConnectionString;
            JsonEncoding = src.JsonEncoding;
            OtherCredentials = src.OtherCredentials == null ? null : (string[])src.OtherCredentials.Clone();
            UdtGuid = src.UdtGuid;
            root = null;
        }

        #endregion

        #region IDataSourceInfo Methods

        public bool CanConnect(IOpenDatasourceStatus status)
        {
            try
            {
                ResetConnection();
                bool ans = !string.IsNullOrEmpty(JsonText);
                if (ans)
                    Error = null;
                return ans;
            }
            catch (Exception exc)
            {
                Error = exc;
                return false;
            }
        }

        /// <summary>
        /// whenever the connection properties are changed,want to close so can re-open - can 
        /// be called before connection to close and be reset
        /// </summary>
        public void ResetConnection()
        {
            if (datasource != null)
            {
                datasource.Close();
                datasource = null;
            }
            _jsonText = null;
            Error = null;
        }

        /// <summary>
        /// reload the schema from the datasource which can mean reload a file or SQL schema with same name
        /// </summary>
        public void ReloadMetadata()
        {
            root = null;
            ResetConnection();
        }

        /// <summary>
        /// close any cached taks that will interfere with specifying a new connection string - i.e. if the tag 
        /// was edited, calling ResetConnection on the datasource to close any connections and recreate them.
        /// It may also disassociate the class from a data vendor, leaving a stand-alone object.
        /// </summary>
        public void Close()
        {
            ResetConnection();
        }

        /// <summary>
        /// change the datasource information as if it was just edited from the UI
        /// </summary>
        /// <param name="connectionString"></param>
        public void EditInfo(string connectionString)
        {
            ConnectionString = connectionString;
            string encoding = StringUtils.getConnectionStringProperty(ConnectionString, "Encoding");
            if (!string.IsNullOrEmpty(encoding))
                JsonEncoding = Encoding.GetEncoding(encoding);
            else
                JsonEncoding = Encoding.UTF8;
            root = null;
        }

        /// <summary>
        /// Returns the JSON in this file as text.
        /// </summary>
        public string JsonText
        {
            get
            {
                try
                {
                    if (_jsonText != null)
                        return _jsonText;
                    BaseFullAccessProvider prov = FullAccessProviderFactory.GetAccessProvider(ConnectionString);
                    BaseFullAccessProvider.ResponseFull stream = (BaseFullAccessProvider.ResponseFull)((BaseAccessProvider)prov).readImport(ConnectionString, null);
                    using (StreamReader s = new StreamReader(stream.GetResponseStream(), JsonEncoding != null ? JsonEncoding : Encoding.UTF8))
                    {
                        _jsonText = s.ReadToEnd();
                    }
                    return _jsonText;
                }
                catch (Exception exc)
                {
                    Error = exc;
                    _jsonText = "";
                    return _jsonText;
                }
            }
        }

        /// <summary>
        /// deep copy this object and return it
        /// </summary>
        /// <returns></returns>
        public IDataSourceInfo Duplicate()
        {
            return new JsonDataSourceInfo(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// access the credentials individually
        /// </summary>
        public WrCredentials Credentials
        {
            get
            {
                string user = StringUtils.getConnectionStringProperty(ConnectionString, "Username");
                string pass = StringUtils.getConnectionStringProperty(ConnectionString, "Password");
                if (string.IsNullOrEmpty(user) && string.IsNullOrEmpty(pass))
                {
                    string nt = StringUtils.getConnectionStringProperty(ConnectionString, "WindowsIdentity");
                    if (nt == "true")
                    {
                        Trap.trap();
                        return new WrCredentials(WrCredentials.CREDENTIALS_MODE.NTLOGIN);
                    } 

                    string url = StringUtils.getConnectionStringProperty(ConnectionString, "Url");
                    if (FileUtils.IsURL(url))
                        return new WrCredentials(WrCredentials.CREDENTIALS_MODE.ANONYMOUS);

                    return new WrCredentials(WrCredentials.CREDENTIALS_MODE.NTLOGIN);
                }
                Trap.trap();
                return new WrCredentials(StringUtils.getConnectionStringProperty(ConnectionString, "Domain"), user, pass);
            }
            set
            {
                Trap.trap();
                if (value.UseWindowsIdentity)
                {
                    Trap.trap();
                    ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "WindowsIdentity", "true");
                }
                else
                {
                    ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "Domain", value.Domain);
                    ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "Username", value.Username);
                    ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "Password", value.Password);
                }
            }
        }

        /// <summary>
        /// connection string to connect to this data source
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// now a list of the properties of the current connection string, including ways to encrypt and decrypt
        /// </summary>
        public IEnumerable<BaseFullAccessProvider.PropertyInfo> ConnectionProperties { get; }

        /// <summary>
        ///determine if there is enough information in the connection info to attempt to connect (often prompt user if this fails)
        /// </summary>
        public bool NeedCredentials
        {
            get
            {
                string passes = StringUtils.getConnectionStringProperty(ConnectionString, "Password");
                if (!string.IsNullOrEmpty(passes))
                    return false;
                string user = StringUtils.getConnectionStringProperty(ConnectionString, "Username");
                if (!string.IsNullOrEmpty(user))
                    return true;
                BaseFullAccessProvider provider = FullAccessProviderFactory.GetAccessProvider(ConnectionString);
                if (provider.NeedCredentials(ConnectionString))
                {
                    Trap.trap();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// URL of this datasource
        /// </summary>
        public string Url
        {
            get
            {
                return StringUtils.getConnectionStringProperty(ConnectionString, "Url");
            }
            set
            {
                Trap.trap();
                string url = FileUtils.FullPath(value);
                ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "Url", url);
            }
        }
        /// <summary>
        /// get the url in a way that will work - i.e. for relative path urls to the template's containing file, 
        /// change to a root data url like "zip:(file:/somepath/somename.zip)path_in_zip"
        /// </summary>
        /// <param name="templateFileName"></param>
        /// <returns></returns>
        public string GetActualUrl(string templateFileName)
        {
            Trap.trap();
            string url = Url;
            if (!url.ToLower().Trim().StartsWith("self:"))
                return url;
            if (templateFileName == null)
                throw new FileNotFoundException("The template file has never been saved to disk", url);
            if (!File.Exists(templateFileName))
                throw new FileNotFoundException("Could not find the zip file " + templateFileName, templateFileName);
            return "zip:file:" + templateFileName + "!" + url.Substring(5);
        }

        /// <summary>
        /// these are other user credentials this user has added to get access to this datasource
        /// </summary>
        public string[] OtherCredentials { get; set; } = null;

        /// <summary>
        /// data for this datasource in a form the engine can read
        /// </summary>
        public ObterenInterfaces.net.obteren.api.csharp.IReportDataSource EngineDataSource
        {
            get
            {
                if (datasource != null)
                    return datasource;
                datasource = new JsonDataSourceImpl(ConnectionString, JsonDataSourceImpl.MODE.JSONPATH);
                datasource.setIgnoreEvaluateExceptions(false);
                return datasource;
            }
        }

        /// <summary>
        /// Root node as best we understand it, of this dataset.
        /// </summary>
        public BaseNode Root
        {
            get
            {
                Trap.trap();
                if (root == null)
                    BuildNodes(null);
                return root;
            }
        }

        /// <summary>
        /// The name of this type of provider, i.e. "Microsoft SQL Server" or "XML" - not unique between instances, but 
        /// helpful to the user to know
        /// </summary>
        public string VendorName
        {
            get { return "JSON"; }
        }

        /// <summary>
        /// abbreviated info on the connection of this datasource for use in tooltip and tables 
        /// </summary>
        public string ConnectionInfo
        {
            get
            {
                return Url;
            }
        }

        /// <summary>
        /// name of the factory class that makes this
        /// </summary>
        public string FactoryClass
        {
            get { return "WindwardJSONClient"; }
        }

        /// <summary>
        /// return the factory from which this datasource object was created
        /// </summary>
        public IDataProviderFactory Factory
        {
            get { return DataProviderFactory.GetFactory("JsonDataSourceInfo"); }
        }


        public string GUID
        {
            get
            {
                return "3AE720F8-554A-42D9-A0A9-62273E57C8DB";
            }
        }

        #region Callback method that implements database callback for status
        public event global::net.obteren.utils.ado.WrDatabase.LoadStatus loadStatus;

        #endregion

        /// <summary>
        /// build the nodes of the metadata datasagement
        /// </summary>
        /// <param name="filename"></param>
        /// <returns>root of the tree</returns>
        public BaseNode BuildNodes(string filename)
        {
            root = new JsonDataSourceNode(null, this);
            return root;
        }

        /// <summary>
        /// datasets (user defined tables) in here, if any
        /// </summary>
        public ObterenInterfaces.net.obteren.datasource.DatasetBase[] Datasets
        {
            get
            {
                // not supported
                return new ObterenInterfaces.net.obteren.datasource.DatasetBase[0];
            }
        }

        /// <summary>
        /// add a dataset to this datasource
        /// </summary>
        public void AddDataset(ObterenInterfaces.net.obteren.datasource.DatasetBase dataset)
        {
            throw new NotSupportedException("Datasets not yet supported.");
        }

        /// <summary>
        /// remove a dataset from this datasource
        /// </summary>
        public void RemoveDataset(string datasetName)
        {
            throw new NotSupportedException("Datasets not yet supported.");
        }

        /// <summary>
        /// update a user defined table in this datasource (if the new name does not already exist)
        /// </summary>
        /// <param name="datasetName">name of user defined table to change</param>
        /// <param name="dataset">the new data for the user defined table</param>
        public void UpdateDataset(string datasetName, ObterenInterfaces.net.obteren.datasource.DatasetBase dataset)
        {
            throw new NotSupportedException("Datasets not yet supported.");
        }

        /// <summary>
        /// returns whether there is a root node in this already (in some cases, just connecting allows access to the 
        /// information for the check boxes, in others which go against a schema, you cannot 
        /// see the data until you open the connection and schema)
        /// </summary>
        public bool HasBaseNode
        {
            get
            {
                return (root != null);
            }
        }

        public void LoadBaseNode(BaseNode node)
        {
            root = node as JsonDataSourceNode;
        }

        /// <summary>
        /// Return the exception that that has already occured - if we know there is one, but don't want it 
        /// immediately, validation saves it
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// returns whether enough info is set so that this can actually connect to a datasource - i.e. a file not found
        /// is not sufficient info while a login name and password for a server is
        /// </summary>
        public bool HasConnectionInfo
        {
            get
            {
                return CanConnect(null);
            }
        }


        /// <summary>
        /// abbreviated info on which database or file this uses   
        /// </summary>
        public string FullName
        {
            get
            {
                return Url;
            }
        }

        public string UdtGuid { get; private set; }

        /// <summary>
        ///  convert a select clause for a SHORT node into one that represents a table for a COMBINED_TABLE node
        /// </summary>
        /// <param name="var"></param>
        /// <returns></returns>
        public string SelectItem(TemplateVar var)
        {
            string schemaSel = var.Dataset.Select;
            int end = schemaSel.LastIndexOf("[*]");
            int start = schemaSel.LastIndexOf('.');
            string sel1 = schemaSel.Substring(0, end + 3);
            string sel2 = "[?(@." + schemaSel.Substring(start + 1) + " == ${" + var.Name + "})]";
            string sel3 = schemaSel.Substring(end + 3);
            return sel1 + sel2 + sel3;
        }

        /// <summary>
        /// build a select to count the records in this table - may use limits from variables, users or user assumptions
        /// </summary>
        /// <returns></returns>
        public string SelectCount(TemplateVar var)
        {
            return "=COUNT(data(\"" + var.Dataset.Select + "\"))";
        }

        /// <summary>
        /// Add 'take N rows to this select, in some way using datasource syntax
        /// </summary>
        /// <param name="select"></param>
        /// <param name="maxRows"></param>
        /// <returns></returns>
        public string SelectTopN(string select, int maxRows)
        {
            if (select.Contains(".limit("))
                return select;
            return select + String.Format(".limit({0})", maxRows);
        }

        /// <summary>
        /// save the information to XML all at once (i.e. the reader does not call back on interior nodes).
        /// </summary>
        /// <param name="xmlWriter"></param>
        /// <param name="rootdirectory">The root but if this is not null, saves urls relative to this directory (ie don't save it)</param>
        /// <param name="saveOtherCred"></param>
        public void ToXml(XmlWriter xmlWriter, string rootdirectory, bool saveOtherCred)
        {
            string url = Url;
            if (rootdirectory != null)
                url = FileUtils.RelativePath(rootdirectory, url);
            string body = StringUtils.updateConnectionStringProperty(ConnectionString, "Url", url);
            body = AdoDataSourceInfo.WriteCredentials(xmlWriter, body, OtherCredentials, true, saveOtherCred);
            xmlWriter.WriteAttributeString("connection-string", body);
            if (!string.IsNullOrEmpty(UdtGuid))
                xmlWriter.WriteAttributeString("guid", UdtGuid);
        }

        /// <summary>
        /// build a datasource from an XML description of it
        /// </summary>
        /// <param name="node"></param>
        /// <param name="rootdirectory"> </param>
        /// <returns></returns>
        internal static IDataSourceInfo FromXml(XmlElement node, string rootdirectory)
        {
            string connectionString = node.GetAttribute("connection-string");
            string connectionstring = node.GetAttribute("connectionString");
            if (string.IsNullOrEmpty(connectionString) && !string.IsNullOrEmpty(connectionstring))
            {
                // old Json connection string (single URL)
                connectionString = string.Format("{0}={1};", "Url", connectionstring);
                string encoding = node.GetAttribute("encoding");
                if (!string.IsNullOrEmpty(encoding))
                    connectionString += string.Format("{0}={1};", "Encoding", encoding);
            }

            // if a path, concat root and it
            if (!string.IsNullOrEmpty(rootdirectory))
            {
                string url = StringUtils.getConnectionStringProperty(connectionString, "Url");
                url = FileUtils.CombineFullPath(rootdirectory, url);
                connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Url", url);
            }

            List<string> otherCreds = new List<string>();
            connectionString = AdoDataSourceInfo.ReadCredentials(connectionString, node, otherCreds);
            JsonDataSourceInfo json = new JsonDataSourceInfo(connectionString);
            json.EditInfo(connectionString);
            json.OtherCredentials = otherCreds.Count > 0 ? otherCreds.ToArray() : null;
            return json;
        }

        /// <summary>
        /// examine the query and the tag to determine the type of query this is, particularly singleton vs regular for a ListItem (which one it should be for others is fairly obvious).
        /// </summary>
        /// <param name="query"></param>
        /// <param name="tag"></param>
        /// <returns> other than NONE for List-Item, BODY-REPEAT and CART tags.</returns>
        public DataSourceUtils.QUERY_MODE GetQueryMode(string query, global::net.obteren.tags.BaseTag tag)
        {
            return DataSourceUtils.GetQueryMode(DataSourceUtils.SELECT_TYPE.JSON, query, tag);
        }
        #endregion

        /// <summary>
        /// has this datasource implement code generation - return a new code generator for this instance
        /// </summary>
        /// <returns></returns>
        public IDatasourceCodeGenerator GetCodeGenerator()
        {
            return new JsonDatasourceCodeGenerator(this);
        }

        /// <summary>
        /// return the Engine version of this query language
        /// </summary>
        /// <returns></returns>
        public Obteren.Core.Data.parser.IQueryLanguage QueryLanguage()
        {
            return new Obteren.Core.Data.parser.languages.jsonpath.JsonPathLanguage();
        }

        /// <summary>
        /// returns the datasource information (name, category and logo) for this datasource
        /// </summary>
        public VendorMetaData VendorMetaData()
        {
            return new VendorMetaData
            {
                Name = VendorName,
                Category = "Web/File",
                Logo = DataSourceLogos.json_logo
            };
        }


        /// <summary>
        /// calls back on the visitor to ask it to write out code or data for this provider
        /// </summary>
        /// <param name="visitor"></param>
        public void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor)
        {
            visitor.VisitJsonDataSource(this);
        }

    }
}
