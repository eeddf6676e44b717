/*
 * Represents one database column in the datasource tree. It is built either from a WrColumn under
 * a table node or from tag metadata with no column element. Its name, select and name-matching
 * members cast the parent to TableNode and the datasource to AdoDataSourceInfo, and they quote
 * names through the vendor, so those members need both casts to hold. ToXml and FromXml round-trip
 * the column through a single "column" element.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.ado.sql;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.utils;
using net.obteren.utils.ado;
using net.obteren.datasource;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    public class ColumnNode : BaseDbNode
    {
        /// <summary>
        /// Takes the datasource from the parent table node, so a column built this way always
        /// shares its table's datasource.
        /// </summary>
        public ColumnNode(TableNode parent, WrColumn column) : base(parent, parent.Datasource, column)
        {
        }

        /// <summary>
        /// Metadata-only form with no column element; Select then falls back to the metadata's
        /// select text.
        /// </summary>
        public ColumnNode(BaseNode parent, IDataSourceInfo datasource, global::net.obteren.tags.BaseTag tag, MetaDataElement metaData) : base(parent, datasource, tag, metaData,
          null)
        {
        }

        public ColumnNode(ColumnNode src) : base(src)
        {
        }

        public WrColumn ColumnElement
        {
            get { return (WrColumn) element; }
        }

        public String FullName
        {
            // Joins the parent table node's name and this column's name with a dot, e.g. Orders
            // and Id give Orders.Id, with no vendor quoting.
            get { return ((TableNode) parent).Name + "." + Name; }
        }

        public virtual String Name
        {
            get { return element.FullName; }
        }

        public override String Text
        {
            get { return element.FullName; }
        }

        public String SelectName
        {
            // Column name passed through the vendor's quoting, without any table prefix.
            get { return ((AdoDataSourceInfo) dataSourceInfo).Vendor.SafeColumnName(Name); }
        }

        public String SelectFullName
        {
            get
            {
                WrTable table = ((TableNode) parent).Element as WrTable;
                // When the parent table node's element is not a WrTable, the parent's display text
                // stands in for the table name.
                if (table == null)
                    return ((AdoDataSourceInfo) dataSourceInfo).Vendor.SafeTableColumnName(parent.Text, Name);
                return ((AdoDataSourceInfo) dataSourceInfo).Vendor.SafeTableColumnName((table).FullName, Name);
            }
        }

        public override String Select
        {
            get
            {
                // Metadata-backed nodes have no element, so the stored metadata select is
                // returned, or null when there is no metadata either.
                if (element == null)
                {
                    if (metaData != null)
                        return metaData.Select;
                    return null;
                }
                else
                {
                    String parentOn = ((TableNode) parent).TableElement.FullName;
                    WrVendor vendor = (((AdoDataSourceInfo) dataSourceInfo).Vendor);
                    // Builds a one-column sample query: select, the vendor-quoted table and column
                    // pair, from, then the quoted table name.
                    return string.Format("select {0} from {1}", vendor.SafeTableColumnName(parentOn, element.FullName), vendor.SafeTableName(parentOn));
                }
            }
        }

        public override Dictionary<string, string> Properties
        {
            get
            {
                // Metadata properties replace the computed set entirely; otherwise a fresh
                // dictionary is built on each read, with Description included only when non-empty.
                if (metaData != null)
                    return metaData.Properties;

                Dictionary<String, String> props = new Dictionary<String, String>();
                props["Name"] = ColumnElement.Name;
                props["Db Type"] = ColumnElement.DbType.ToString();
                if (!String.IsNullOrEmpty(Description))
                    props["Description"] = Description;
                props["Meta Type"] = MetaDataElement.NODE_TYPE.COLUMN.ToString();
                return props;
            }
        }

        /// <summary>
        /// index into the image list that this node shows.
        /// </summary>
        public override int ImageIndex
        {
            get { return StockImages.ColTypeToImageIndex(ColumnElement); }
        }

        /// <summary>
        /// if name refers to this column, returns true (where name is a fully qualified table.column name or just a column name).
        /// </summary>
        public bool IsTableColumnName(String name)
        {
            name = name.ToLower();


            String nameTable, nameName;
            int ndot = name.LastIndexOf('.');
            if (ndot == -1)
            {
                nameTable = "";
                nameName = name;
            }
            else
            {
                nameTable = name.Substring(0, ndot);
                nameName = name.Substring(ndot + 1);
            }

            String nameTableStrip = SelectBase.StripNameBrackets(nameTable);
            String nameNameStrip = SelectBase.StripNameBrackets(nameName);
            bool isFullyQualified = nameTable.IndexOf('.') != -1;
            WrBaseTable table = ((TableNode) parent).Element as WrBaseTable;
            String parentText;
            if (table == null)
            {
                parentText = parent.Text;
                // Without a WrBaseTable element, an unqualified name is compared only with the
                // part of the parent's text before its first dot.
                if (!isFullyQualified && parentText.IndexOf('.') != -1)
                    parentText = parentText.Substring(0, parentText.IndexOf('.'));
            }
            else
                parentText = isFullyQualified ? ((WrBaseTable) table).FullName : ((WrBaseTable) table).Name;
            parentText = parentText.ToLower();
            // Metadata-only columns have no element, so the display text serves as the column
            // name.
            String nameColumn = (element != null) ? element.FullName : Text;
            nameColumn = nameColumn.ToLower();
            return ((nameName == nameColumn) || (nameNameStrip == nameColumn)) &&
                   ((nameTable.Length == 0) || ((nameTable == parentText) || (nameTableStrip == parentText)));
        }

        // output this node (only) as XML
        public override void ToXml(XmlWriter xmlWriter)
        {
            // Writes attributes only; display is written as True or False in invariant culture,
            // and FromXml reads it back by lowercasing.
            xmlWriter.WriteStartElement("column");
            xmlWriter.WriteAttributeString("name", element.FullName);
            xmlWriter.WriteAttributeString("description", element.Description);
            xmlWriter.WriteAttributeString("db-type", ((WrColumn)element).DbType.ToString());
            xmlWriter.WriteAttributeString("display", display.ToString(System.Globalization.CultureInfo.InvariantCulture));
            xmlWriter.WriteEndElement();
        }

        // reconstruct a serialized node from XML.
        public static ColumnNode FromXml(TableNode parent, XmlElement elem)
        {
            // A missing description becomes empty and a missing db-type becomes DbType.Object; a
            // db-type that is not a DbType name makes Enum.Parse throw.
            String desc = elem.HasAttribute("description") ? elem.GetAttribute("description") : "";
            String type = elem.HasAttribute("db-type") ? elem.GetAttribute("db-type") : DbType.Object.ToString();
            WrColumn column = new WrColumn(elem.GetAttribute("name"), desc, (DbType)Enum.Parse(typeof(DbType), type));
            ColumnNode colNode = new ColumnNode(parent, column);
            // A missing display attribute reads as an empty string and so yields false.
            colNode.display = elem.GetAttribute("display").ToLower() == "true";
            return colNode;
        }
    }
}
