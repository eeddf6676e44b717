using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using net.obteren.tags;
using net.obteren.utils.ado;
using ElraNo.Resources;
using ElraNo.net.obteren.arrow.datasource.nodes;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.ado;
using ObterenReportsDrivers.net.obteren.datasource.ado;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    /// <summary>
    /// database node of tables
    /// </summary>
    public class BaseTablesNode : BaseDbNode
    {
        /// <summary>
        /// The list of dataset/table/view/procedure nodes.
        /// </summary>
        private List<BaseNode> dbElements;

        /// <summary>
        /// The type of node.
        /// </summary>
        private TYPE elementType;

        /// <summary>
        /// name for this node
        /// </summary>
        private string text;

        /// <summary>
        /// User accessible type enum - to use instead of element's type.
        /// </summary>
        public enum TYPE
        {
            /// <summary>
            /// table
            /// </summary>
            TABLE,

            /// <summary>
            /// views
            /// </summary>
            VIEW,

            /// <summary>
            /// stored procedure
            /// </summary>
            STORED_PROCEDURE,

            /// <summary>
            /// Datasets (in Dataset Template)
            /// </summary>
            DATASET
        }

        /// <summary>
        /// Ctor to create a node from a user dataset. This is for the Datasource work (in Dataset Templates).
        /// </summary>
        /// <param name="parent">The parent to this node.</param>
        /// <param name="elementType">The elementType.</param>
        public BaseTablesNode(BaseNode parent, TYPE elementType)
            : base(parent, null, (WrDbElement)null)
        {
            Trap.trap(tag != null);
            dataSourceInfo = parent.Datasource;
            this.elementType = elementType;
            tag = null;

            SetTypes(elementType);
            dbElements = new List<BaseNode>();
        }

        /// <summary>
        /// ctor for a datasets node that builds itself.
        /// </summary>
        /// <param name="parent">The database node to load the datasets from.</param>
        /// <param name="numNodes">The number of nodes we have created - keeps going up but stops adding nodes once MaxNodes is exceeded.</param>
        /// <param name="loadStatus">The load status.</param>
        public BaseTablesNode(DatabaseNode parent, ref int numNodes, WrDatabase.LoadStatus loadStatus)
            : base(parent, null, (WrDbElement)null)
        {
            dataSourceInfo = parent.Datasource;
            elementType = TYPE.DATASET;
            SetTypes(elementType);

            dbElements = new List<BaseNode>();

            AdoDataSourceInfo dsi = parent.AdoDataSource;
            AdoDataset[] datasets = dsi.Datasets.Cast<AdoDataset>().ToArray();
            if (datasets.Length == 0)
                return;
            foreach (AdoDataset ds in datasets)
            {
                dbElements.Add(new AdoDatasetNode(this, ds, ref numNodes, loadStatus));
                numNodes++;
                if (numNodes <= MaxNodes)
                    continue;

                Trap.trap();
                dbElements.Add(new ErrorNode(this, dataSourceInfo, new ApplicationException(GlobalStrings.BaseNode_exceededMaxNodes)));
                break;
            }
        }

        /// <summary>
        /// ctor for a tables, views or stored procedures node that builds itself.
        /// </summary>
        /// <param name="parent">The database node to load the data from.</param>
        /// <param name="elementType">The type of elements to load.</param>
        /// <param name="numNodes">The number of nodes we have created - keeps going up but stops adding nodes once MaxNodes is exceeded.</param>
        /// <param name="loadStatus">The load status.</param>
        public BaseTablesNode(DatabaseNode parent, TYPE elementType, ref int numNodes, WrDatabase.LoadStatus loadStatus)
            : base(parent, null, (WrDbElement)null)
        {
            Trap.trap(tag != null);
            dataSourceInfo = parent.Datasource;
            this.elementType = elementType;
            tag = null;

            AdoDataSourceInfo ds = parent.AdoDataSource;
            List<global::net.obteren.utils.ado.WrDbElement> items = new List<global::net.obteren.utils.ado.WrDbElement>();
            switch (elementType)
            {
                case TYPE.DATASET:
                    // these are handled by another ctor.
                    throw new ApplicationException("Can't use this ctor for datasets");

                case TYPE.TABLE:
                    global::net.obteren.utils.ado.WrTable[] tables = ds.GetTables();
                    if (tables != null)
                        items.AddRange(tables);
                    break;

                case TYPE.VIEW:
                    global::net.obteren.utils.ado.WrView[] views = ds.GetViews();
                    if (views != null)
                        items.AddRange(views);
                    break;

                case TYPE.STORED_PROCEDURE:
                    global::net.obteren.utils.ado.WrStoredProcedure[] procs = ds.GetStoredProcedures();
                    if (procs != null)
                        items.AddRange(procs);
                    break;
            }

            SetTypes(elementType);
            dbElements = new List<BaseNode>();

            if (elementType == TYPE.STORED_PROCEDURE)
            {
                if (items.Count == 0)
                    return;
                foreach (global::net.obteren.utils.ado.WrStoredProcedure sp in items)
                {
                    dbElements.Add(new StoredProcNode(this, sp, tag));
                    numNodes++;
                    if (numNodes <= MaxNodes)
                        continue;

                    dbElements.Add(new ErrorNode(this, dataSourceInfo, new ApplicationException(GlobalStrings.BaseNode_exceededMaxNodes)));
                    break;
                }
                return;
            }

            if (items.Count == 0)
                return;
            foreach (global::net.obteren.utils.ado.WrBaseTable dbElem in items)
            {
                dbElements.Add(new TableNode(this, dbElem, tag, ref numNodes, loadStatus));
                numNodes++;
                if (numNodes <= MaxNodes)
                    continue;

                dbElements.Add(new ErrorNode(this, dataSourceInfo, new ApplicationException(GlobalStrings.BaseNode_exceededMaxNodes)));
                break;
            }

            // if we are at the root, create the appropriate join trail info
            if (elementType != TYPE.TABLE)
                return;
            var schemaDsInfo = ds as AdoSchemaDataSourceInfo;
            if (schemaDsInfo != null)
                // we have to actually load the schema - the document, not the class, has the trail info.
                schemaDsInfo.SetTrails(dbElements.OfType<TableNode>().ToArray());
            else if ((ds.TableOwner & global::net.obteren.utils.ado.WrVendor.ELEM_OWNER.autoFindJoinPaths) != 0)
                // given we connected to the DB directly, see if we can actually find join paths through the database.
                TableJoinTrail.Build(dbElements.OfType<TableNode>().ToArray());
        }

        /// <summary>
        /// ctor that builds the node from its metadata.
        /// </summary>
        /// <param name="parent">The parent of this element.</param>
        /// <param name="datasource">The datasource this node is from.</param>
        /// <param name="tag">The tag associated with this element.</param>
        /// <param name="metaData">The metadata holding the children of this node.</param>
        public BaseTablesNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData) :
            base(parent, datasource, tag, metaData, null)
        {
            Trap.trap();

            dbElements = new List<BaseNode>();
            foreach (MetaDataElement meta in metaData.Children)
                dbElements.Add(MetaToBaseNode(this, datasource, meta, tag));
        }

        /// <summary>
        /// Gets additional properties of this node.
        /// </summary>
        public override PROPS Props
        {
            get { return (PROPS)(elementType == TYPE.DATASET ? 1 : 0); }
        }

        /// <summary>
        /// Gets whether this node has been populated with the list of tables.
        /// </summary>
        public bool Populated
        {
            get { return dbElements != null && dbElements.Count > 0; }
        }

        /// <summary>
        /// Finish initializing this instance by setting the type of node.
        /// </summary>
        /// <param name="type">type of node.</param>
        /// <returns>The string identifier for this type.</returns>
        private string SetTypes(TYPE type)
        {
            elementType = type;
            switch (type)
            {
                case TYPE.DATASET:
                    text = "Datasets";
                    return "datasets";

                case TYPE.TABLE:
                    text = GlobalStrings.BaseTablesNode_sqlTables;
                    return "tables";

                case TYPE.VIEW:
                    text = GlobalStrings.BaseTablesNode_genViews;
                    return "views";

                case TYPE.STORED_PROCEDURE:
                    text = GlobalStrings.BaseTablesNode_sqlStoredProcedures;
                    return "stored-procedures";
            }
            return null;
        }

        /// <summary>
        /// Gets the 'tag' portion of the select statement associated with a node we can select from.
        /// </summary>
        public string SelectName
        {
            get { return ((AdoDataSourceInfo)dataSourceInfo).Vendor.SafeTableName(element.FullName); }
        }

        /// <summary>
        /// Gets the select for this node (there is none).
        /// </summary>
        public override string Select
        {
            get { return ""; }
        }

        /// <summary>
        /// The type of node in this class.
        /// </summary>
        public TYPE ElementType
        {
            get { return elementType; }
        }

        /// <summary>
        /// Name of this Node.
        /// </summary>
        public override string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Gets the index to the image file for this node.
        /// </summary>
        public override int ImageIndex
        {
            get
            {
                switch (elementType)
                {
                    case TYPE.STORED_PROCEDURE:
                        return (int)BaseNode.ICON.StoredProcedures;

                    case TYPE.VIEW:
                        return (int)BaseNode.ICON.Views;
                }
                return (int)BaseNode.ICON.Tables;
            }
        }

        /// <summary>
        /// Gets the children of this node.
        /// </summary>
        public override IEnumerable<BaseNode> Children
        {
            get { return dbElements; }
        }

        #region Xml
        /// <summary>
        /// saves information to an xml writer such that it can be reinitialized to the same state with FromXml.
        /// </summary>
        /// <param name="xmlWriter">The XmlWriter to save to.</param>
        public override void ToXml(System.Xml.XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(SetTypes(elementType));
            if (!Display)
                xmlWriter.WriteAttributeString("display", "false");
            foreach (BaseNode column in dbElements)
                column.ToXml(xmlWriter);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Loads a BaseTablesNode from an xml node that is the opposite of ToXml.
        /// </summary>
        /// <param name="parent">The parent of this element.</param>
        /// <param name="elem">The element to initialize this from (this element - in &lt;datasource&gt; and &lt;template&gt; - 
        /// is the child of datasources/templates).</param>
        /// <param name="tableType">Type of table.</param>
        /// <returns>
        /// the initialized node.
        /// </returns>
        public new static BaseTablesNode FromXml(DatabaseNode parent, System.Xml.XmlElement elem, TYPE tableType)
        {
            var tn = new BaseTablesNode(parent, tableType);
            string elemStr = tn.SetTypes(tableType);
            var node = elem.SelectSingleNode("./" + elemStr) as XmlElement;
            if (node != null)
                if (node.HasAttribute("display"))
                    tn.display = node.GetAttribute("display").ToLower() == "true";
            tn.dbElements = new List<BaseNode>();
            XmlNodeList tableNodes = elem.SelectNodes("./" + elemStr + "/table");
            if (tableNodes != null)
            {
                foreach (XmlNode table in tableNodes)
                    tn.dbElements.Add(TableNode.FromXml(tn, (XmlElement)table));
            }
            tableNodes = elem.SelectNodes("./" + elemStr + "/stored-procedure");
            if (tableNodes != null)
            {
                foreach (XmlNode table in tableNodes)
                    tn.dbElements.Add(StoredProcNode.FromXml(tn, (XmlElement)table));
            }
            return tn;
        }
        #endregion
    }
}
