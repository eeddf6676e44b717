/*
 * Holds the connection details of an OLAP data source and can test whether they open a connection.
 * Connection details come in one of two ways. A full connection string is kept as given and also
 * parsed into vendor server and database objects. Otherwise the string is built later from the
 * server name, database name and Credentials. The stored connStr always takes precedence over the
 * parts, and the protected wrVendor must be set before either ctor overload or a connection test
 * runs. Code generation is refused, and queries use the MDX language.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using log4net;
using Kailua.net.obteren.utils;
using net.obteren.env;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.schedule;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;
using net.obteren.utils.ado;
using Obteren.Core.Data.parser;
using net.obteren.tags;
using ObterenReportsDrivers.net.obteren.AccessProviders;

namespace ElraNo.net.obteren.arrow.datasource.OLAP
{
    class OLAPSourceInfo : IDataSourceInfo, ICodeGenerateElement
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(OLAPSourceInfo));
        private const string VENDOR_NAME = "MSSAS";

        #region fields
        public WrVendor Vendor;
        protected WrCredentials credentials;
        private IReportDataSource datasource;
        private string[] otherCredentials;
        #endregion fields

        #region IDataSourceInfo implementation

        #region Credentials, Connections stuff

        /// <summary>
        /// Uses to login to a datasource, like user name and password.  Null if none.
        /// </summary>
        public WrCredentials Credentials { get; set; }

        /// <summary>
        /// Uses to login to a datasource, like user name and password.  Null if none.
        /// </summary>
        public string[] OtherCredentials { get; set; }

        #endregion Credentials, Connections stuff

        public IReportDataSource EngineDataSource { get; private set; }

        public string VendorName { get; private set; }

        public string ConnectionInfo => "";

        public string FactoryClass { get; private set; }

        public IDataProviderFactory Factory { get; private set; }

        public string GUID { get; private set; }

        public IDictionary<String, String> AdvancedConnection { get; set; }

        public DatasetBase[] Datasets { get; private set; }

        public bool HasBaseNode { get; private set; }

        public Exception Error
        {
            get { return error; }
        }

        #endregion IDataSourceInfo implementation

        #region behavior
        /// <summary>
        /// Parses a connection string into server and database objects through the vendor and keeps
        /// the raw string in connStr, so GetConnStr later returns it unchanged. A null or empty
        /// string still creates a server and database, both with empty names. Any failure other
        /// than a DataConnectionException is wrapped in one that carries the string, so callers see
        /// a single exception type.
        /// </summary>
        protected void ctor(string connectionString)
        {
            try
            {
                otherCredentials = new string[0];
                connStr = connectionString;
                if (string.IsNullOrEmpty(connectionString))
                {
                    wrServer = wrVendor.CreateServer("");
                    wrDatabase = wrServer.CreateDatabase("", new WrCredentials());
                }
                else
                {
                    var cparam = wrVendor.ConnectionParams(connectionString);
                    if (null != cparam.Provider)
                        wrVendor.OdbcProvider = cparam.Provider;
                    // A missing server or database in the parsed parameters becomes an empty name
                    // rather than a null object.
                    wrServer = (null != cparam.Server) ? wrVendor.CreateServer(cparam.Server) : wrVendor.CreateServer("");
                    credentials = cparam.Credentials ?? new WrCredentials();
                    wrDatabase = (null != cparam.Database) ? wrServer.CreateDatabase(cparam.Database, credentials) : wrServer.CreateDatabase("", credentials);
                }
            }
            catch (Exception e)
            {
                if (e is DataConnectionException)
                    throw;
                throw new DataConnectionException("Create datasource", null, connectionString, null, null, e);
            }
        }
        /// <summary>
        /// Builds the connection from separate parts and clears connStr, so GetConnStr has to
        /// assemble the string from the server, database and credentials. A null or empty provider
        /// leaves the vendor's current provider in place.
        /// </summary>
        private void ctor(string provider, string server, string database, WrCredentials _credentials)
        {
            otherCredentials = new string[0];
            credentials = _credentials;
            if (!string.IsNullOrEmpty(provider))
                wrVendor.OdbcProvider = provider;
            connStr = null;
            wrServer = wrVendor.CreateServer(server);
            wrDatabase = wrServer.CreateDatabase(database, credentials);
        }

        /// <summary>
        /// the database connection string.
        /// </summary>
        public virtual string ConnectionString
        {
            // Always requests the password in the returned string.
            get { return GetConnStr(true); }
            // Setting this property re-runs the string-based ctor, which replaces the server,
            // database and credentials objects.
            set { ctor(value); }
        }

        public IEnumerable<BaseFullAccessProvider.PropertyInfo> ConnectionProperties { get; }

        /// <summary>
        /// return true if we are missing credentials.
        /// </summary>
        public bool NeedCredentials
        {
            // False when no Credentials object is set, so a source without credentials never
            // reports that it needs them.
            get { return Credentials != null && Credentials.IncompleteCredentials; }
            set { throw new ApplicationException("OLAP doesn't use this - it uses Credentials.IsNoCredentials"); }
        }
        /// <summary>
        /// Returns an empty string instead of throwing when the string can't be built. This happens
        /// when there is no server name or no Credentials, or, in Catalog mode, when there is no
        /// database name. The showPassword flag is passed straight through to the vendor.
        /// </summary>
        private string GetConnStr(bool showPassword)
        {
            if (!string.IsNullOrEmpty(connStr))
                return connStr;
            if ((null == wrServer) || (null == wrServer.Name) || (null == Credentials))
                return string.Empty;
            if ((wrVendor.DatabaseMode == WrVendor.DATABASE_MODE.Catalog) && ((null == wrDatabase) || (null == wrDatabase.Name)))
                return string.Empty;
            return wrVendor.ConnectionString(wrServer.Name, null == wrDatabase ? null : wrDatabase.Name, Credentials, showPassword);
        }
        /// <summary>
        /// return true if we are currently connected.
        /// </summary>
        public virtual bool CanConnect(IOpenDatasourceStatus status)
        {
            // Opens and closes a throwaway connection to test the settings. On success the stored
            // error is cleared and the result is true. On any failure the exception is logged as a
            // warning, stored in error for the Error property, and the result is false, so this
            // method never throws.
            string connectStr = null;
            try
            {
                connectStr = GetConnStr(true);
                using (var conn = wrVendor.CreateConnection())
                {
                    conn.ConnectionString = connectStr;
                    conn.Open();
                    conn.Close();
                }
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                var serv = (null == wrServer) ? null : wrServer.Name;
                var db = (null == wrDatabase) ? null : wrDatabase.Name;
                OLAPSourceInfo.log.Warn($"CanConnect ({wrVendor?.Name}, {serv}, {db})", ex);

                // An existing DataConnectionException keeps its type and only gets the connection
                // string, server and database filled in. Any other exception is wrapped in a new
                // DataConnectionException carrying the same details.
                var adoEx = ex as DataConnectionException;
                if (adoEx != null)
                {
                    Trap.trap();
                    adoEx.setProperties(connectStr, serv, db);
                }
                else
                    ex = new DataConnectionException(ex.Message, wrVendor?.ProviderClass, connectStr, serv, db, ex);

                error = ex;
            }
            return false;
        }
        #region Fields and their accessors
        protected IWrServer wrServer;
        protected IWrDatabase wrDatabase;
        public bool HasConnectionInfo { get; private set; }
        private bool hasConnectionInfo = true;
        protected Exception error;
        protected DatabaseNode root;
        protected WrVendor wrVendor;
        protected WrVendor.ELEM_OWNER tableOwner;
        protected string connStr;
        public event WrDatabase.LoadStatus loadStatus;
        public string FullName { get; private set; }
        public string UdtGuid { get; private set; }

        #endregion Fields and their accessors

        #endregion behavior

        #region Fields and their accessors
        private FileUtils.CONNECT_MODE protocol = FileUtils.CONNECT_MODE.ABSOLUTE_PATH;
        #endregion Fields and their accessors

        #region ICodeGenerateElement implementation

        /// <summary>
        /// Always throws, so callers must not treat an OLAP source as a code-generation target.
        /// </summary>
        public IDatasourceCodeGenerator GetCodeGenerator()
        {
            throw new NotSupportedException("OLAP does not support generate code");
        }

        #endregion ICodeGenerateElement implementation
        
        #region query language
        
        /// <summary>
        /// Returns a new MDX language object on each call.
        /// </summary>
        public IQueryLanguage QueryLanguage()
        {
            return new Obteren.Core.Data.parser.languages.olap.MdxLanguage();
        }

        #endregion query language

        #region vendor meta data

        /// <summary>
        /// Returns a new metadata object on each call, with the name OLAP and the category SQL.
        /// </summary>
        public VendorMetaData VendorMetaData()
        {
            return new VendorMetaData()
            {
                Name = "OLAP",
                Category = "SQL",
            };
        }

        #endregion vendor meta data
    }
}
