/*
 * Describes a data source taken from a report-definition (RDL) file, optionally through a shared
 * RDS file, on top of the general ADO data source info. Every constructor, SetFileNameCredentials
 * and ResetConnection end in LoadRDL. LoadRDL reads the vendor and connection string from the file
 * and builds the server, database and credentials that ConnectionString, CanConnect and BuildNodes
 * rely on. ToXml writes the RDL-specific attributes before the base attributes. FromXml reads them
 * back and picks a constructor depending on whether a full connection string was saved.
 * GetAllDataSources lists the data source names in a file so a caller can choose one to store in
 * Name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenReportsDrivers.net.obteren.datasource.ado;
using net.obteren.utils.ado;
using System.Collections;

namespace ElraNo.net.obteren.arrow.datasource.rdl {
  /// <summary>
  /// Information about a RDL datasource.
  /// </summary>
  public class RdlDataSourceInfo : AdoDataSourceInfo, IDisposable {
    /// <summary>
    /// The RDS filename (in the case of a shared datasource).
    /// </summary>
    private string rdsFilename;

    /// <summary>
    /// The RDL filename.
    /// </summary>
    private string rdlFilename;

    /// <summary>
    /// The name of the datasource in the RDL file being used.
    /// </summary>
    private string name;

    /// <summary>
    /// If true include all datasets and fields from this rdl.
    /// </summary>
    private bool incTables = false;

    /// <summary>
    /// The RDL report parameters.
    /// </summary>
    private readonly RdlReportParameter[] parameters;

    /// <summary>
    /// Default Constructor.
    /// </summary>
    public RdlDataSourceInfo() {
    }

    /// <summary>
    /// Constructor to build from a RDL file.
    /// </summary>
    /// <param name="rdsFilename">The RDS file (in the case of a shared datasource). null if not.</param>
    /// <param name="rdlFilename">The RDL file. null if unknown.</param>
    /// <param name="name">The name of the datasource in the RDL file being used. null if unknown.</param>
    /// <param name="credentials">The username/password credentials.</param>
    /// <param name="datasets">The datasets to use.</param>
    /// <param name="parameters">The parameters to use.</param>
    public RdlDataSourceInfo(string rdsFilename, string rdlFilename, string name, WrCredentials credentials, IEnumerable<AdoDataset> datasets, RdlReportParameter[] parameters) {
      // No vendor is passed here, so LoadRDL(true) below must take the vendor, server, database
      // and connection string from the RDL file.
      Trap.trap();
      this.rdsFilename = rdsFilename;
      this.rdlFilename = rdlFilename;
      this.name = name;
      this.credentials = credentials;
      // The datasets list is assumed to exist already, since AddRange is called on it without
      // creating it here.
      Trap.trap();
      this.datasets.AddRange(datasets);
      this.parameters = parameters;
      // Passing true forces every connection piece to be rebuilt from the file, discarding
      // anything the base constructor set.
      LoadRDL(true);
    }

    /// <summary>
    /// Constructor to build from a RDL file.
    /// </summary>
    /// <param name="vendor">The vendor to use.</param>
    /// <param name="connectionString">The connection string to use.</param>
    /// <param name="rdsFilename">The RDS file (in the case of a shared datasouce). null if not.</param>
    /// <param name="rdlFilename">The RDL file. null if unknown.</param>
    /// <param name="name">The name of the datasource in the RDL file being used. null if unknown.</param>
    /// <param name="datasets">The datasets to use.</param>
    /// <param name="parameters">The parameters to use.</param>
    public RdlDataSourceInfo(WrVendor vendor, string connectionString, string rdsFilename, string rdlFilename, string name, IEnumerable<AdoDataset> datasets, RdlReportParameter[] parameters) : base(vendor, connectionString) {
      this.rdsFilename = rdsFilename;
      this.rdlFilename = rdlFilename;
      this.name = name;
      this.datasets.AddRange(datasets);
      this.parameters = parameters;
      // Vendor and connection string arrive through the base constructor, so LoadRDL(false) only
      // fills in server or database pieces that are still null.
      LoadRDL(false);
    }

    /// <summary>
    /// Constructor to build from parts - used when reading from XML node.
    /// </summary>
    /// <param name="vendor">The vendor to use.</param>
    /// <param name="provider">The provider, e.g. "SQLOLEDB.1", or null if not OLE DB connection.</param>
    /// <param name="server">The server to connect to.</param>
    /// <param name="database">The database to connect to (may be null or empty string if default is used).</param>
    /// <param name="credentials">The username/password credentials. If null or empty, we use credentials logged in with.</param>
    /// <param name="rdsFilename">The RDS file (in the case of a shared datasouce). null if not.</param>
    /// <param name="rdlFilename">The RDL file. null if unknown.</param>
    /// <param name="name">The name of the datasource in the RDL file being used. null if unknown.</param>
    private RdlDataSourceInfo(WrVendor vendor, string provider, string server, string database, WrCredentials credentials, string rdsFilename, string rdlFilename, string name) : base(vendor, provider, server, database, credentials) {
      Trap.trap();
      this.rdsFilename = rdsFilename;
      this.rdlFilename = rdlFilename;
      this.name = name;
      // Parameters are not stored in XML, so this path always starts with an empty array rather
      // than null; only the default constructor leaves it null.
      this.parameters = new RdlReportParameter[0];
      LoadRDL(false);
    }

    /// <summary>
    /// The RDS filename (in the case of a shared datasource). null if none or unknown.
    /// </summary>
    public string RdsFilename {
      // An empty stored name is reported as null, so callers only need one test for "no shared
      // datasource".
      get {return (string.IsNullOrEmpty(rdsFilename) ? null : rdsFilename);}
    }

    /// <summary>
    /// The RDL filename. null if none or unknown.
    /// </summary>
    public string RdlFilename {
      get { return rdlFilename;}
    }

    /// <summary>
    /// The name of the datasource in the RDL file being used. null if none or unknown.
    /// </summary>
    public string Name {
      get { return name;}
    }

    /// <summary>
    /// The RDL report parameters.
    /// </summary>
    public RdlReportParameter[] Parameters {
      get { return parameters;}
    }

    /// <summary>
    /// If true include all datasets and fields from this rdl.
    /// </summary>
    public bool IncludeTables {
      get {return incTables;}
    }

    /// <summary>
    /// Loads the RDL and prepares all the values for connections.
    /// </summary>
    private void LoadRDL(bool rebuildVendor) {
      // Without both a file and a selected data source name there is nothing to read, and every
      // existing connection piece is left untouched.
      if (string.IsNullOrEmpty(rdlFilename) || string.IsNullOrEmpty(name))
        return;
      // With rebuildVendor true all three flags are set; otherwise only the pieces that are still
      // null are rebuilt.
      bool needVendor = rebuildVendor || wrVendor == null;
      bool needServer = rebuildVendor || wrServer == null;
      bool needDatabase = rebuildVendor || wrDatabase == null;
      if ((!needVendor) && (!needServer) && (!needDatabase))
        return;
      if (needVendor || needServer) {
        // The file is only opened when the vendor or server is needed; a missing database alone is
        // derived from the current connection string.
        RdlDataSource.RdlDatasourceProps props = RdlDataSource.GetDatasourceInfo(rdsFilename, rdlFilename, name);

        if (needVendor)
          wrVendor = props.Vendor;

        if (needServer) {
          // if we use the windows identity, buidd the connection string locally to insure it is right (if embedded u/p/d we trust it).
          if (props.UseTrusted) {
            WrConnectionParams cp = wrVendor.ConnectionParams(props.ConnectionString);
            // For Windows identity the connection string is rebuilt from just the server and
            // database, with empty credentials, so no user or password in the file is carried
            // over.
            connStr = wrVendor.ConnectionString(cp.Server, cp.Database, new WrCredentials(), true);
          }
          else
            connStr = props.ConnectionString;
        }
      }
      // odbc uses provider to specify ODBC name - must build properly or it fails.
      WrConnectionParams cp2 = wrVendor.ConnectionParams(ConnectionString);
      if (needVendor) {
        // The provider parsed from the connection string is copied to the vendor only when the
        // vendor was just rebuilt, and only if the string named one.
        if (cp2.Provider != null)
          wrVendor.OdbcProvider = cp2.Provider;
      }

      if (needServer || needDatabase)
	      credentials = cp2.Credentials ?? new WrCredentials();
      if (needServer)
        wrServer = (cp2.Server != null ? wrVendor.CreateServer(cp2.Server) : wrVendor.CreateServer(""));
      if (needDatabase)
        wrDatabase = (cp2.Database != null ? wrServer.CreateDatabase(cp2.Database, credentials) : wrServer.CreateDatabase("", credentials));
    }

    /// <summary>
    /// Returns an empty string if info ok, else returns the error to complain about.
    /// </summary>
    public string ValidateRDL {
	    get {
        // The checks run in order and only the first problem is returned: a missing name is
        // reported before a missing connection string.
        try {
          if (string.IsNullOrEmpty(name))
            return "DataSource in RDL file must be selected";
          if (string.IsNullOrEmpty(ConnectionString))
            return "RDL file has no connection string";
      	} catch (Exception ex) {
      		// Reading ConnectionString can throw while parsing or building the string; that
      		// message is returned as the validation error instead of propagating.
      		return ex.Message;
      	}
        return string.Empty;
	    }
    }

    /// <summary>
    /// The connection string we use to connect to the remote server.
    /// </summary>
    public override string ConnectionString {
      get {
        // With Windows identity the stored string is returned as is; otherwise server and database
        // are parsed out of it and a fresh string is built with the current credentials field.
        if (Credentials.UseWindowsIdentity)
          return base.ConnectionString;
        else {
          WrConnectionParams cp = Vendor.ConnectionParams(base.ConnectionString);
          return Vendor.ConnectionString(cp.Server, cp.Database, credentials, true);
        }
      }
    }

    /// <summary>
    /// Saves all the RDL information.
    /// </summary>
    /// <param name="rdsFileName"></param>
    /// <param name="rdlFileName"></param>
    /// <param name="includeTables"></param>
    /// <param name="dsName"></param>
    /// <param name="dsCredentials"></param>
    public void SetFileNameCredentials(string rdsFileName, string rdlFileName, bool includeTables, string dsName, WrCredentials dsCredentials) {
      // The fields are all replaced before LoadRDL(true) runs, because LoadRDL reads the file and
      // name fields to decide what to load.
      rdsFilename = rdsFileName;
      rdlFilename = rdlFileName;
      incTables = includeTables;
      name = dsName;
      // A new WrCredentials instance is created from the caller's object rather than keeping that
      // object itself.
      credentials = new WrCredentials(dsCredentials);
      // Note that LoadRDL(true) reassigns credentials from the parsed connection string when that
      // string carries credentials.
      LoadRDL(true);
    }

    /// <summary>
    /// The vendor name, e.g. "SQL Server", "MySql", "ODBC".
    /// </summary>
    public override string VendorName {
      get { return "RDL datasource"; }
    }


    /// <summary>
    /// Returns the IDataProviderFactory for this type.
    /// </summary>
    public override IDataProviderFactory Factory {
      get { return DataProviderFactory.GetFactory("RdlDataSourceInfo"); }
    }

    /// <summary>
    /// A GUID indicating what type of data source manager to use to form the connection.
    /// </summary>
    public override string GUID {
      get { return "6058FE19-E25A-462d-9E07-E3EC4D3B2274"; }
    }
    /// <summary>
    /// Builds the db information for this datasource.
    /// </summary>
    /// <returns></returns>
    public override BaseNode BuildNodes(string filename) {
      // The node tree is built once and cached in root; the filename argument is not used, since
      // the tree comes from the stored RDS/RDL files and data source name.
      if (root == null)
        root = new RdlNode(this, incTables, rdsFilename, rdlFilename, name);

      return root;
    }
    /// <summary>
    /// This is called to have the internal, cached connection object recalculated, if need be. Do not call if you
    /// do not know what you are doing!
    /// </summary>
    public override void ResetConnection() {
      base.ResetConnection();
      // After the base resets its cached connection, the vendor, server, database and credentials
      // are rebuilt from the file.
      LoadRDL(true);
    }

    /// <summary>
    /// Returns true if we can open the specified datasource. false if not. Call LastError to see why it failed.
    /// </summary>
    /// <returns></returns>
    public override bool CanConnect(IOpenDatasourceStatus status) {
      try {
        // A missing data source name fails before any connection is attempted, with the error kept
        // for LastError.
        if (string.IsNullOrEmpty(name)) {
          error =
            new ApplicationException("DataSource in RDL file must be selected");
          return false;
        }

        // Opening and immediately closing a connection proves the string works; the using block
        // disposes the connection even if Open throws.
        using (WrConnection conn = wrVendor.CreateConnection()) {
          conn.ConnectionString = ConnectionString;
          conn.Open();
          conn.Close();
        }
        error = null;
        return true;
      } catch (Exception ex) {
        // Any failure, such as a bad server or login, is caught and stored rather than thrown, so
        // the caller only sees false.
        error = ex;
        return false;
      }
    }

    /// <summary>
    /// Saves ourselves into the passed XML node.
    /// </summary>
    public override void ToXml(XmlWriter xmlWriter, string rootdirectory, bool saveOtherCred) {
      // These attributes are written before the base class writes its own attributes on the same
      // element, and FromXml reads both sets back.
      if (!string.IsNullOrEmpty(rdsFilename))
        xmlWriter.WriteAttributeString("rds-filename", rdsFilename);
      xmlWriter.WriteAttributeString("rdl-filename", rdlFilename);
      xmlWriter.WriteAttributeString("rdl-name", name);
      xmlWriter.WriteAttributeString("include-tables", (incTables ? "true" : "false"));

      base.ToXml(xmlWriter, rootdirectory, saveOtherCred);
    }

    /// <summary>
    /// Creates an IDataSourceInfo from the passed node (as created by ToXml()).
    /// </summary>
    /// <param name="node"></param>
    /// <param name="rootdirectory">If passed we store things as relative to this directory.</param>
    /// <returns></returns>
    public static IDataSourceInfo FromXml(XmlElement node, string rootdirectory) {
      // An absent rds-filename attribute gives null, meaning no shared datasource.
      string rds = (node.HasAttribute("rds-filename") ? node.GetAttribute("rds-filename") : null);
      string rdl = node.GetAttribute("rdl-filename");
      string name = node.GetAttribute("rdl-name");
      string providerclass = node.GetAttribute("provider-class");
      WrVendor vendor = WrProviderFactories.CreateProvider(providerclass);
      RdlDataSourceInfo adsi;
      // When a full connection string was saved, the public constructor rebuilds from it, with
      // empty datasets and parameters.
      if (node.HasAttribute("connection-string")) {
        Trap.trap();
        adsi = new RdlDataSourceInfo(vendor, node.GetAttribute("connection-string"), rds, rdl, name, new AdoDataset[0], new RdlReportParameter[0]);
      }
      else {
        string provider = (node.HasAttribute("provider") ? node.GetAttribute("provider") : null);
        string database = (node.HasAttribute("database") ? node.GetAttribute("database") : null);

        // Only the presence of windows-identity matters, not its value; otherwise username and
        // password attributes supply the credentials.
        if (node.HasAttribute("windows-identity"))
          adsi = new RdlDataSourceInfo(vendor, provider, node.GetAttribute("server"), database, new WrCredentials(), rds, rdl, name);
        else
          adsi = new RdlDataSourceInfo(vendor, provider, node.GetAttribute("server"), database, new WrCredentials(node.GetAttribute("username"), node.GetAttribute("password")), rds, rdl, name);
      }
      if (node.HasAttribute("guid"))
        adsi.udtGuid = node.GetAttribute("guid");

      if (node.HasAttribute("table-owner"))
        adsi.TableOwner = (WrVendor.ELEM_OWNER)Convert.ToInt32(node.GetAttribute("table-owner"));

      string tables = node.GetAttribute("include-tables");
      // GetAttribute returns an empty string for a missing attribute, so absence means false; the
      // comparison is case-sensitive, so "True" also gives false.
      adsi.incTables = (tables != null && tables == "true");

	    return adsi;
    }

    /// <summary>
    /// return all the datasource names defined in this rds/rdl file.
    /// </summary>
    /// <param name="filename"></param>
    /// <returns></returns>
    public static string[] GetAllDataSources(string filename) {
      // for non-existant strings, just return empty string - whoever called us should then be able to enter his own, any string.
      if (string.IsNullOrEmpty(filename))
        return new string[0];
      // Names are collected into a list so that whatever was read before a failure can still be
      // returned.
      List<string> names = new List<string>();
      try {
        XmlDocument doc = new XmlDocument();
        XmlNamespaceManager xnm = CreateNamespaceManager(doc, filename);
        // The def prefix is needed because the report elements sit in a default namespace; an
        // unprefixed path would match nothing.
        XmlNodeList xnl = doc.SelectNodes("/def:Report/def:DataSources/def:DataSource", xnm);
        if (xnl != null) {
          foreach (XmlNode xn in xnl) {
            // Attributes is null only for non-element nodes; a DataSource element without a Name
            // attribute makes the indexer return null and throws, which the catch below handles.
            if (xn.Attributes != null)
              names.Add(xn.Attributes["Name"].Value);
          }
        }
      } catch (Exception) {
        // A missing file, invalid XML or a nameless DataSource ends the scan, returning the names
        // found so far, which may be none.
        return names.ToArray();
      }
      return names.ToArray();
    }

    /// <summary>
    /// Creates an XmlNamespaceManager ready for searching.
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="filename"></param>
    /// <returns></returns>
    private static XmlNamespaceManager CreateNamespaceManager(XmlDocument doc, string filename) {
      // With no resolver, loading does not fetch external DTDs or entities referenced by the file.
      doc.XmlResolver = null;
      // The passed document is loaded here, so callers must hand in a new XmlDocument and query it
      // only after this returns.
      doc.Load(filename);
      XmlNamespaceManager xnm = new XmlNamespaceManager(doc.NameTable);
      // Queries must use these exact prefixes; the "def" namespace matches one specific RDL
      // schema, so files in another namespace return no nodes.
      xnm.AddNamespace("def", "http://schemas.microsoft.com/sqlserver/reporting/2003/10/reportdefinition");
      xnm.AddNamespace("rd", "http://schemas.microsoft.com/SQLServer/reporting/reportdesigner");
      return xnm;
    }

    #region Implementation of IDisposable

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose() {
      // No resources are released; the method holds only the Trap call.
      Trap.trap();
    }

    #endregion
  }
}
