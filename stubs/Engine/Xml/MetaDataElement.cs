// Stand-in for the reporting engine's data source metadata element, as this library calls it.
using System.Collections.Generic;
using System.Data;

namespace ObterenInterfaces.net.obteren.datasource
{
    /// <summary>What a tag can select in a data source: a table, column, element or attribute, with its type and children.</summary>
    public partial class MetaDataElement
    {
        /// <summary>The kind of node described.</summary>
        public enum NODE_TYPE { ELEMENT, ATTRIBUTE, TABLES, TABLE, COLUMN, ROW, FUNCTION, PRIMARY, CASE, ERROR, BITMAP, BIG_BITMAP }

        public MetaDataElement(string name, string fullName, string select, string description, DbType dataType, NODE_TYPE metaType)
        {
            Name = name;
            FullName = fullName;
            Select = select ?? fullName;
            Description = description;
            DataType = dataType;
            MetaType = metaType;
            Children = new List<MetaDataElement>();
        }

        public string Name { get; set; }

        /// <summary>The full path of the node (table.column, or the xpath from the root).</summary>
        public string FullName { get; set; }

        /// <summary>The select that reaches the node.</summary>
        public string Select { get; set; }

        /// <summary>The select relative to the row (the dataset's select) the node is in.</summary>
        public string SubSelect { get; set; }

        public string Description { get; set; }

        public DbType DataType { get; set; }

        public NODE_TYPE MetaType { get; set; }

        public IList<MetaDataElement> Children { get; set; }

        /// <summary>The properties shown for the node.</summary>
        public Dictionary<string, string> Properties
        {
            get
            {
                var ret = new Dictionary<string, string> { ["Name"] = Name, ["Full Name"] = FullName, ["Select"] = Select };
                if (!string.IsNullOrEmpty(Description))
                    ret["Description"] = Description;
                ret["Db Type"] = DataType.ToString();
                ret["Meta Type"] = MetaType.ToString();
                return ret;
            }
        }

        /// <summary>A copy with another select (the children are not copied).</summary>
        public MetaDataElement Clone(string select)
        {
            var ret = (MetaDataElement)MemberwiseClone();
            ret.Select = select;
            ret.Children = new List<MetaDataElement>();
            return ret;
        }

        public bool IsDataDate => DataType == DbType.Date || DataType == DbType.DateTime || DataType == DbType.DateTime2 || DataType == DbType.DateTimeOffset || DataType == DbType.Time;

        public bool IsDataCurrency => DataType == DbType.Currency;

        public bool IsDataNumber
        {
            get
            {
                switch (DataType)
                {
                    case DbType.Byte: case DbType.SByte: case DbType.Int16: case DbType.Int32: case DbType.Int64:
                    case DbType.UInt16: case DbType.UInt32: case DbType.UInt64: case DbType.Decimal: case DbType.Double:
                    case DbType.Single: case DbType.VarNumeric:
                        return true;
                }
                return false;
            }
        }

        public bool IsDataString => DataType == DbType.String || DataType == DbType.AnsiString || DataType == DbType.StringFixedLength || DataType == DbType.AnsiStringFixedLength || DataType == DbType.Xml;

        public bool IsDataBlob => DataType == DbType.Binary;

        public bool IsDataBoolean => DataType == DbType.Boolean;

        public override string ToString() => Name;
    }
}
