using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using net.obteren.utils.ado;
using net.obteren.utils.ado.ODBC;
using net.obteren.utils.ado.OleDb;
using net.obteren.utils.ado.SqlServer;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.udt;
using ObterenReportsDrivers.net.obteren.datasource.ado;

namespace ElraNo.net.obteren.arrow.datasource.rdl
{
    /// <summary>
    /// Represents a single Rdl DataSource from an Rdl File.
    /// </summary>
    public class RdlDataSource : UdtDataSource
    {
        private enum VENDOR {SQL_SERVER, ODBC, OLEDB, UNKNOWN};
        
        private RdlDataSource(String name, string rdsFilename, string rdlFilename, VENDOR vendor, String connectionString, bool integratedSecurity, IEnumerable<AdoDataset> datasets, RdlReportParameter[] parameters)
        {
            this.name = name;

            WrVendor ven = MakeVendor(name, vendor, connectionString);
            WrCredentials crd = integratedSecurity ? new WrCredentials() : new WrCredentials("", "");
            if (integratedSecurity)
            {
                WrConnectionParams parms = ven.ConnectionParams(connectionString);
                connectionString = ven.ConnectionString(parms.Server, parms.Database, crd, true);
            }
            datasource = new RdlDataSourceInfo(ven, connectionString, rdsFilename, rdlFilename, name, datasets, parameters) { Credentials = crd };
        }

        private static WrVendor MakeVendor(String name, VENDOR vendor, string connectionString)
        {
            WrVendor ret;
            switch (vendor)
            {
                case VENDOR.ODBC:
                    ret = new WrOdbcVendor();
                    break;
                case VENDOR.OLEDB:
                    Trap.trap();
                    ret = new WrOleDbVendor();
                    break;
                case VENDOR.SQL_SERVER:
                    ret = new WrSqlServerVendor();
                    break;
                default:
                    ret = new global::net.obteren.utils.ado.Unknown.WrUnknownVendor(name, string.Empty, null);
                    break;
            }

            WrConnectionParams parms = ret.ConnectionParams(connectionString);
            if (!String.IsNullOrEmpty(parms.Provider))
                ret.OdbcProvider = parms.Provider;
            return ret;
        }

        /// <summary>
        /// The vendor, connection string and if we should use a trusted connection for the datasource.
        /// </summary>
        public class RdlDatasourceProps
        {
            private readonly global::net.obteren.utils.ado.WrVendor vendor;
            private readonly string connectionString;
            private readonly bool useTrusted;

            /// <summary>
            /// Construct class that holds information about an RDL datasource.
            /// </summary>
            /// <param name="vendor">As computed.</param>
            /// <param name="connectionString">As computed.</param>
            /// <param name="useTrusted">As computed.</param>
            public RdlDatasourceProps(global::net.obteren.utils.ado.WrVendor vendor, string connectionString, bool useTrusted)
            {
                this.vendor = vendor;
                this.connectionString = connectionString;
                this.useTrusted = useTrusted;
            }

            /// <summary>
            /// The vendor of the datasource.
            /// </summary>
            public global::net.obteren.utils.ado.WrVendor Vendor
            {
                get { return this.vendor; }
            }

            /// <summary>
            /// The connection string for the datasource.
            /// </summary>
            public string ConnectionString
            {
                get { return this.connectionString; }
            }


            /// <summary>
            /// Returns true if the proper setting is to use a trusted connection for this datasource (so login/pass is ignored).
            /// </summary>
            public bool UseTrusted
            {
                get { return this.useTrusted; }
            }
        }


        // even entries are for a data source embedded in the RDL, odd entries for one in an RDS file
        private static readonly String[] selects = {
                                                       "./def:ConnectionProperties/def:DataProvider", "./ConnectionProperties/Extension",
                                                       "./def:ConnectionProperties/def:IntegratedSecurity", "./ConnectionProperties/IntegratedSecurity",
                                                       "./def:ConnectionProperties/def:ConnectString", "./ConnectionProperties/ConnectString",
                                                   };

        /// <summary>
        /// Get the connection string and vendor for a specific datasource in an RDL/RDS.
        /// </summary>
        /// <param name="rdsFilename">The RDS filename is any, in not embedded in the RDL.</param>
        /// <param name="rdlFilename">The RDL filename.</param>
        /// <param name="datasourceName">The name of the datasource in the RDL file.</param>
        /// <returns>The vendor, conneciton string and if we should use a trusted connection for the datasource.</returns>
        public static RdlDatasourceProps GetDatasourceInfo(String rdsFilename, String rdlFilename, String datasourceName)
        {
            Trap.trap();
            XmlDocument rdl = new XmlDocument();
            rdl.Load(rdlFilename);
            XmlNamespaceManager namespaceManager = RdlFile.GetRdlNamespaceManager(rdl);

            XmlDocument rds;
            XmlNamespaceManager rdsNsMgr;
            if (string.IsNullOrEmpty(rdsFilename))
            {
                rds = null;
                rdsNsMgr = null;
            }
            else
            {
                Trap.trap();
                rds = new XmlDocument();
                rds.Load(rdsFilename);
                rdsNsMgr = RdlFile.GetRdsNamespaceManager(rds);
            }

            XmlElement node = (XmlElement)rdl.SelectSingleNode(String.Format("/def:Report/def:DataSources/def:DataSource[@Name='{0}']" , datasourceName), namespaceManager);
            String conn = null;
            VENDOR vendor = VENDOR.UNKNOWN;
            bool useTrusted = false;
            if (rds != null)
            {
                if (node != null)
                {
                    XmlNode refNode = node.SelectSingleNode("./def:DataSourceReference", namespaceManager);
                    if (refNode != null && !String.IsNullOrEmpty(refNode.InnerText))
                    {
                        XmlNode rdsNode = rds.SelectSingleNode(String.Format("RptDataSource[@Name='{0}']", refNode.InnerText), rdsNsMgr);
                        if (rdsNode != null)
                        {
                            Trap.trap();
                            GetDsParams(1, rdsNsMgr, rdsNode, out conn, out vendor, out useTrusted);
                        }
                    }
                }
            }
            if (vendor == VENDOR.UNKNOWN)
                GetDsParams(0, namespaceManager, node, out conn, out vendor, out useTrusted);

            return new RdlDatasourceProps(MakeVendor(datasourceName, vendor, conn),  conn, useTrusted);
        }

        /// <summary>
        /// Create all datasources from an RDL file.
        /// </summary>
        /// <param name="rdsFilename">Name of RDS file if used or null/empty string.</param>
        /// <param name="rdlFilename">Name of RDL file.</param>
        /// <param name="namespaceManager">The namespace managers for both this RDL file and (optionally) the sharred RDS.</param>
        /// <param name="doc">RDL document we are parsing.</param>
        /// <param name="rdsNsMgr">The namespace managers for all the shared RDS files this RDL uses.</param>
        /// <param name="rdsDocs">All the shared RDS file documents.</param>
        /// <param name="parameters">All the parameters set for this RDL file.</param>
        /// <returns>
        /// All the datasources in the RDL/RDS file combination.
        /// </returns>
        public static RdlDataSource[] Factory(String[] rdsFilename, String rdlFilename, XmlNamespaceManager namespaceManager, XmlDocument doc, XmlNamespaceManager[] rdsNsMgr, XmlDocument[] rdsDocs, RdlReportParameter[] parameters)
        {
            XmlNodeList nodes = doc.SelectNodes("/def:Report/def:DataSources/def:DataSource", namespaceManager);
            if (nodes == null)
                return new RdlDataSource[0];

            List<RdlDataSource> list = new List<RdlDataSource>();
            foreach (XmlNode node in nodes)
            {
                string name = node.Attributes == null ? "" : node.Attributes["Name"].Value;

                String conn = null;
                VENDOR vendor = VENDOR.UNKNOWN;
                bool useTrusted = false;
                XmlNode refNode = node.SelectSingleNode("./def:DataSourceReference", namespaceManager);
                String rdsFile = null;
                if (refNode != null && !String.IsNullOrEmpty(refNode.InnerText))
                {
                    for (int i = 0; i < rdsDocs.Length; i++)
                    {
                        XmlNode rdsNode = rdsDocs[i].SelectSingleNode(String.Format("RptDataSource[@Name='{0}']", refNode.InnerText), rdsNsMgr[i]);
                        if (rdsNode == null)
                                continue;
                        rdsFile = rdsFilename[i];
                        GetDsParams(1, namespaceManager, rdsNode, out conn, out vendor, out useTrusted);
                        if (vendor != VENDOR.UNKNOWN && !String.IsNullOrEmpty(conn))
                            break;
                    }
                }
                if (vendor == VENDOR.UNKNOWN && String.IsNullOrEmpty(conn))
                    GetDsParams(0, namespaceManager, node, out conn, out vendor, out useTrusted);

                IEnumerable<AdoDataset> ds = DatasetFactory(namespaceManager, doc, name);

                list.Add(new RdlDataSource(name, rdsFile, rdlFilename, vendor, conn, useTrusted, ds, parameters));
            }

            return list.ToArray();
        }

        /// <summary>
        /// Get the connection string, vendor and if we should use a trusted connection out of an RDL/RDS data source XmlNode.
        /// </summary>
        /// <param name="index">Which node, for those elements that have dupliocate definitions, do we want to use.</param>
        /// <param name="namespaceManager">Current namespace manager.</param>
        /// <param name="nodeOn">The data source node we want the params for.</param>
        /// <param name="connStr">The connection string (out).</param>
        /// <param name="vendor">The vendor (out).</param>
        /// <param name="useTrusted">Use trusted connection (out)?</param>
        private static void GetDsParams(int index, XmlNamespaceManager namespaceManager, XmlNode nodeOn, out string connStr, out VENDOR vendor, out bool useTrusted)
        {
            XmlNode pnode = nodeOn.SelectSingleNode(selects[index], namespaceManager);
            string ven = pnode == null ? string.Empty : pnode.InnerText;

            vendor = GetVendor(ven);


            useTrusted = false;
            XmlNode trustNode = nodeOn.SelectSingleNode(selects[2 + index], namespaceManager);
            if (trustNode != null && trustNode.InnerText == "true")
                useTrusted = true;

            XmlNode connNode = nodeOn.SelectSingleNode(selects[4 + index], namespaceManager);
            connStr = connNode == null ? string.Empty : connNode.InnerText;
            Trap.trap(!useTrusted && connStr.Length > 0);
        }

        private static VENDOR GetVendor(string strVendor)
        {
            switch (strVendor)
            {
                case "ODBC":
                    return VENDOR.ODBC;
                case "OLEDB":
                    Trap.trap();
                    return VENDOR.OLEDB;
                case "SQL":
                    return VENDOR.SQL_SERVER;
                default:
                    // Composite, SAP, XML, etc.
                    Trap.trap(strVendor.Length > 0 && strVendor != "XML" && strVendor != "RS");
                    return VENDOR.UNKNOWN;
            }
        }

        private static IEnumerable<AdoDataset> DatasetFactory(XmlNamespaceManager namespaceManager, XmlNode doc, string datasourceName)
        {
            XmlNodeList nodes = doc.SelectNodes(String.Format("/def:Report/def:DataSets/def:DataSet[def:Query/def:DataSourceName='{0}']", datasourceName), namespaceManager);
            if (nodes == null)
                return new AdoDataset[0];

            List<AdoDataset> list = new List<AdoDataset>();
            foreach (XmlNode node in nodes)
                list.Add(new AdoDataset(node.Attributes["Name"].Value, node.SelectSingleNode("./def:Query/def:CommandText", namespaceManager).InnerText));
            return list;
        }

        /// <summary>
        /// Convert a string to a DbType.
        /// </summary>
        /// <param name="typeName">The string to convert (typically a type as found in XMLA).</param>
        /// <returns>As computed.</returns>
        public static DbType GetDbType(string typeName)
        {
            string tn = typeName.ToLower();
            if (tn.StartsWith("system."))
                tn = tn.Substring(7);
            switch (tn)
            {
                case "boolean":
                    Trap.trap();
                    return DbType.Boolean;
                case "datetime":
                    return DbType.DateTime;
                case "decimal":
                    return DbType.Decimal;
                case "byte":
                    Trap.trap();
                    return DbType.Byte;
                case "int16":
                case "short":
                    return DbType.Int16;
                case "int32":
                case "integer":
                    return DbType.Int32;
                case "int64":
                case "long":
                    Trap.trap();
                    return DbType.Int64;
                case "float":
                    Trap.trap();
                    return DbType.Single;
                case "double":
                    return DbType.Double;
                case "string":
                    return DbType.String;
                case "byte[]":
                    return DbType.Binary;
            }

            Trap.trap();
            return WrColumn.SystemTypeToDbType(Type.GetType(typeName));
        }
    }
}
