// Stand-in for the reporting engine's data-source runtime over SQL (what the nodes ask of an ADO.NET data source), as this library calls it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;

namespace net.obteren.datasource.ado
{
    /// <summary>The data, values and columns of a select, for the nodes of a SQL data source.</summary>
    public partial class AdoDataSource
    {
        /// <summary>The rows of the select, with each ${var} of the stack passed as a parameter.</summary>
        public override object selectData(BaseTag tag, string select, DataSourceNode[] stack)
        {
            return Execute(new DataSourceNode(this).AdjustSelect(select, stack));
        }

        /// <summary>A ${var} of the stack stays in the select, its value goes to the Map, so that the select passes it as a parameter.</summary>
        public override string putVariable(string text, object value)
        {
            if (Map == null)
                Map = new Dictionary<string, object>();
            Map[text.Substring(2, text.Length - 3)] = value is java.lang.Number ? ((java.lang.Number)value).longValue() : value;
            return text;
        }

        /// <summary>A column of the node's row, else the first value of the select (an integer as a java.lang.Number).</summary>
        public override object selectValue(BaseTag tag, string select, DataSourceNode node, DataSourceNode[] stack)
        {
            var row = node == null ? null : node.getRow() as DataRow;
            string name = (select ?? "").Trim();
            if (row != null && row.Table.Columns.Contains(name))
                return Plain(row[name]);
            DataTable table = (DataTable)selectData(tag, select, stack);
            return table.Rows.Count == 0 || table.Columns.Count == 0 ? null : Plain(table.Rows[0][0]);
        }

        /// <summary>The columns of the tag's select (graph n's select for a chart); null if the select is empty.</summary>
        public override IList<MetaDataElement> getMetaData(BaseTag tag, int graph, DataSourceNode[] stack)
        {
            string select = tag is ChartTag ? tag.getAttribute(BaseTag.indexProperty("graph{0}-select", graph)) : tag.getNode();
            if (string.IsNullOrEmpty(select))
                return null;
            string var = tag.getAttribute("var");
            DataTable table = (DataTable)selectData(tag, select, stack);
            return table.Columns.Cast<DataColumn>().Select(col => new MetaDataElement(col.ColumnName, col.ColumnName,
                string.IsNullOrEmpty(var) ? col.ColumnName : "${" + var + "." + col.ColumnName + "}", null,
                global::net.obteren.utils.ado.WrColumn.SystemTypeToDbType(col.DataType), MetaDataElement.NODE_TYPE.COLUMN)).ToList();
        }

        private static object Plain(object value)
        {
            if (value is DBNull)
                return null;
            if (value is int || value is long || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte)
                return new java.lang.Long(Convert.ToInt64(value));
            return value;
        }

    }
}

namespace java.lang
{
    /// <summary>A boxed Java long.</summary>
    public partial class Long : Number
    {
        private readonly long value;

        public Long(long value)
        {
            this.value = value;
        }

        public override int intValue() => (int)value;
        public override long longValue() => value;
        public override double doubleValue() => value;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Long && ((Long)obj).value == value;
        public override int GetHashCode() => value.GetHashCode();
    }
}
