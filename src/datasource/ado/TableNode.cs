using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Linq;
using System.Xml;
using System.Windows.Forms;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.ado.sql;
using ElraNo.net.obteren.arrow.datasource.nodes;
using net.obteren.utils.ado;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    /// <summary>
	/// Node in a DatasetP.
	/// This is a table (global::net.windward.utils.ado.WrTable) or a view (global::net.windward.utils.ado.WrView).
	/// </summary>
	public class TableNode : BaseDbNode
    {
        protected List<ColumnNode> columns;

        /// <summary>
        /// Create a new table node for a table.  All columns will be load.
        /// If we are using a special table node, such as for stored procedures or datasets, we will create an object
        /// of the proper class.
        /// </summary>
        /// <param name="parent">parent node (actually should always be BaseTableNode)</param>
        /// <param name="table">our element</param>
        /// <param name="tag">the tag it is bound to if any</param>
        /// <param name="loadStatus">Optional method for tracking loading status for each table/view/sp as it is loaded. Do not throw an excecption. Defaults to null.</param>
        /// <param name="numNodes">Number of nodes loaded - too slow because it counts all columns.</param>
        public TableNode(BaseTablesNode parent, WrBaseTable table, global::net.obteren.tags.BaseTag tag, ref int numNodes, WrDatabase.LoadStatus loadStatus)
            : base(parent, parent == null ? null : parent.Datasource, table)
        {
            trailColl = new TableJoinTrailCollection();
            if (parent == null || parent.ElementType == BaseTablesNode.TYPE.STORED_PROCEDURE || parent.ElementType == BaseTablesNode.TYPE.DATASET)
                columns = new List<ColumnNode>();
            else
                ctor(parent, table, ref numNodes, loadStatus);
        }
        
		/// <summary>
		/// Copy the items from the table, with a deep column copy if requested.
		/// </summary>
		/// <param name="src">item or items to copy</param>
		/// <param name="deepCopyColumns">true if we want a deep column copy, else false</param>
		public TableNode(TableNode src, bool deepCopyColumns) : base(src)
        {
            Trap.trap();
            trailColl = new TableJoinTrailCollection { src.trailColl };
            if (!deepCopyColumns)
                columns = src.columns;
            else
            {
				columns = new List<ColumnNode>();
                for (var i = 0; i < src.columns.Count; i++)
					columns.Add(new ColumnNode(src.columns[i]));
            }
        }

        /// <summary>
        /// Load all columns of the table.
        /// </summary>
        /// <param name="_parent">parent node</param>
        /// <param name="table">our element</param>
        /// <param name="numNodes">Number of nodes loaded.</param>
        /// <param name="loadStatus">Optional method for tracking loading status.</param>
        protected void ctor(BaseTablesNode _parent, WrBaseTable table, ref int numNodes, WrDatabase.LoadStatus loadStatus)
        {
            if (loadStatus != null)
                loadStatus(WrDatabase.TYPE.TABLE, table.Name);
            var sds = ((DatabaseNode)_parent.Parent).AdoDataSource;
            
            columns = new List<ColumnNode>();
            var cols = table.Columns;
            if (cols == null || cols.Length == 0)
            {
                cols = sds.GetColumns(table);
                if (cols == null || cols.Length == 0)
                    return;
            }
            foreach (var col in cols)
                this.columns.Add(new ColumnNode(this, col));
            numNodes += columns.Count;
        }

		/// <summary>
		/// Used to create a dataset/view object for saving.
		/// </summary>
		/// <param name="parent">parent node (actually should always be BaseTableNode)</param>
		/// <param name="table">our element</param>
		public TableNode(BaseTablesNode parent, WrBaseTable table) : base(parent, null, table)
        {
            this.dataSourceInfo = parent == null ? null : parent.Datasource;
            trailColl = new TableJoinTrailCollection();
			columns = new List<ColumnNode>();
        }

        /// <summary>
        /// Create a new object for an XML DataSource from a template.
        /// </summary>
        /// <param name="parent">parent node</param>
        /// <param name="datasource">DataSource being created</param>
        /// <param name="tag">tag this node is bound to</param>
        /// <param name="metaData">metaData to create element from.  path must end in element</param>
        public TableNode(BaseNode parent, IDataSourceInfo datasource, global::net.obteren.tags.BaseTag tag, MetaDataElement metaData)
            : base(parent, datasource, tag, metaData, null)
        {
            Trap.trap();
            trailColl = new TableJoinTrailCollection();
            columns = new List<ColumnNode>();
            foreach (var child in metaData.Children)
                columns.Add((ColumnNode)BaseNode.MetaToBaseNode(this, datasource, child, tag));
        }

		/// <summary>
		/// Default TableElement to null, only used for getting rid of TablesNode if no IsVisible tables.
		/// </summary>
		public WrBaseTable TableElement { get { return element as WrBaseTable; } }
        private TableJoinTrailCollection trailColl;

        /// <summary>
		/// Gets/sets the join trail collection.
		/// </summary>
		public TableJoinTrailCollection TrailColl { get { return trailColl; } set { trailColl = value; } }

		/// <summary>
		/// Gets the trail to the table we are passed. Returns null if no direct link.
		/// </summary>
		/// <param name="table">table name</param>
		/// <returns>trail to name</returns>
		public TableJoinTrail GetTrail(string table)
		{
			if (!trailColl.Contains(table))
			{
				//doesn't have the table - see if full name minus datasource works....
				var ix = table.IndexOf('.');
				if (ix == -1)
					return null;
				table = table.Substring(ix + 1);
				if (!trailColl.Contains(table))
					return null;
			}
			return trailColl[table];
		}

		/// <summary>
		/// Return the select statement for this table.
		/// </summary>
		public override string Select
		{
			get
			{
				if (element == null)
				{
					if (metaData != null)
						return metaData.Select;
					return null;
				}
				var sb = new StringBuilder("select ");
				if (columns.Count == 0)
					sb.Append("* ");
				else
				{
					foreach (var node in columns)
						sb.Append(((AdoDataSourceInfo) dataSourceInfo).Vendor.SafeTableColumnName(element.FullName, node.Text)).Append(", ");
					sb.Remove(sb.Length - 2, 2);
				}
				sb.Append(" from ").Append(((AdoDataSourceInfo) dataSourceInfo).Vendor.SafeTableName(element.FullName));
				return sb.ToString();
			}
		}

		/// <summary>
		/// Return the properties of this node.
		/// </summary>
		public override Dictionary<string, string> Properties
		{
			get
			{
				if (metaData != null)
					return metaData.Properties;
				var props = new Dictionary<string, string>();
				props["Name"] = TableElement.Name;
				if (!string.IsNullOrEmpty(TableElement.Schema))
					props["Schema"] = TableElement.Schema;
				if (!string.IsNullOrEmpty(Description))
					props["Description"] = Description;
				props["Meta Type"] = MetaDataElement.NODE_TYPE.TABLE.ToString();
				return props;
			}
		}

		/// <summary>
		/// The full name of the table.
		/// </summary>
		public virtual string Name
		{
			get { return element.FullName; }
		}

		/// <summary>
		/// The name of the table as used in a select statement.
		/// </summary>
		public string SelectName
		{
			get
			{
				var ado = (AdoDataSourceInfo) dataSourceInfo;
				if (string.IsNullOrEmpty(element.Schema))
					return ado.Vendor.SafeColumnName(element.Name);
				return ado.Vendor.SafeTableName(element.Schema) + "." + ado.Vendor.SafeTableName(element.Name);
			}
		}

		/// <summary>
		/// The text displayed for this node. The schema is left out if it is the default schema.
		/// </summary>
		public override string Text
		{
			get
			{
				if (element == null)
					return metaData != null ? metaData.Name : null;
				var defaultSchema = dataSourceInfo != null ? ((AdoDataSourceInfo) dataSourceInfo).Database.DefaultSchema : null;
				if (string.IsNullOrEmpty(defaultSchema))
					return element.FullName;
				return element.Schema == defaultSchema ? element.Name : element.FullName;
			}
		}

		/// <summary>
		/// The columns of this table.
		/// </summary>
		public override IEnumerable<BaseNode> Children
		{
			get { return columns.Cast<BaseNode>(); }
		}

		/// <summary>
		/// The image for this node - view or table.
		/// </summary>
		public override int ImageIndex
		{
			get
			{
				if (((BaseTablesNode) parent).ElementType == BaseTablesNode.TYPE.VIEW)
					return 5;
				return 3;
			}
		}

		/// <summary>
		/// Returns true if the passed name is the name of this table.
		/// </summary>
		/// <param name="name">table name, may include brackets</param>
		/// <returns>true if it is this table</returns>
		public bool IsTableName(string name)
		{
			name = name.ToLower().Trim();
			name = SelectBase.StripNameBrackets(name);
			var table = Element as WrBaseTable;
			if (table == null)
			{
				Trap.trap();
				return name == parent.Text.ToLower();
			}
			if (name == table.FullName.ToLower())
				return true;
			return name == table.Name.ToLower();
		}

        /// <summary>
        /// Create the xml node from this node.  Prefer this to making an xml itself.
        /// </summary>
        /// <param name="xmlWriter">current Xml writer</param>
		public override void ToXml(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("table");
			xmlWriter.WriteAttributeString("name", element.Name);
			if (!string.IsNullOrEmpty(element.Schema))
				xmlWriter.WriteAttributeString("schema", element.Schema);
			xmlWriter.WriteAttributeString("description", element.Description);
			xmlWriter.WriteAttributeString("type", element is WrTable ? "table" : "view");
			xmlWriter.WriteAttributeString("display", display.ToString(CultureInfo.InvariantCulture));
			foreach (var column in columns)
				column.ToXml(xmlWriter);
			if (trailColl.Count > 0)
			{
				xmlWriter.WriteStartElement("keys");
				foreach (TableJoinTrail trail in trailColl)
					trail.ToXml(xmlWriter);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
		}

        /// <summary>
        /// Create a node from its xml element.
        /// </summary>
        /// <param name="parent">parent node</param>
        /// <param name="elem">the xml element</param>
        /// <returns>the created node</returns>
        public static BaseDbNode FromXml(BaseTablesNode parent, XmlElement elem)
		{
            WrBaseTable table;
            string schema = elem.HasAttribute("schema") ? elem.GetAttribute("schema") : null;
			switch (parent.ElementType)
			{
                case BaseTablesNode.TYPE.TABLE:
                    table = new WrTable(schema, elem.GetAttribute("name"), elem.GetAttribute("description"), false, null);
                    break;
                case BaseTablesNode.TYPE.VIEW:
                    table = new WrView(schema, elem.GetAttribute("name"), elem.GetAttribute("description"), false, null);
                    break;
                case BaseTablesNode.TYPE.STORED_PROCEDURE:
                    return StoredProcNode.FromXml(parent, elem);
                default:
                    Trap.trap();
                    table = new WrTable(schema, elem.GetAttribute("name"), elem.GetAttribute("description"), false, null);
					break;
			}

            TableNode node = new TableNode(parent, table);
            node.display = elem.GetAttribute("display").ToLower() == "true";
            var columnElements = elem.SelectNodes("./column");
			node.columns = new List<ColumnNode>();
            if (columnElements != null)
            {
                foreach (XmlNode child in columnElements)
                    node.columns.Add(ColumnNode.FromXml(node, (XmlElement)child));
            }
			WrColumn[] columns = (from t in node.columns select t.ColumnElement).ToArray();
            switch (parent.ElementType)
            {
                case BaseTablesNode.TYPE.TABLE:
                    node.element = new WrTable(schema, elem.GetAttribute("name"), elem.GetAttribute("description"), false, columns);
                    break;
                case BaseTablesNode.TYPE.VIEW:
                    node.element = new WrView(schema, elem.GetAttribute("name"), elem.GetAttribute("description"), false, columns);
                    break;
            }
			//grab the join trails
			columnElements = elem.SelectNodes("./keys/trail");
            if (columnElements != null)
            {
                foreach (XmlNode child in columnElements)
                    node.trailColl.Add(TableJoinTrail.FromXml(node, (XmlElement)child));
            }
			return node;
		}

        /// <summary>
        /// Sort by name.
        /// </summary>
        /// <param name="obj">node being compared to</param>
        /// <returns>+/-/0 depending on comparison value</returns>
        public override int CompareTo(object obj)
        {
            return Name.CompareTo(((TableNode)obj).Name);
        }
    }
}
