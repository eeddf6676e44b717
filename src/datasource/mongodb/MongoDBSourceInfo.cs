using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Xml;
using Kailua.net.obteren.utils;
using MongoDB.Bson;
using MongoDB.Driver;
using Kailua.net.obteren.utils;
using net.obteren.utils.ado;
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.languages.sql;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.mongodb.utils;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.Resources;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsAPI.net.obteren.api.csharp;
using ObterenReportsDrivers.net.obteren.AccessProviders;

namespace ElraNo.net.obteren.arrow.datasource.mongodb
{

    public class MongoDBSourceInfo : IDataSourceInfo, ICodeGenerateElement
    {
        public ConnectionStringHelper CSH;
        /// <summary>
        /// Cached datasource to prevent multiple openings. Not the public. Must be close it yourself.
        /// </summary>
        private MongoDBDataSourceImpl datasource = null;

        MongoDBConnectionNode root;

        public string ConnectionStringWithCreds
        {
            get
            {
                return CSH.FullDangerous;
            }
        }

        public string ConnectionStringSafe
        {
            get
            {
                return CSH.FullStarred;
            }
        }

        public bool ComplexConnection
        {
            get
            {
                if (String.IsNullOrEmpty(ConnectionStringSafe)) return false;
                if (ConnectionStringSafe.Contains("?") || ConnectionStringSafe.Contains(",")) return true;
                return false;
            }
        }

        public WrCredentials Credentials
        {
            get
            {
                return CSH.Credentials;
            }
            set
            {
                throw new Exception("Cannot set credentials for a MongoDBSourceInfo object.");
            }
        }

        public String ConnectionString
        {
            get { return null; }
            set { }
        }



        public IEnumerable<BaseFullAccessProvider.PropertyInfo> ConnectionProperties { get; }

        public bool NeedCredentials
        {
            get { return Credentials != null && Credentials.IncompleteCredentials; }
        }

        public string Host
        {
            get { return CSH.Host; }
        }

        public string Database
        {
            get { return CSH.Database; }
        }

        #region init

        public MongoDBSourceInfo(String connectionString)
        {
            CSH = new ConnectionStringHelper(connectionString);
        }

        public MongoDBSourceInfo(ConnectionStringHelper csh)
        {
            this.CSH = csh;
        }

        public MongoDBSourceInfo(MongoDBSourceInfo source)
        {
            CSH = source.CSH;
            OtherCredentials = source.OtherCredentials;
            UdtGuid = source.UdtGuid;
        }
        #endregion init

        public void EditInfo(ConnectionStringHelper CSH)
        {
            this.CSH = CSH;
        }

        public IDataSourceInfo Duplicate()
        {
            return new MongoDBSourceInfo(this);
        }

        public string[] OtherCredentials { get; set; }

        /// <summary>
        /// Engine parses the query from here.
        /// </summary>
        public IReportDataSource EngineDataSource
        {
            get
            {
                if (this.datasource != null)
                    return this.datasource;
                this.datasource = new MongoDBDataSourceImpl(this.ConnectionStringWithCreds);
                return this.datasource;
            }
        }

        /// <summary>
        /// Printed in PrettyPrintSQL (SQL in Arrow).
        /// </summary>
        public string VendorName
        {
            get { return "MongoDB"; }
        }

        /// <summary>
        /// Printed out below the CONNECTION STRING header.
        /// </summary>
        public string ConnectionInfo
        {
            get { return ConnectionStringSafe; }
        }

        /// <summary>
        /// Used to create the driver and provider.
        /// </summary>
        public string FactoryClass
        {
            get { return "ObterenMongoDBClient"; }
        }

        /// <summary>
        /// Name of the factory, unique to templates and used in the code-generation.
        /// </summary>
        public IDataProviderFactory Factory
        {
            get { return DataProviderFactory.GetFactory("MongoDBSourceInfo"); }
        }

        /// <summary>
        /// Used as a unique identifier in the added list of data source nodes. It is placed in templates as a Schedule Variable and
        /// is used to find the database searialized in the template xml.
        /// </summary>
        public string GUID
        {
            get { return "01E7D34C-3875-4085-B584-4052879184F8"; }
        }

        /// <summary>
        /// Allows you to use a connection setup other than specifying the connection string directly. This will vary depending on the particular
        /// driver, so can be NULL.
        /// </summary>
        public IDictionary<string, string> AdvancedConnection { get; set; }

        public event WrDatabase.LoadStatus loadStatus;

        /// <summary>
        /// This is really for used for database implementations with non-persistant connections (like JDBC) to flush all connections. It is unusual, unlikely that
        /// it will ever be needed.
        /// </summary>
        public void ResetConnection()
        {
            if (this.datasource != null)
            {
                this.datasource.Close();
                this.datasource = null;
            }
            this.Error = null;
        }

        /// <summary>
        /// Delete any cache meta-data. Like column names, IDs, descriptions, foreign keys, enumerations, etc that might have been downloaded
        /// from the database rather than database-generated. Call this if the parsing of the select statements is failing for some reason.
        /// </summary>
        public void ReloadMetadata()
        {
            ResetConnection();
            root = null;
        }

        /// <summary>
        /// Build a node for every table, stored procedure, user-defined-type, etc in this data source. This is needed to validate select 
        /// statements and any columns or parameters in those.
        /// </summary>
        /// <returns>IDataSourceNode for the database.</returns>
        public BaseNode BuildNodes(string filename)
        {
            if (root == null)
            {
                var server = new MongoClient(ConnectionStringWithCreds);
                var mongoserver = server.GetServer();
                var mongodatabase = mongoserver.GetDatabase(CSH.Database);

                root = new MongoDBConnectionNode(null, this, mongodatabase);
            }
            return root;
        }

        /// <summary>
        /// Each datsource can have one or more datasets, which are queries to setup intermediate data tables.
        /// </summary>
        public DatasetBase[] Datasets
        {
            get { return new DatasetBase[0]; }
        }

        public void AddDataset(DatasetBase dataset)
        {
            throw new NotSupportedException("MongoDB does not support datasets.");
        }

        public void RemoveDataset(string datasetName)
        {
            throw new NotSupportedException("MongoDB does not support datasets.");
        }

        public void UpdateDataset(string datasetName, DatasetBase dataset)
        {
            throw new NotSupportedException("MongoDB does not support datasets.");
        }

        public bool HasBaseNode
        {
            get { return root != null; }
        }

        public void LoadBaseNode(BaseNode node)
        {
            root = node as MongoDBConnectionNode;
        }

        /// <summary>
        /// On creation, this is set true if it connects to the database and false if it does not.
        /// Note that if this is false the connection may have failed, there might just be missing meta-data from the report.
        /// Please try to figure out which it is so the error message can be posted to user. Look at Message, Error.
        /// </summary>
        public Exception Error { get; private set; }

        /// <summary>
        /// See if you can connect.
        /// </summary>
        /// <returns>true if successful. If false, use error to see why.</returns>
        public bool CanConnect(IOpenDatasourceStatus status)
        {
            try
            {

                var server = new MongoClient(ConnectionStringWithCreds);
                var mongoserver = server.GetServer();
                var mongodatabase = mongoserver.GetDatabase(CSH.Database);


                var list = mongodatabase.GetCollectionNames();
                Error = null;
            }
            catch (Exception e)
            {
                Error = e;
                return false;
            }
            return true;
        }

        public bool HasConnectionInfo
        {
            get { return CanConnect(null); }
        }

        public string FullName
        {
            get
            {
                return CSH.FullStarred;
            }
        }

        public string UdtGuid { get; private set; }

        public string SelectItem(TemplateVar var)
        {
            throw new NotSupportedException("MongoDB does not support select items.");
        }

        /// <summary>
        /// Return the select statement to be used to find out the row count.
        /// </summary>
        /// <param name="var"></param>
        /// <returns>The select statement to be used to get the row count (SELECT COUNT(*) FROM ...)</returns>
        public string SelectCount(TemplateVar var)
        {
            throw new NotSupportedException("MongoDB does not support select count.");
        }

        public string SelectTopN(string select, int maxRows)
        {
            if (!select.StartsWith("db.") || select.Contains(".limit("))
                return select;

            return select + string.Format(".limit({0})",maxRows);
        }

        #region Serialize

        public void ToXml(XmlWriter xmlWriter, string rootdirectory, bool saveOtherCred)
        {
            xmlWriter.WriteAttributeString("connectionString", CSH.FullForSerializing);

            if (CSH.Credentials != null)
                xmlWriter.WriteAttributeString("hasCreds", "true");
            else
                xmlWriter.WriteAttributeString("hasCreds", "false");
            if (!String.IsNullOrEmpty(UdtGuid))
                xmlWriter.WriteAttributeString("guid", UdtGuid);

            AdoDataSourceInfo.WriteCredentials(xmlWriter, CSH.Credentials, OtherCredentials, saveOtherCred);
        }

        internal static IDataSourceInfo FromXml(XmlElement node, String rootdirectory)
        {

            string cs = node.GetAttribute("connectionString");
            List<string> otherCredentials = new List<string>();
            WrCredentials creds = AdoDataSourceInfo.ReadCredentials(node, otherCredentials);
            //Just check to see if we didn't have user name and pw in our connection string because security...
            int index = cs.IndexOf(ConnectionStringHelper.HAS_CREDS);
            if (index != -1)
            {
                string hack = Uri.EscapeDataString(creds.Username ?? "") + ":" + Uri.EscapeDataString(creds.Password ?? "");
                cs = cs.Replace(ConnectionStringHelper.HAS_CREDS, hack);
            }
            MongoDBSourceInfo retVal = new MongoDBSourceInfo(cs) { OtherCredentials = otherCredentials.ToArray() };
            if (node.HasAttribute("guid"))
                retVal.UdtGuid = node.GetAttribute("guid");
            return retVal;
        }
        #endregion Serialize

        public DataSourceUtils.QUERY_MODE GetQueryMode(string query,global::net.obteren.tags.BaseTag tag)
        {
           return DataSourceUtils.GetQueryMode(DataSourceUtils.SELECT_TYPE.MONGODB,query,tag);
        }

        public IQueryLanguage QueryLanguage()
        {
            return new MongoDBQueryLanguage();
        }

        public void Close()
        {
            if (datasource != null)
                datasource.Close();
        }

        public VendorMetaData VendorMetaData()
        {
            return new VendorMetaData()
            {
                Name = "MongoDB",
                Category = "SQL",
                Logo = DataSourceLogos.mongodb_logo
            };
        }

        /// <summary>
        /// Get a code generate handler, so this specific datasource can generate custom code to get at the data.
        /// Optional, but if not supported generate code will fail to work.
        /// </summary>
        /// <returns></returns>
        public IDatasourceCodeGenerator GetCodeGenerator()
        {
            throw new NotSupportedException("MongoDB does not support generate code");
        }

        /// <summary>
        /// Accepts a IGenerateDataSourceVisitor
        /// </summary>
        /// <param name="visitor">IGenerateDataSourceVisitor</param>
        public void AcceptCodeGenerateVisitor(IGenerateDataSourceVisitor visitor)
        {
            visitor.VisitMongoDataSource(this);
        }
    }
}
