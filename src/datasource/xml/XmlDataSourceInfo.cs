using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using log4net;
using net.obteren.tags;
using net.obteren.util;
using Kailua.net.obteren.utils;
using StringUtils = net.obteren.util.StringUtils;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsDrivers.net.obteren.AccessProviders;
using ObterenReportsDrivers.net.obteren.datasource.xml;
using net.obteren.utils.ado;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.schedule;
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.antlrwrappers;
using Obteren.Core.Data.parser.languages.sql;
using Obteren.Core.Data.src.parser.validator;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.xml.xpath1;
using Resources = ElraNo.Resources;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
    /// <summary>
    /// Infomation on a report's XML data source.
    /// </summary>
    public abstract class XmlDataSourceInfo : IDataSourceInfo, ICodeGenerateElement
    {
        /// <summary>
        /// logger.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(XmlDataSourceInfo));

        protected IReportDataSource datasource;
        protected Exception error;

        public enum SCHEMA {none, xsi, url};
        protected SCHEMA schema;

        protected BaseNode root;
        // list of XPathDatasets used in this report
        protected readonly List<XPathDataset> datasets;
        protected string udtGuid;

        protected bool hasConnectionInfo = true;
        /// <summary>
        /// Ctor.
        /// </summary>
        public XmlDataSourceInfo()
        {
            ConnectionString = "";
            schema = SCHEMA.none;
            this.datasource = null;
            error = null;
            OtherCredentials = new string[0];
            datasets = new List<XPathDataset>();
        }

        /// <summary>
        /// Ctor.
        /// </summary>
        protected XmlDataSourceInfo(string connectionString, SCHEMA schema, string schemaConnectionString)
        {
            if (!connectionString.Contains("Url="))
                connectionString = "Url=" + connectionString + ";";

            ConnectionString = connectionString;
            this.schema = schema;
            if (schema == SCHEMA.url)
            {
                if (schemaConnectionString != null && !schemaConnectionString.Contains("Url="))
                {
                    Trap.trap();
                    schemaConnectionString = "Url=" + schemaConnectionString + ";";
                }
                SchemaConnectionString = schemaConnectionString;
            }
            this.datasource = null;
            error = null;
            OtherCredentials = new string[0];
            datasets = new List<XPathDataset>();
        }

        /// <summary>
        /// Some child classes will replicate the whole (complicated) connection string of their ctor into a url,
        /// but it limits the number of classes that will be generated and speeds the wizard by a lot.
        /// </summary>
        public abstract IDataSourceInfo Duplicate();

        /// <summary>
        /// Copy ctor.
        /// </summary>
        protected XmlDataSourceInfo(XmlDataSourceInfo src)
        {
            datasource = src.datasource;
            error = src.error;
            schema = src.schema;
            ConnectionString = src.ConnectionString;
            SchemaConnectionString = src.SchemaConnectionString;
            datasets = new List<XPathDataset>(src.datasets);
            udtGuid = src.udtGuid;
            OtherCredentials = src.OtherCredentials == null ? null : (string[])src.OtherCredentials.Clone();
        }

        /// <summary>
        /// other credentials needed to connect to the datasource such as certs.
        /// </summary>
        public string[] OtherCredentials { get; set; }

        /// <summary>
        /// Get the correct ICodeGenerator for this data source.
        /// </summary>
        /// <returns>The ICodeGenerator for this data source</returns>
        public abstract IDatasourceCodeGenerator GetCodeGenerator();

        /// <summary>
        /// Information needed by database connection, but is arbitrary.
        /// </summary>
        public IQueryLanguage QueryLanguage()
        {
            XPathV1Language language = new XPathV1Language();
            language.GetParser().AddQueryValidator(new XPathQueryValidator(root));
            return language;
        }

        #region Info

        /// <summary>
        /// In some cases, there is no connection information because the driver is missing.
        /// </summary>
        public bool HasConnectionInfo { get { return hasConnectionInfo; } }

        /// <summary>
        /// Our connection string in a form we will show the users to let them know where we are getting our data from.
        /// </summary>
        public string ConnectionInfo { get { return Url; } }

        /// <summary>
        /// What type of IDataProvider factory to use in getting our connection.
        /// </summary>
        public string FactoryClass { get { return "ObterenXmlClient"; } }

        /// <summary>
        /// All our credentials in one easy object.
        /// </summary>
        public WrCredentials Credentials
        {
            get
            {
                var userName = StringUtils.getConnectionStringProperty(ConnectionString, "Username");
                var pword = StringUtils.getConnectionStringProperty(ConnectionString, "Password");
                if (string.IsNullOrEmpty(userName) && string.IsNullOrEmpty(pword))
                {
                    string useIdent = StringUtils.getConnectionStringProperty(ConnectionString, "WindowsIdentity");
                    if (useIdent == "true")
                    {
                        Trap.trap();
                        return new WrCredentials(WrCredentials.CREDENTIALS_MODE.WINDOWS_IDENTITY);
                    }
                    var url = StringUtils.getConnectionStringProperty(ConnectionString, "Url");
                    // for URLs, default to Basic if it is a URL. If the user wants to change them to digest they have to edit their properties file by hand
                    if (FileUtils.IsURL(url))
                        return new WrCredentials(WrCredentials.CREDENTIALS_MODE.BASIC);
                    return new WrCredentials(WrCredentials.CREDENTIALS_MODE.WINDOWS_IDENTITY);
                }
                else
                    return new WrCredentials(StringUtils.getConnectionStringProperty(ConnectionString, "Domain"),
                        userName, pword);
            }

            set
            {
                if (value.UseWindowsIdentity)
                {
                    Trap.trap();

                    ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString,
                        "WindowsIdentity", "true");
                    ConnectionString = StringUtils.removeConnectionStringProperty(ConnectionString, "Username");
                    ConnectionString = StringUtils.removeConnectionStringProperty(ConnectionString, "Password");
                }
                else
                {
                    ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString,
                        "Domain", value.Domain);
                    ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString,
                        "Username", value.Username);
                    ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString,
                        "Password", value.Password);
                    if (!string.IsNullOrEmpty(SchemaConnectionString))
                    {
                        SchemaConnectionString = StringUtils.updateConnectionStringProperty(
                            SchemaConnectionString, "Domain", value.Domain);
                        SchemaConnectionString = StringUtils.updateConnectionStringProperty(
                            SchemaConnectionString, "Username", value.Username);
                        SchemaConnectionString = StringUtils.updateConnectionStringProperty(
                            SchemaConnectionString, "Password", value.Password);
                    }
                }
            }
        }

        /// <summary>
        /// Get Vendor Name.
        /// </summary>
        public abstract string VendorName { get; }

        /// <summary>
        /// Get the EngineDataSource. Can never be null.
        /// </summary>
        public abstract IReportDataSource EngineDataSource { get; }

        /// <summary>
        /// Get the IDataProviderFactory.
        /// </summary>
        public abstract IDataProviderFactory Factory { get; }

        /// <summary>
        /// Get GUID.
        /// </summary>
        public abstract string GUID { get; }

        /// <summary>
        /// Our connection string.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Get property list.
        /// </summary>
        public virtual IEnumerable<BaseFullAccessProvider.PropertyInfo> ConnectionProperties { get; }

        /// <summary>
        /// Test if we need user credentials (username and password).
        /// </summary>
        public bool NeedCredentials
        {
            get
            {
                string pword = StringUtils.getConnectionStringProperty(ConnectionString, "Password");
                if (!string.IsNullOrEmpty(pword))
                    return false;

                string userName = StringUtils.getConnectionStringProperty(ConnectionString, "Username");
                if (!string.IsNullOrEmpty(userName))
                    return true;

                BaseFullAccessProvider provider = FullAccessProviderFactory.GetAccessProvider(ConnectionString);
                return provider.NeedCredentials(ConnectionString);
            }
        }

        /// <summary>
        /// Our schema connection string for a url schema.
        /// </summary>
        public string SchemaConnectionString { get; set; }

        /// <summary>
        /// Get/set the url of our connection.
        /// </summary>
        public string Url
        {
            get { return StringUtils.getConnectionStringProperty(ConnectionString, "Url"); }
            set
            {
                string cleanUrl = FileUtils.FullPath(value);
                ConnectionString = StringUtils.updateConnectionStringProperty(ConnectionString, "Url", cleanUrl);
            }
        }

        /// <summary>
        /// Get the actual URL. For connections to files in a zip, it returns "self:path" - this returns
        /// the full url to the file.
        /// </summary>
        public string GetActualUrl(string templateFileName)
        {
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
        /// How do we test to see if it is valid?
        /// </summary>
        public SCHEMA Schema { get { return schema; } set { schema = value; } }

        /// <summary>
        /// Our schema url.
        /// </summary>
        public string SchemaUrl
        {
            get { return StringUtils.getConnectionStringProperty(SchemaConnectionString, "Url"); }
            set
            {
                string cleanUrl = FileUtils.FullPath(value);
                SchemaConnectionString = StringUtils.updateConnectionStringProperty(SchemaConnectionString, "Url",
                    cleanUrl);
            }
        }

        /// <summary>
        /// Was unknown on datasource creation.
        /// </summary>
        public event global::net.obteren.utils.ado.WrDatabase.LoadStatus loadStatus;
        #endregion Info

        #region Internal
        /// <summary>
        /// Construct the node tree for this data source information.
        /// </summary>
        /// <returns>XML Base Node for this data source information</returns>
        public BaseNode BuildNodes(string filename)
        {
            if (null != root && ((XmlDatabase) root).Populated)		// already did it
                return root;

            return (root = new XmlDatabase(this, filename, loadStatus));
        }
        #endregion Internal

        #region DataSets

        /// <summary>
        /// Get returns a list of datasets defined for this report. May return null.
        /// </summary>
        public DatasetBase[] Datasets { get { return datasets.ToArray(); } }

        /// <summary>
        /// Add this dataset to the reports list of datasets and auto add if needed.
        /// </summary>
        public void AddDataset(DatasetBase dataset)
        {
            datasets.Add((XPathDataset) dataset); 
            ReloadMetadata();
        }

        /// <summary>
        /// Remove a dataset from the list.
        /// </summary>
        public void RemoveDataset(string datasetName)
        {
            datasets.RemoveAll(dsOn => dsOn.Name == datasetName);
            ReloadMetadata();
        }
        /// <summary>
        /// Update a dataset with new info.
        /// </summary>
        public void UpdateDataset(string datasetName, DatasetBase dataset)
        {
            int index = datasets.FindIndex(dsOn => dsOn.Name == datasetName);
            datasets[index] = (XPathDataset) dataset;
            ReloadMetadata();
        }

        #endregion DataSets

        #region Connection

        /// <summary>
        /// This basically causes the next call to Check() on the adaptor to recheck our Connection String, and check for changes
        /// in things like variable values and asking for more datasources if we never got one. NOTE: Calling this on a fully connected
        /// adaptor will cause you to lose whatever connection you had - it resets everything.
        /// </summary>
        public void ResetConnection()
        {
            if (null != datasource)
            {
                datasource.Close();
                datasource = null;
            }
            error = null;
        }

        /// <summary>
        /// Regenerate the metadata for this data source and regenerate all the nodes needed to show the report's data tree.
        /// </summary>
        public void ReloadMetadata()
        {
            ResetConnection();

            root = null;
        }
        #endregion Connection

        #region Nodes

        /// <summary>
        /// Checks if Nodes are correctly built
        /// </summary>
        public bool HasBaseNode { get { return root != null; } }

        /// <summary>
        /// Reads-in base node from generated code (used when loading from code), replaces old 'root'
        /// </summary>
        public void LoadBaseNode(BaseNode node)
        {
            root = node;
        }
        #endregion Nodes

        /// <summary>
        /// Gets the error. this is the exception that was returned when we tried to connect on getDatasource(),
        /// null if no error.
        /// </summary>
        public Exception Error { get { return error; } }

        /// <summary>
        /// Get the full name of this connection within the local file system.
        /// </summary>
        public string FullName { get { return Url; } }
        /// <summary>
        /// our guid (uniquely identifies UDT).
        /// </summary>
        public string UdtGuid { get { return udtGuid; } }

        #region Sql
        /// <summary>
        /// Get an xpath that will select all the data for this template variable - it will select 1-n nodes in the data, each of
        /// which covers one item we need to create a graph for.
        /// </summary>
        /// <param name="var">template variable we are graphing</param>
        public string SelectItem(TemplateVar var)
        {
            Trap.trap(!string.IsNullOrEmpty(var.Dataset.SelectCheck));
            if (!string.IsNullOrEmpty(var.Dataset.SelectCheck))
                return var.Dataset.SelectCheck;
            if (var.Dataset.Fields.Count == 0 || null == var.Dataset.Fields[0].Metadata)
            {
                Trap.trap();
                int idpos = var.Dataset.Select.LastIndexOf('/');
                if (-1 == idpos)
                {
                    Trap.trap();
					return var.Dataset.Select;
                }
                StringBuilder sb = new StringBuilder(var.Dataset.Select.Substring(0, idpos));
                sb.Append('[').Append(var.Dataset.Select.Substring(idpos + 1));
                sb.Append(string.Format(" = {0}]", "${" + var.Name + "}"));
                return sb.ToString();
            }
            DatasetField field = var.Dataset.Fields.FirstOrDefault(fld => fld.PrimaryKey);
            Trap.trap(null == field);
            if (null == field)
                field = var.Dataset.Fields[0];
            return string.Format("{0}[{1} = {2}]", var.Dataset.Select, field.Metadata.SubSelect, "${" + var.Name + "}");
        }

        /// <summary>
        /// Get an xpath that will contain the single return count for this template variable.
        /// </summary>
        public string SelectCount(TemplateVar var)
        {
            Trap.trap(!string.IsNullOrEmpty(var.Dataset.SelectCount));
            if (!string.IsNullOrEmpty(var.Dataset.SelectCount))
                return var.Dataset.SelectCount;
            return "count(" + var.Dataset.Select + ")";
        }

        /// <summary>
        /// Transform a select to one with a maximum number of rows.
        /// </summary>
        /// <param name="select">select to transform</param>
        /// <param name="maxRows">maximum number of rows to select</param>
        /// <returns>transformed select</returns>
        public string SelectTopN(string select, int maxRows)
        {
            return select + "[position() <= " + maxRows + "]";
        }
        
        #endregion Sql

        #region Save/load

        /// <summary>
        /// Translate to xml.
        /// </summary>
        /// <param name="xmlWriter">Where to write our XML</param>
        /// <param name="rootdirectory">if not null, create relative paths for any paths based on this folder</param>
        /// <param name="saveOtherCred">not used</param>
        public void ToXml(XmlWriter xmlWriter, string rootdirectory, bool saveOtherCred)
        {
            string url = Url;
            if (null != rootdirectory)
                url = FileUtils.RelativePath(rootdirectory, url);
            string cs = StringUtils.updateConnectionStringProperty(ConnectionString, "Url", url);
            cs = AdoDataSourceInfo.WriteCredentials(xmlWriter, cs, OtherCredentials, true, saveOtherCred);

            xmlWriter.WriteAttributeString("connection-string", cs);

            xmlWriter.WriteAttributeString("schema", SchemaToString(schema));

            if (schema == SCHEMA.url)
            {
                url = SchemaUrl;
                if (null != rootdirectory)
                    url = FileUtils.RelativePath(rootdirectory, url);
                string ss = StringUtils.updateConnectionStringProperty(SchemaConnectionString, "Url", url);
                ss = AdoDataSourceInfo.WriteCredentials(xmlWriter, ss, OtherCredentials, false, saveOtherCred);

                xmlWriter.WriteAttributeString("schema-connection-string", ss);
            }
            if (!string.IsNullOrEmpty(udtGuid))
                xmlWriter.WriteAttributeString("guid", udtGuid);

            if (0 == Datasets.Length)
                return;

            xmlWriter.WriteStartElement("datasets");
            foreach (XPathDataset dataset in Datasets)
                dataset.ToXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Used to know what type of SCHEMA we have.
        /// </summary>
        protected static string SchemaToString(SCHEMA schema)
        {
            switch (schema)
            {
                case SCHEMA.xsi:
                    return "XSI";
                case SCHEMA.url:
                    return "URL";
            }
            return "NONE";
        }

        /// <summary>
        /// Used to get our SCHEMA.
        /// </summary>
        protected static SCHEMA StringToSchema(string type)
        {
            switch (type)
            {
                case "XSI":
                    return SCHEMA.xsi;
                case "URL":
                    return SCHEMA.url;
            }
            return SCHEMA.none;
        }

        /// <summary>
        /// Take the contents of an element of any type that inherits from XmlDataSourceInfo and add it to it.
        /// This code handles the common stuff - any versions that get added, some other subclasses may call it.
        /// </summary>
        /// <param name="node">node to read in from</param>
        /// <param name="rootdirectory">if not null, transform any relative paths by combining with this path</param>
        /// <param name="ctor">data source construction delegate</param>
        /// <returns>data source</returns>
        protected static IDataSourceInfo BaseFromXml(XmlElement node, string rootdirectory, Func<string,SCHEMA,string,XmlDataSourceInfo> ctor)
        {
            string url = node.GetAttribute("url");
            SCHEMA schema;
            string schemaAttrib = node.GetAttribute("schema");
            string schemaUrl = null;
            if (string.IsNullOrEmpty(schemaAttrib))
                schema = SCHEMA.none;
            else
            {
                schema = StringToSchema(schemaAttrib);
                if (schema == SCHEMA.url)
                    schemaUrl = node.GetAttribute("schema-url");
            }
            string connectionString = node.GetAttribute("connection-string");
            string schemaConnectionString = node.GetAttribute("schema-connection-string");
            if (string.IsNullOrEmpty(connectionString) && !string.IsNullOrEmpty(url))
            {
                connectionString = StringUtils.updateConnectionStringProperty("", "Url", url);
                schemaAttrib = node.GetAttribute("username");
                if (!string.IsNullOrEmpty(schemaAttrib))
                    connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Username",
                        schemaAttrib);
                schemaAttrib = node.GetAttribute("password");
                if (!string.IsNullOrEmpty(schemaAttrib))
                    connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Password",
                        schemaAttrib);
                schemaAttrib = node.GetAttribute("security-token");
                if (!string.IsNullOrEmpty(schemaAttrib))
                    connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Token", 
                        schemaAttrib);
                schemaAttrib = node.GetAttribute("protocol");
                if (schemaAttrib == "IDENTITY")
                    connectionString = StringUtils.updateConnectionStringProperty(connectionString, 
                        "WindowsIdentity", "true");
                else if (schemaAttrib == "BASIC")
                    connectionString = StringUtils.updateConnectionStringProperty(connectionString,
                        "AccessProvider", "Basic");
                else if (schemaAttrib == "WINDOWS_AUTH")
                    connectionString = StringUtils.updateConnectionStringProperty(connectionString,
                        "AccessProvider", "Negotiate");
            }
            if (string.IsNullOrEmpty(schemaConnectionString) && !string.IsNullOrEmpty(schemaUrl))
                schemaConnectionString = StringUtils.updateConnectionStringProperty("", "Url", schemaUrl);
            // fix relative paths
            if (!string.IsNullOrEmpty(rootdirectory))
            {
                url = StringUtils.getConnectionStringProperty(connectionString, "Url");
                url = FileUtils.CombineFullPath(rootdirectory, url);
                connectionString = StringUtils.updateConnectionStringProperty(connectionString, "Url", url);
                if (!string.IsNullOrEmpty(schemaConnectionString))
                {
                    url = StringUtils.getConnectionStringProperty(schemaConnectionString, "Url");
                    url = FileUtils.CombineFullPath(rootdirectory, url);
                    schemaConnectionString = StringUtils.updateConnectionStringProperty(schemaConnectionString, "Url", url);
                }
            }
            var otherCreds = new List<string>();
            connectionString = AdoDataSourceInfo.ReadCredentials(connectionString, node, otherCreds);
            if (!string.IsNullOrEmpty(schemaConnectionString))
                schemaConnectionString = AdoDataSourceInfo.ReadCredentials(schemaConnectionString, node, otherCreds);

            XmlDataSourceInfo ds = ctor(connectionString, schema, schemaConnectionString);
            ds.OtherCredentials = otherCreds.ToArray();
            if (node.HasAttribute("guid"))
                ds.udtGuid = node.GetAttribute("guid");

            // they are all the same now - prepare for future changes
            XmlNodeList nodeList = node.SelectNodes("./datasets/dataset");
            if (null != nodeList && nodeList.Count > 0)
            {
                foreach (XmlElement child in nodeList)
                    ds.AddDataset(new XPathDataset(child));
            }

            return ds;
        }

        #endregion Save/load
        /// <summary>
        /// Accept a visitor.
        /// </summary>
        /// <param name="visitor">The visitor to accept.</param>
        public abstract void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor);

        /// <summary>
        /// Check if we can connect without prompting.
        /// </summary>
        /// <param name="status">status while checking.</param>
        /// <returns>True if we can connect.</returns>
        public abstract bool CanConnect(IOpenDatasourceStatus status);

        /// <summary>
        /// Build the VendorMetadata.
        /// </summary>
        /// <returns>data source metadata</returns>
        public VendorMetaData VendorMetaData()
        {
            return new VendorMetaData
                {
                    Name = "XML",
                    Category = "Web/File", 
                    Logo = Resources.DataSourceLogos.xml,
                    HelpUrl = "http://docs.example/ATXMLConnect"
                };
        }

        public DataSourceUtils.QUERY_MODE GetQueryMode(string query, BaseTag tag)
        {
            return DataSourceUtils.GetQueryMode(DataSourceUtils.SELECT_TYPE.XML, query, tag);
        }

        /// <summary>
        /// Free up everything.
        /// </summary>
        public void Close()
        {
            if (null != datasource)
            {
                datasource.Close();
                datasource = null;
            }
        }
    }
}
