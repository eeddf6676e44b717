/*
 * Writes an XML description of a database's connection settings, tables, views and stored
 * procedures to a file. GenerateSchemaFile first writes a database element with the connection
 * attributes. It then loads the schema through AdoDataSourceInfo.BuildNodes and wraps it in a
 * DatabaseNode, whose children are read by position: tables first, views second, and an optional
 * third group of stored procedures. Each group is walked and written as nested elements, with
 * progress sent to the optional ShowBuildStatus callback. The static BaseNode.MaxNodes is raised
 * to int.MaxValue for the run and restored in finally; errors are logged and rethrown.
 */
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.nodes;
using net.obteren.utils.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.ado {
  public class SqlSchemaUtils {
    /// <summary>
    /// Records skipped nodes at Info level and any failure of the whole run at Error level.
    /// </summary>
    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(SqlSchemaUtils));

    /// <summary>
    /// Generate a SQL schema file.
    /// </summary>
    /// <param name="schemaFilename">filename of file to create.</param>
    /// <param name="ShowBuildStatus">call back during build.</param>
    /// <param name="vendor">vendor login (i.e. "Sql Server 7")</param>
    /// <param name="providerName">driver name -- may be null.</param>
    /// <param name="serverName">Server name -- may be null.</param>
    /// <param name="databaseName">Database name -- may be null.</param>
    /// <param name="username">User name (if null uses NTLM)</param>
    /// <param name="password">Password.</param>
    /// <param name="connectionString">Full connection string -- may be null, if not null all of above ignored.</param>
    public static void GenerateSchemaFile(string schemaFilename, WrDatabase.LoadStatus ShowBuildStatus, WrVendor vendor, string providerName, string serverName, string databaseName, string username, string password, string connectionString) {
      // BaseNode.MaxNodes is static and shared, so the old value is saved here for finally to put
      // back; any other code reading it during this call sees int.MaxValue.
      int tempMax = BaseNode.MaxNodes;
      BaseNode.MaxNodes = int.MaxValue;
      // Declared outside the try so that finally can close the file when an exception occurs
      // partway through writing.
      XmlTextWriter writer = null;
      try {
        // The absolute path is used both to create the file and in the status messages, so the
        // user sees where it was written.
        string path = Path.GetFullPath(schemaFilename);
        if (ShowBuildStatus != null)
          ShowBuildStatus(WrDatabase.TYPE.WriteLine, string.Format("Creating SQL schema file {0}", path));
        writer = new XmlTextWriter(path, Encoding.UTF8) { Formatting = Formatting.Indented };
        writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
        writer.WriteStartElement("obteren-sql-schema");
        writer.WriteAttributeString("version", "7.1");
        writer.WriteComment("type= DB2, MySql, ODBC, OleDb, Oracle, SQL Server");
        writer.WriteComment("credentials='identity' OR username= and password=");
        writer.WriteStartElement("database");
        writer.WriteAttributeString("type", vendor.Name);
        if (!string.IsNullOrEmpty(providerName))
          writer.WriteAttributeString("provider", providerName);
        if (!string.IsNullOrEmpty(serverName))
          writer.WriteAttributeString("server", serverName);
        if (!string.IsNullOrEmpty(databaseName))
          writer.WriteAttributeString("database", databaseName);
        // With a username, both username and password attributes are written; with a null or empty
        // username, only credentials='identity' is written. That second case matches the default
        // WrCredentials used for loading below.
        if (!string.IsNullOrEmpty(username)) {
          writer.WriteAttributeString("username", username);
          writer.WriteAttributeString("password", password);
        } else
          writer.WriteAttributeString("credentials", "identity");
        writer.WriteStartElement("ado-connection");
        writer.WriteAttributeString("class", vendor.ProviderClass);
        writer.WriteString(connectionString);
        writer.WriteEndElement();
        writer.WriteComment("place jdbc-connection node here");
        // Closes the database element. The whole connection header is therefore in the file before
        // the database is contacted.
        writer.WriteEndElement();

        //read in the schema
        if (ShowBuildStatus != null)
          ShowBuildStatus(WrDatabase.TYPE.WriteLine, "reading PK:FK relationships...");
        AdoDataSourceInfo dataSourceInfo;
        // A non-empty connection string takes precedence when loading: provider, server, database
        // and credentials are then not passed to AdoDataSourceInfo, although they were still
        // written as attributes above.
        if (string.IsNullOrEmpty(connectionString))
          dataSourceInfo = new AdoDataSourceInfo(vendor, providerName, serverName, databaseName,
            string.IsNullOrEmpty(username) ? new WrCredentials() : new WrCredentials(username, password));
        else
          dataSourceInfo = new AdoDataSourceInfo(vendor, connectionString);
        // The owner setting and the loadStatus subscription are made before BuildNodes, so loading
        // progress reaches the same callback as this method's own messages.
        dataSourceInfo.TableOwner = WrVendor.ELEM_OWNER.KNOWN_OWNER;
        dataSourceInfo.loadStatus += ShowBuildStatus;
        dataSourceInfo.BuildNodes(null);
        DatabaseNode node = new DatabaseNode(dataSourceInfo, null);
        // True if any table in the first child group has at least one join trail; written below as
        // meta-keys. For example, three tables where one has a single trail give "true".
        bool trailsInTables = ((BaseNode)node.Children.ElementAt(0)).Children.OfType<TableNode>().Any(tabl => tabl.TrailColl.Count > 0);

        //write out tables
        if (ShowBuildStatus != null)
          ShowBuildStatus(WrDatabase.TYPE.WriteLine, "writing tables");
        writer.WriteStartElement("tables");
        writer.WriteAttributeString("meta-pk", "false");
        writer.WriteAttributeString("meta-keys", trailsInTables ? "true" : "false");
        writer.WriteComment("type= user, system");
        writer.WriteComment("alias, nickname, description all optional");
        // Keeps the explanatory XML comments to the first table written, so a file with ten tables
        // shows the column and keys hints once.
        bool firstPass = true;
        foreach (BaseNode table in ((BaseNode)node.Children.ElementAt(0)).Children) {
          TableNode tn = table as TableNode;
          // Children that are not TableNode are logged and left out of the file; continue skips
          // the firstPass reset, so the hints still go with the first real table.
          if (tn == null) {
            if (log.IsInfoEnabled)
              log.Info(string.Format("Table error: {0}", table.Text));
            continue;
          }
          writer.WriteStartElement("table");
          if (!string.IsNullOrEmpty(tn.Element.Schema))
            writer.WriteAttributeString("schema", tn.Element.Schema);
          writer.WriteAttributeString("name", tn.Element.Name);
          writer.WriteAttributeString("type", tn.TableElement.IsSystem ? "system" : "user");
          if (!string.IsNullOrEmpty(tn.Description))
            writer.WriteElementString("description", tn.Element.Description);
          writer.WriteStartElement("columns");
          if (firstPass) {
            writer.WriteComment("alias, nickname, description all optional");
            writer.WriteComment("optional column attribute pk='true' if column is a primary key");
          }
          // Every child of a table is cast to ColumnNode; any other child type throws
          // InvalidCastException, which the catch below logs and rethrows.
          foreach (ColumnNode col in tn.Children) {
            writer.WriteStartElement("column");
            writer.WriteAttributeString("name", col.Element.FullName);
            // The type is written as the enum member name of the column's DbType.
            writer.WriteAttributeString("type", col.ColumnElement.DbType.ToString());
            if (!string.IsNullOrEmpty(col.Element.Description))
              writer.WriteElementString("description", col.Element.Description);
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
          if (firstPass)
            writer.WriteComment("<keys>\n<trail table='table2'>table1.column1=table2.column2[;table2.column2=table3.column3]</trail>\n</keys>");
          // A keys element is written for every table, left empty when TrailColl has no trails.
          writer.WriteStartElement("keys");
          foreach (TableJoinTrail trail in tn.TrailColl) {
            writer.WriteStartElement("trail");
            // Each trail becomes one element: the target table as an attribute and the raw trail
            // text as its content.
            writer.WriteAttributeString("table", trail.Table);
            writer.WriteString(trail.RawTrail);
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
          writer.WriteEndElement();
          firstPass = false;
        }
        writer.WriteEndElement();

        //write out views
        if (ShowBuildStatus != null)
          ShowBuildStatus(WrDatabase.TYPE.WriteLine, "writing views");
        writer.WriteStartElement("views");
        writer.WriteAttributeString("meta-source", "false");
        writer.WriteComment("same setting as tables except no keys");
        writer.WriteComment("column has the additional attribute source='Table.Column'");
        // Views come from the second child group and follow the table layout, but without keys and
        // without the first-pass hints.
        foreach (BaseNode table in ((BaseNode)node.Children.ElementAt(1)).Children) {
          TableNode tn = table as TableNode;
          if (tn == null) {
            if (log.IsInfoEnabled)
              log.Info(string.Format("View error: {0}", table.Text));
            continue;
          }
          writer.WriteStartElement("view");
          if (!string.IsNullOrEmpty(tn.Element.Schema))
            writer.WriteAttributeString("schema", tn.Element.Schema);
          writer.WriteAttributeString("name", tn.Element.Name);
          writer.WriteAttributeString("type", tn.TableElement.IsSystem ? "system" : "user");
          if (!string.IsNullOrEmpty(tn.Element.Description))
            writer.WriteElementString("description", tn.Element.Description);
          writer.WriteStartElement("columns");
          foreach (ColumnNode col in tn.Children) {
            writer.WriteStartElement("column");
            writer.WriteAttributeString("name", col.Element.FullName);
            writer.WriteAttributeString("type", col.ColumnElement.DbType.ToString());
            if (!string.IsNullOrEmpty(col.Element.Description)) {
              Trap.trap();
              writer.WriteElementString("description", col.Element.Description);
            }
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
          writer.WriteEndElement();
        }
        writer.WriteEndElement();

        //write out stored procedures
        if (node.Children.Count() > 2 && node.Children.ElementAt(2).Children.Any()) {
          if (ShowBuildStatus != null)
            ShowBuildStatus(WrDatabase.TYPE.WriteLine, "writing stored procedures");
          writer.WriteStartElement("stored-procedures");
          writer.WriteComment("only has parameters sub-node if it has parameters");
          foreach (BaseNode sp in node.Children.ElementAt(2).Children) {
            // Non-procedure children are logged and skipped, as for tables and views.
            StoredProcNode sn = sp as StoredProcNode;
            if (sn == null) {
              if (log.IsInfoEnabled)
                log.Info(string.Format("StoredProcedure error: {0}", sp.Text));
              continue;
            }
            writer.WriteStartElement("stored-procedure");
            if (!string.IsNullOrEmpty(sn.ProcElement.Schema))
              writer.WriteAttributeString("schema", sn.ProcElement.Schema);
            writer.WriteAttributeString("name", sn.ProcElement.Name);
            writer.WriteAttributeString("type", sn.ProcElement.IsSystem ? "system" : "user");
            // The returns attribute appears only for procedures that report a return value.
            if (sn.ProcElement.HasReturnValue)
              writer.WriteAttributeString("returns", sn.ProcElement.ReturnType.ToString());
            if (!string.IsNullOrEmpty(sn.ProcElement.Description)) {
              Trap.trap();
              writer.WriteElementString("description", sn.ProcElement.Description);
            }
            // The parameters element is written only when the procedure has at least one
            // parameter.
            if (sn.ProcElement.Parameters.Length > 0) {
              writer.WriteStartElement("parameters");
              foreach (WrProcParam pm in sn.ProcElement.Parameters) {
                writer.WriteStartElement("parameter");
                writer.WriteAttributeString("name", pm.Name);
                // Direction and db-type are written as enum member names.
                writer.WriteAttributeString("direction", pm.Direction.ToString());
                writer.WriteAttributeString("db-type", pm.DbType.ToString());
                writer.WriteEndElement();
              }
              writer.WriteEndElement();
            }
            writer.WriteEndElement();
          }
          writer.WriteEndElement();
        }


        //finish with file and close.
        writer.WriteEndElement();
        // Closing here flushes the file before the success message is reported.
        writer.Close();
        if (ShowBuildStatus != null)
          ShowBuildStatus(WrDatabase.TYPE.WriteLine, string.Format("Schema file {0} successfully built", path));
      }
      catch (System.Exception e) {
        log.Error("GenerateSchemaFile", e);
        // A bare throw rethrows the same exception with its stack trace after logging.
        throw;
      }
      finally {
        // On the failure path this closes whatever part of the file was written; writer stays null
        // only if the failure came before it was created.
        if (writer != null)
          writer.Close();
        // Restored on success and on failure alike, so the raised limit does not outlast this
        // call.
        BaseNode.MaxNodes = tempMax;
      }
    }
  }
}
