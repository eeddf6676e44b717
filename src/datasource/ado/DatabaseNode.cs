/*
 * Forms the root of an ADO datasource tree, holding four BaseTablesNode groups for datasets,
 * tables, views and stored procedures. The groups are created either from a load status or from a
 * serialized "sql" element, and their setters are private, so only this class can replace them.
 * Children caches the visible groups on first access. ToXml writes tables, views and procedures
 * but not datasets, so the datasets group comes back empty from XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.rdl;
using ElraNo.net.obteren.arrow.utils;
using net.obteren.utils.ado;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    public class DatabaseNode : BaseDbNode, IDatasourceNode<DatabaseNode.ComplexBaseNode>
    {
        /// <summary>
        /// Filled on the first Children read and never rebuilt, so a Datasets or StoredProcedures
        /// group that was empty then stays out of the list.
        /// </summary>
        private List<BaseNode> children;

        #region constructor

        public DatabaseNode(IDataSourceInfo datasource, WrDatabase.LoadStatus loadStatus) : base(null, datasource, null)
        {
            // One counter is passed by reference through all four group constructors in this fixed
            // order.
            int id = 0;
            Datasets = new BaseTablesNode(this, ref id, loadStatus);
            Tables = new BaseTablesNode(this, BaseTablesNode.TYPE.TABLE, ref id, loadStatus);
            Views = new BaseTablesNode(this, BaseTablesNode.TYPE.VIEW, ref id, loadStatus);
            StoredProcedures = new BaseTablesNode(this, BaseTablesNode.TYPE.STORED_PROCEDURE, ref id, loadStatus);
        }

        /// <summary>
        /// With a null element the groups are created fresh; otherwise tables, views and procedures
        /// are read from the element.
        /// </summary>
        protected DatabaseNode(IDataSourceInfo datasource, XmlElement elem) : base(null, datasource, null)
        {
            dataSourceInfo = datasource;
            parent = null;
            int id = 0;

            if (elem == null)
            {
                // RdlDataSourceInfo can skip the table/view/proc stuff.
                RdlDataSourceInfo rdlInfo = datasource as RdlDataSourceInfo;
                // An RdlDataSourceInfo with IncludeTables false leaves all four groups null, which
                // makes Populated false and Children empty.
                if ((rdlInfo == null) || (rdlInfo.IncludeTables))
                {
                    Datasets = new BaseTablesNode(this, ref id, null);
                    Tables = new BaseTablesNode(this, BaseTablesNode.TYPE.TABLE);
                    Views = new BaseTablesNode(this, BaseTablesNode.TYPE.VIEW);
                    StoredProcedures = new BaseTablesNode(this, BaseTablesNode.TYPE.STORED_PROCEDURE);
                }
            }
            else
            {
                // The display flag is true only when the attribute reads true in any letter case.
                display = elem.GetAttribute("display").ToLower() == "true";
                // Datasets are not serialized, so this group is always rebuilt empty here.
                Datasets = new BaseTablesNode(this, ref id, null);
                Tables = BaseTablesNode.FromXml(this, elem, BaseTablesNode.TYPE.TABLE);
                Views = BaseTablesNode.FromXml(this, elem, BaseTablesNode.TYPE.VIEW);
                StoredProcedures = BaseTablesNode.FromXml(this, elem, BaseTablesNode.TYPE.STORED_PROCEDURE);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// special complex types known by this data source.
        /// </summary>
        public IList<ComplexBaseNode> ComplexTypes
        {
            // Returns a new empty list on each read, so this source offers no complex types.
            get { return new List<ComplexBaseNode>(); }
        }

        /// <summary>
        /// if false, the data has not yet (fully) been loaded from the database.
        /// </summary>
        public bool Populated
        {
            // Requires all four groups to exist and at least one of them to report populated.
            get { return Datasets != null && Tables != null && Views != null && StoredProcedures != null && (Datasets.Populated || Tables.Populated || Views.Populated || StoredProcedures.Populated); }
        }

        public AdoDataSourceInfo AdoDataSource
        {
            get { return dataSourceInfo as AdoDataSourceInfo; }
        }

        public override String Select
        {
            get { return ""; }
        }

        public override String Text
        {
            get
            {
                // The connection string is cut just after the first password keyword, found
                // regardless of case: Data Source=x;Password=abc becomes Data Source=x;Password...
                // so the value after the keyword is not shown.
                if (AdoDataSource.UseConnectionString)
                {
                    int pass = AdoDataSource.ConnectionString.ToLower().IndexOf("password");
                    if (pass == -1)
                        return AdoDataSource.ConnectionString;
                    return AdoDataSource.ConnectionString.Substring(0, pass + 8) + "...";
                }
                // Otherwise the text is the optional provider, then the server name or {none},
                // then the database name only for non-generic vendors, joined with " : ".
                String name = AdoDataSource.Vendor.HasProviders ? AdoDataSource.Vendor.OdbcProvider + " : " : "";
                if (AdoDataSource.Server != null)
                    name += AdoDataSource.Server.Name;
                else
                    name += "{none}";
                if ((AdoDataSource.Vendor.DatabaseMode != WrVendor.DATABASE_MODE.GENERIC) && (AdoDataSource.Database != null))
                    name += " : " + AdoDataSource.Database.Name;
                return name;
            }
        }

        public override IEnumerable<BaseNode> Children
        {
            get
            {
                if (children == null)
                {
                    children = new List<BaseNode>();
                    // Datasets and StoredProcedures appear only when they have children, while
                    // Tables and Views appear whenever they exist.
                    if (Datasets != null && Datasets.Children.Any())
                        children.Add(Datasets);
                    if (Tables != null)
                        children.Add(Tables);
                    if (Views != null)
                        children.Add(Views);
                    if (StoredProcedures != null && StoredProcedures.Children.Any())
                        children.Add(StoredProcedures);
                }
                return children;
            }
        }

        public BaseTablesNode Datasets { get; private set; }
        public BaseTablesNode Tables { get; private set; }
        public BaseTablesNode Views { get; private set; }
        public BaseTablesNode StoredProcedures { get; private set; }

        /// <summary>
        /// index into the image list that this node shows.
        /// </summary>
        public override int ImageIndex
        {
            // Fixed image for the database root.
            get { return 1; }
        }

        #endregion

        #region XML

        // output this node (only) as XML
        public override void ToXml(XmlWriter xmlWriter)
        {
            // Tables, Views and StoredProcedures must be non-null here, because each is written
            // without a check.
            xmlWriter.WriteStartElement("sql");
            xmlWriter.WriteAttributeString("display", display.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Tables.ToXml(xmlWriter);
            Views.ToXml(xmlWriter);
            StoredProcedures.ToXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        public static BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            // When there is no sql child the selection yields null, and the constructor then
            // builds a fresh, empty tree.
            elem = (XmlElement) elem.SelectSingleNode("./sql");
            return new DatabaseNode(datasource, elem);
        }


        #endregion

        /// <summary>
        /// Base for nodes whose data is shown as children of a placeholder node while the
        /// placeholder is what gets written to XML.
        /// </summary>
        public abstract class ComplexBaseNode : BaseDbNode, IComplexTypeNode
        {
            public ComplexBaseNode(BaseDbNode src) : base(src)
            {
            }

            #region IComplexTypeNode

            /// <summary>
            /// the name of this special type (which is also the tag name that triggers this type of data node).
            /// </summary>
            public abstract String TypeName { get; }

            /// <summary>
            /// Returns a complex node that can be written out to XML (which is the placeholderNode), but in the tree shows up as children of
            /// the placeholderNode (which is where the actual data is).
            /// </summary>
            public abstract BaseNode InstantiateComplexType(BaseNode placeholderNode);

            #endregion
        }
    }
}
