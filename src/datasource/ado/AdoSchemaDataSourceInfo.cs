using System;
using System.Xml;
using ElraNo.Resources;
using net.obteren.env;
using net.obteren.utils.ado;
using Kailua.net.obteren.utils;
using System.Linq;
using ElraNo.net.obteren.arrow.datasource.nodes;
using MetaDataElement = ObterenInterfaces.net.obteren.datasource.MetaDataElement;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    /// <summary>
    ///     Information on a SQL ADO database using the schema file to connect
    /// </summary>
    public class AdoSchemaDataSourceInfo : AdoDataSourceInfo
    {
        /// <summary>
        ///     TableOwner bits that include system elements.
        /// </summary>
        private const WrVendor.ELEM_OWNER OwnerSystem = (WrVendor.ELEM_OWNER)4;

        /// <summary>
        ///     TableOwner bits that include user elements.
        /// </summary>
        private const WrVendor.ELEM_OWNER OwnerUser = (WrVendor.ELEM_OWNER)3;

        /// <summary>
        ///     name of schema file for this datasource
        /// </summary>
        private string schemaFilename;

        /// <summary>
        ///     the loaded schema document. Null if it has not been loaded.
        /// </summary>
        private XmlDocument doc;

        /// <summary>
        ///     Empty ctor (for a default datasource).
        /// </summary>
        public AdoSchemaDataSourceInfo()
        {
            wrVendor = new global::net.obteren.utils.ado.Unknown.WrUnknownVendor("Sql Schema", "SQL database defined in schema file", "");
        }

        /// <summary>
        ///     ctor that connects with a connection string.
        /// </summary>
        /// <param name="schemaFilename">full path and name of the Obteren xml schema file.</param>
        /// <param name="vendor">the vendor.</param>
        /// <param name="connStr">the connection string to use to connect to the datasource.</param>
        public AdoSchemaDataSourceInfo(string schemaFilename, WrVendor vendor, string connStr)
            : base(vendor, connStr)
        {
            Trap.trap();
            this.schemaFilename = schemaFilename;
            LoadSchema();
        }

        /// <summary>
        ///     ctor that connects with the provider, server, database and credentials.
        /// </summary>
        public AdoSchemaDataSourceInfo(string schemaFilename, WrVendor vendor, string provider, string server,
            string database, WrCredentials credentials)
            : base(vendor, provider, server, database, credentials)
        {
            this.schemaFilename = schemaFilename;
            LoadSchema();
        }

        /// <summary>
        ///     copy constructor.
        /// </summary>
        /// <param name="src">The source.</param>
        public AdoSchemaDataSourceInfo(AdoSchemaDataSourceInfo src)
            : base(src)
        {
            schemaFilename = src.schemaFilename;
            if (src.doc != null)
                doc = (XmlDocument)src.doc.Clone();
        }

        /// <summary>
        ///     Returns a deep copy of this object.
        /// </summary>
        /// <returns>A copy of this object.</returns>
        public override IDataSourceInfo Duplicate()
        {
            return new AdoSchemaDataSourceInfo(this);
        }

        /// <summary>
        ///     Gets/Sets the name of schema file for this datasource.
        /// </summary>
        public string SchemaFilename
        {
            get { return schemaFilename; }
            set
            {
                if (schemaFilename != value)
                    doc = null;
                schemaFilename = value;
            }
        }

        /// <summary>
        ///     Loads the schema file declared in this.schemaFilename;
        /// </summary>
        private void LoadSchema()
        {
            if (doc != null)
                return;

            XmlDocument loaded = new XmlDocument();
            loaded.XmlResolver = null;
            loaded.Load(schemaFilename);
            doc = loaded;

            XmlNode node = doc.SelectSingleNode("/obteren-sql-schema/database/ado-connection/@class");
            if (node != null)
            {
                wrVendor = WrProviderFactories.CreateProvider(node.InnerText);
            }
            string provider = selectNodeText(doc, "/obteren-sql-schema/database/@provider");
            if (!String.IsNullOrEmpty(provider))
            {
                wrVendor.OdbcProvider = provider;
            }
            string server = selectNodeText(doc, "/obteren-sql-schema/database/@server");
            string database = selectNodeText(doc, "/obteren-sql-schema/database/@database");
            wrServer = wrVendor.CreateServer(server);
            if (doc.SelectSingleNode("/obteren-sql-schema/database/@credentials") != null)
                credentials = new WrCredentials();
            else
                credentials = new WrCredentials(selectNodeText(doc, "/obteren-sql-schema/database/@username"),
                    selectNodeText(doc, "/obteren-sql-schema/database/@password"));
            wrDatabase = wrServer.CreateDatabase(database, credentials);
            connStr = selectNodeText(doc, "/obteren-sql-schema/database/ado-connection");
        }

        /// <summary>
        ///     Selects the inner text of the node identified by select.
        /// </summary>
        private static string selectNodeText(XmlNode node, string select)
        {
            XmlNode node2 = node.SelectSingleNode(select);
            if (node2 == null)
                return null;
            return node2.InnerText;
        }

        /// <summary>
        ///     Loads the schema file indicated in the declaration.
        /// </summary>
        /// <returns>Error message (an empty string if no error)</returns>
        public string ValidateSchema
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty(ConnectionString))
                        return "Schema file has no connection string";
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
                return String.Empty;
            }
        }

        /// <summary>
        ///     Gets the ADO connection string to use when connecting to this datasource.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                LoadSchema();
                return wrVendor.ConnectionString(wrServer.Name, wrDatabase.Name, credentials, true);
            }
        }

        /// <summary>
        ///     Gets the name of this vendor.
        /// </summary>
        public override string VendorName
        {
            get { return @"Sql Schema datasource"; }
        }

        /// <summary>
        ///     Gets IDataProviderFactory for this DataSourceInfo.
        /// </summary>
        /// <returns>The IDataProviderFactory for this object.</returns>
        public override IDataProviderFactory Factory
        {
            get { return DataProviderFactory.GetFactory("AdoSchemaDataSourceInfo"); }
        }

        /// <summary>
        ///     Gets the GUID for this driver type.
        /// </summary>
        public override String GUID
        {
            get { return "1A1FC01C-81A8-4a8a-98C1-55E789747A5D"; }
        }

        /// <summary>
        ///     Queries the datasource and build node tree representing the contents of the datasource.
        /// </summary>
        public override BaseNode BuildNodes(string filename)
        {
            if ((root != null) && root.Populated)
                return root;
            root = new DatabaseNode(this, null);
            return root;
        }

        /// <summary>
        ///     Clears all default connections were set.
        /// </summary>
        public override void ResetConnection()
        {
            base.ResetConnection();
            doc = null;
        }

        /// <summary>
        ///     Takes the necessary information to connect to the database and replies if it can connect to it.
        /// </summary>
        public override bool CanConnect(IOpenDatasourceStatus status)
        {
            string connstr = null;
            try
            {
                LoadSchema();

                connstr = ConnectionString;
                using (WrConnection conn = wrVendor.CreateConnection())
                {
                    conn.ConnectionString = connstr;
                    conn.Open();
                    conn.Close();
                }
                error = null;
                return true;
            }
            catch (Exception ex)
            {
                Trap.trap();
                string server = (wrServer == null) ? null : wrServer.Name;
                string database = (wrDatabase == null) ? null : wrDatabase.Name;
                log.Warn(String.Format("CanConnect ({0}, {1}, {2})", (wrVendor == null) ? null : wrVendor.Name, server, database), ex);
                DataConnectionException dce = ex as DataConnectionException;
                if (dce != null)
                {
                    // a specific exception so very likely good info on failure; add in the datasource info.
                    Trap.trap();
                    dce.setProperties(connstr, server, database);
                }
                else
                {
                    Trap.trap();
                    ex = new DataConnectionException("CanConnect() failed", (wrVendor == null) ? null : wrVendor.ProviderClass,
                        connstr, server, database, ex);
                }
                error = ex;
                return false;
            }
        }

        /// <summary>
        ///     Loads the array of tables for this datasource.
        /// </summary>
        /// <returns>array of tables.</returns>
        public override WrTable[] GetTables()
        {
            LoadSchema();
            XmlNodeList nodes = doc.SelectNodes("/obteren-sql-schema/tables/table");
            if (nodes == null)
                return new WrTable[0];
            var list = new System.Collections.ArrayList();
            foreach (XmlNode node in nodes)
            {
                bool system = node.Attributes != null && ((node.Attributes["type"] == null ? "user" : node.Attributes["type"].Value) == "system");
                if ((system && ((TableOwner & OwnerSystem) == 0)) || (!system && ((TableOwner & OwnerUser) == 0)))
                    continue;
                XmlNode node2 = node.SelectSingleNode("./description");
                string schema = (node.Attributes != null && node.Attributes["schema"] != null) ? node.Attributes["schema"].Value : null;
                if (node.Attributes != null)
                {
                    var table = new WrTable(schema, node.Attributes["name"].Value, (node2 == null) ? "" : node2.InnerText, system,
                        GetColumns(node));
                    list.Add(table);
                }
            }
            return (WrTable[])list.ToArray(typeof(WrTable));
        }

        /// <summary>
        ///     Loads the array of views for this datasource.
        /// </summary>
        /// <returns>array of views.</returns>
        public override WrView[] GetViews()
        {
            LoadSchema();
            XmlNodeList nodes = doc.SelectNodes("/obteren-sql-schema/views/view");
            if (nodes == null)
                return new WrView[0];
            var list = new System.Collections.ArrayList();
            foreach (XmlNode node in nodes)
            {
                bool system = node.Attributes != null && ((node.Attributes["type"] == null ? "user" : node.Attributes["type"].Value) == "system");
                if ((system && ((TableOwner & OwnerSystem) == 0)) || (!system && ((TableOwner & OwnerUser) == 0)))
                    continue;
                XmlNode node2 = node.SelectSingleNode("./description");
                Trap.trap(node2 != null);
                string schema = (node.Attributes != null && node.Attributes["schema"] != null) ? node.Attributes["schema"].Value : null;
                if (node.Attributes != null)
                {
                    var view = new WrView(schema, node.Attributes["name"].Value, (node2 == null) ? "" : node2.InnerText, system,
                        GetColumns(node));
                    list.Add(view);
                }
            }
            return (WrView[])list.ToArray(typeof(WrView));
        }

        /// <summary>
        ///     builds an array of columns given the node of a table/view.
        /// </summary>
        /// <param name="nodeTable">the node of the table/view.</param>
        /// <returns>array of columns.</returns>
        private WrColumn[] GetColumns(XmlNode nodeTable)
        {
            XmlNodeList columns = nodeTable.SelectNodes("columns/column");
            System.Collections.Generic.IList<WrColumn> list = new System.Collections.Generic.List<WrColumn>();
            if (columns != null)
            {
                foreach (XmlNode node in columns)
                {
                    if (node.Attributes != null)
                    {
                        System.Data.DbType type = (System.Data.DbType)Enum.Parse(typeof(System.Data.DbType), node.Attributes["type"].Value, true);
                        XmlNode node2 = node.SelectSingleNode("./description");
                        if (node.Attributes != null)
                            list.Add(new WrColumn(node.Attributes["name"].Value, (node2 == null) ? "" : node2.InnerText, type));
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        ///     Loads the array of columns for the given table.
        /// </summary>
        /// <returns>array of columns.</returns>
        public override WrColumn[] GetColumns(WrBaseTable table)
        {
            LoadSchema();
            string select = String.IsNullOrEmpty(table.Schema)
                ? "[@name = '{1}']"
                : "[@schema = '{0}' and @name = '{1}']";
            XmlNodeList nodes = doc.SelectNodes(string.Format("/obteren-sql-schema/tables/table" + select + "/columns/column"
                    , table.Schema, table.Name));
            if ((nodes == null) || (nodes.Count == 0))
            {
                nodes = doc.SelectNodes(string.Format("/obteren-sql-schema/views/view" + select + "/columns/column"
                    , table.Schema, table.FullName));
                if (nodes == null)
                    return new WrColumn[0];
            }
            var list = new System.Collections.ArrayList();
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes != null)
                {
                    System.Data.DbType type = (System.Data.DbType)Enum.Parse(typeof(System.Data.DbType), node.Attributes["type"].Value, true);
                    XmlNode node2 = node.SelectSingleNode("./description");
                    if (node.Attributes != null)
                        list.Add(new WrColumn(node.Attributes["name"].Value, (node2 == null) ? "" : node2.InnerText, type));
                }
            }
            return (WrColumn[])list.ToArray(typeof(WrColumn));
        }

        /// <summary>
        ///     Loads the array of stored procedures for this datasource.
        /// </summary>
        /// <returns>array of stored procedures.</returns>
        public override global::net.obteren.utils.ado.WrStoredProcedure[] GetStoredProcedures()
        {
            LoadSchema();
            XmlNodeList nodes = doc.SelectNodes("/obteren-sql-schema/stored-procedures/stored-procedure");
            if (nodes == null)
                return new global::net.obteren.utils.ado.WrStoredProcedure[0];
            var procedures = new System.Collections.Generic.List<global::net.obteren.utils.ado.WrStoredProcedure>();
            foreach (XmlNode node in nodes)
            {
                bool system = node.Attributes != null && ((node.Attributes["type"] == null ? "user" : node.Attributes["type"].Value) == "system");
                if ((system && ((TableOwner & OwnerSystem) == 0)) || (!system && ((TableOwner & OwnerUser) == 0)))
                    continue;
                string schema = (node.Attributes != null && node.Attributes["schema"] != null) ? node.Attributes["schema"].Value : null;
                if (node.Attributes != null)
                {
                    string name = node.Attributes["name"].Value;
                    XmlNode node2 = node.SelectSingleNode("./description");
                    string desc = (node2 == null) ? "" : node2.InnerText;
                    string returnType = (node.Attributes != null && node.Attributes["returns"] != null) ? node.Attributes["returns"].Value : null;
                    Trap.trap(!String.IsNullOrEmpty(returnType));
                    var paramsList = new System.Collections.Generic.List<WrProcParam>();
                    XmlNodeList paramDbColl = node.SelectNodes("./parameters/parameter");
                    if (paramDbColl != null)
                        paramsList.AddRange(
                            paramDbColl.Cast<XmlNode>()
                                .Select(nodeParam => new { node = nodeParam, attrColl = nodeParam.Attributes })
                                .Where(a => a.attrColl != null)
                                .Select(
                                    a =>
                                        new WrProcParam(a.attrColl["name"].Value,
                                            (System.Data.DbType)Enum.Parse(typeof(System.Data.DbType), a.attrColl["db-type"].Value),
                                            0, false,
                                            (System.Data.ParameterDirection)
                                                Enum.Parse(typeof(System.Data.ParameterDirection), a.attrColl["direction"].Value))));
                    if (String.IsNullOrEmpty(returnType))
                        procedures.Add(new global::net.obteren.utils.ado.WrStoredProcedure(schema, name, desc, system, paramsList.ToArray()));
                    else
                        procedures.Add(
                            new global::net.obteren.utils.ado.WrStoredProcedure(schema, name, desc,
                                (System.Data.DbType)Enum.Parse(typeof(System.Data.DbType), returnType), system, paramsList.ToArray()));
                }
            }
            return procedures.ToArray();
        }

        /// <summary>
        /// saves information to an xml writer such that it can be reinitialized to the same state with FromXml.
        /// </summary>
        /// <param name="xmlWriter">The XmlWriter to save to.</param>
        /// <param name="rootdirectory">The full path of the root directory (with ending path delimiter - same as Globals.ElraNo.RootDir) with datasources/templates - used for saving file names as relative.</param>
        /// <param name="saveOtherCred">passed on to the base class.</param>
        public override void ToXml(XmlWriter xmlWriter, string rootdirectory, bool saveOtherCred)
        {
            xmlWriter.WriteAttributeString("schema-file", schemaFilename);
            base.ToXml(xmlWriter, rootdirectory, saveOtherCred);
        }

        /// <summary>
        ///     Loads an AdoSchemaDataSourceInfo from an xml node that is the opposite of ToXml.
        /// </summary>
        /// <param name="node">The element to initialize this from (this element - in &lt;datasource&gt; and &lt;template&gt; - is the child of datasources/templates).</param>
        /// <param name="rootdirectory">The full path of the root directory (with ending path delimiter - same as Globals.ElraNo.RootDir) with datasources/templates - used for saving file names as relative.</param>
        /// <returns>the initialized datasource.</returns>
        public new static IDataSourceInfo FromXml(XmlElement node, string rootdirectory)
        {
            string schemaFile = node.GetAttribute("schema-file");
            string providerClass = node.GetAttribute("provider-class");
            WrVendor vendor = WrProviderFactories.CreateProvider(providerClass);

            AdoDataSourceInfo ds;
            if (node.HasAttribute("connection-string"))
                ds = new AdoSchemaDataSourceInfo(schemaFile, vendor, node.GetAttribute("connection-string"));
            else
            {
                string provider = node.HasAttribute("provider") ? node.GetAttribute("provider") : null;
                string database = node.HasAttribute("database") ? node.GetAttribute("database") : null;
                if (node.HasAttribute("windows-identity"))
                    ds = new AdoSchemaDataSourceInfo(schemaFile, vendor, provider, node.GetAttribute("server"),
                        database, new WrCredentials());
                else
                    ds = new AdoSchemaDataSourceInfo(schemaFile, vendor, provider, node.GetAttribute("server"),
                        database, new WrCredentials(node.GetAttribute("username"), node.GetAttribute("password")));
            }

            if (node.HasAttribute("guid"))
                ds.udtGuid = node.GetAttribute("guid");
            if (node.HasAttribute("table-owner"))
                ds.TableOwner = (global::net.obteren.utils.ado.WrVendor.ELEM_OWNER)Convert.ToInt32(node.GetAttribute("table-owner"));
            return ds;
        }

        /// <summary>
        /// Set the trails of any items in the table.
        /// Have to do this on the raw tables to get the trails - including hidden fields.
        /// Note that the trail is in order from the field to the table it references (ie, <c>a.b = c.d = e.f</c> would have a trail of the items in order c and e).
        /// </summary>
        /// <param name="tables">the tables to set the trail of.</param>
        public void SetTrails(TableNode[] tables)
        {
            LoadSchema();
            foreach (TableNode tn in tables)
            {
                XmlNodeList nodes = doc.SelectNodes(String.Format("/obteren-sql-schema/tables/table[@name = '{0}']/keys/trail", tn.Element.FullName));
                if (nodes == null)
                    continue;
                foreach (XmlNode node in nodes)
                    if (node.Attributes != null)
                        tn.TrailColl.Add(new TableJoinTrail(node.Attributes["table"].Value, node.InnerText));
            }
        }
    }
}
