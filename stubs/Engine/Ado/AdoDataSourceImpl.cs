// Stand-in for the reporting engine's SQL data source, as this library calls it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using net.obteren.datasource;
using net.obteren.tags;
using net.obteren.utils.ado;
using ObterenInterfaces.net.obteren.datasource;

namespace ObterenReportsDrivers.net.obteren.datasource.ado
{
    /// <summary>A dataset (a named select) of a SQL data source.</summary>
    public partial class AdoDataset : DatasetBase
    {
        public AdoDataset(string name, string select)
        {
            Name = name;
            Select = select;
        }

        /// <summary>Read a dataset as DatasetBase.ToXml writes it.</summary>
        public AdoDataset(XmlElement element)
        {
            Name = element.GetAttribute("name");
            Description = element.HasAttribute("description") ? element.GetAttribute("description") : null;
            Select = Child(element, "select");
            SelectCount = Child(element, "select-count");
            SelectCheck = Child(element, "select-check");
            SelectAllFormat = Child(element, "select-all-format");
        }

        private static string Child(XmlElement element, string name)
        {
            return (element.SelectSingleNode("./" + name) as XmlElement)?.InnerText;
        }

        /// <summary>The datasets of an RDL report that read the data source named datasourceName.</summary>
        public static AdoDataset[] ReadRdl(string datasourceName, Stream rdl)
        {
            XDocument doc;
            using (rdl)
                doc = XDocument.Load(rdl);
            var list = new List<AdoDataset>();
            foreach (XElement ds in doc.Descendants().Where(e => e.Name.LocalName == "DataSet"))
            {
                XElement query = ds.Elements().FirstOrDefault(e => e.Name.LocalName == "Query");
                string source = Value(query, "DataSourceName");
                if (query == null || (!string.IsNullOrEmpty(datasourceName) && source != datasourceName))
                    continue;
                var dataset = new AdoDataset((string) ds.Attribute("Name"), Value(query, "CommandText"));
                XElement fields = ds.Elements().FirstOrDefault(e => e.Name.LocalName == "Fields");
                if (fields != null)
                    foreach (XElement field in fields.Elements().Where(e => e.Name.LocalName == "Field"))
                    {
                        Type type = Type.GetType(Value(field, "TypeName") ?? "System.String") ?? typeof(string);
                        dataset.Fields.Add(new AdoDatasetField(dataset, Value(field, "DataField") ?? (string) field.Attribute("Name"), global::net.obteren.utils.ado.WrColumn.SystemTypeToDbType(type), null));
                    }
                list.Add(dataset);
            }
            return list.ToArray();
        }

        private static string Value(XElement parent, string localName)
        {
            return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == localName)?.Value;
        }

    }

    /// <summary>A field (column) of an AdoDataset.</summary>
    public partial class AdoDatasetField : DatasetField
    {
        public AdoDatasetField(AdoDataset parent, string fieldName, DbType fieldType, string description) : base(parent, null, false)
        {
            FieldName = fieldName;
            FieldType = fieldType;
            Description = description;
        }

        public string FieldName { get; }

        public DbType FieldType { get; }

        public string Description { get; }
    }

    /// <summary>A SQL data source handed to the engine: ADO.NET provider and connection string.</summary>
    public partial class AdoDataSourceImpl : ObterenInterfaces.net.obteren.api.csharp.IReportDataSource, IDisposable
    {
        private readonly global::net.obteren.datasource.ado.AdoDataSource provider;

        public AdoDataSourceImpl(string providerClass, string connectionString)
        {
            WrVendor vendor = WrProviderFactories.CreateProvider(providerClass);
            DbProviderFactory factory = vendor.Factory ?? DbProviderFactories.GetFactory(providerClass);
            provider = new global::net.obteren.datasource.ado.AdoDataSource(factory, connectionString) { Vendor = vendor };
        }

        public DataSourceProvider Datasource => provider;

        public IDictionary<string, object> Map
        {
            get => provider.Map;
            set => provider.Map = value;
        }

        /// <summary>The datasets a select may name as ${dataset}.</summary>
        public AdoDataset[] Datasets
        {
            get => provider.Datasets;
            set => provider.Datasets = value;
        }

        public void Close() => provider.Close();

        public void Dispose() => Close();
    }
}

namespace net.obteren.datasource.ado
{
    /// <summary>
    /// The data of a SQL database: a forEach runs its select (a dataset's select where it names one as ${dataset})
    /// with each ${variable} of the Map passed as a parameter, and gives the rows as a DataTable.
    /// </summary>
    public partial class AdoDataSource : DataSourceProvider
    {
        private readonly DbProviderFactory factory;
        private readonly string connectionString;
        /// <summary>The connection kept open from the first select to Close; null while none is open.</summary>
        private WrConnection connection;

        public AdoDataSource(DbProviderFactory factory, string connectionString)
        {
            this.factory = factory;
            this.connectionString = connectionString;
        }

        public ObterenReportsDrivers.net.obteren.datasource.ado.AdoDataset[] Datasets { get; set; } = new ObterenReportsDrivers.net.obteren.datasource.ado.AdoDataset[0];

        /// <summary>The vendor, which writes the call of a stored procedure; null calls it with CALL.</summary>
        public WrVendor Vendor { get; set; }

        /// <summary>
        /// A stored procedure call as the designer writes it, "exec name [param = T'value', ...]" (T the type letter of
        /// each value), as this vendor's call with the values passed as parameters; null if select is no such call.
        /// </summary>
        private string ProcedureCall(string select, List<object> values)
        {
            Match call = Regex.Match(select, @"^exec\s+(\S+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!call.Success)
                return null;
            foreach (Match arg in Regex.Matches(call.Groups[2].Value, @"(?:[^=,'\s]+\s*=\s*)?([A-Za-z])'((?:[^']|'')*)'"))
            {
                string text = arg.Groups[2].Value.Replace("''", "'");
                if (text == "OUT" || text == "RETURN")
                    continue;
                Match variable = Regex.Match(text, @"^\$\{([^}]+)\}$");
                if (variable.Success && Map != null && Map.TryGetValue(variable.Groups[1].Value, out object mapped))
                {
                    values.Add(mapped);
                    continue;
                }
                var invariant = System.Globalization.CultureInfo.InvariantCulture;
                switch (arg.Groups[1].Value[0])
                {
                    case 'i': values.Add(int.Parse(text, invariant)); break;
                    case 's': values.Add(short.Parse(text, invariant)); break;
                    case 'l': values.Add(long.Parse(text, invariant)); break;
                    case 'b': values.Add(byte.Parse(text, invariant)); break;
                    case 'c': values.Add(decimal.Parse(text, invariant)); break;
                    case 'f': case 'd': values.Add(double.Parse(text, invariant)); break;
                    case 'D': values.Add(DateTime.Parse(text, invariant)); break;
                    case 'o': values.Add(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase)); break;
                    default: values.Add(text); break;
                }
            }
            return Vendor != null ? Vendor.CallProcedure(call.Groups[1].Value, values.Count) : "CALL " + call.Groups[1].Value + "(" + string.Join(", ", values.Select(v => "?")) + ")";
        }

        /// <summary>The SQL of each FilterCondition operation (by its number), {0} the column; a LIKE compares the column as text.</summary>
        private static readonly string[] conditionSql = { "{0} = ?", "{0} = ?", "{0} <> ?", "{0} > ?", "{0} >= ?", "{0} < ?", "{0} <= ?",
            "CONCAT({0}, '') LIKE ?", "CONCAT({0}, '') NOT LIKE ?", "CONCAT({0}, '') LIKE ?", "CONCAT({0}, '') NOT LIKE ?",
            "CONCAT({0}, '') LIKE ?", "CONCAT({0}, '') NOT LIKE ?", "CONCAT({0}, '') LIKE ?", "CONCAT({0}, '') NOT LIKE ?" };

        /// <summary>The pattern of each LIKE operation's value (by its number), {0} the value.</summary>
        private static readonly string[] likeValue = { "", "", "", "", "", "", "", "{0}%", "{0}%", "%{0}", "%{0}", "%{0}%", "%{0}%", "{0}", "{0}" };

        /// <summary>A filter's condition as SQL, its value added to values.</summary>
        private static string Condition(FilterCondition.Condition condition, List<object> values)
        {
            int op = (int)condition.Operation;
            values.Add(likeValue[op] == "" ? condition.Value : string.Format(likeValue[op], condition.Value));
            return string.Format(conditionSql[op], condition.FieldName);
        }

        public override DataSourceNode getRootNode() => new AdoDataSourceNode(this);

        /// <summary>Run a select and return its rows.</summary>
        public DataTable Execute(string select)
        {
            select = select.Trim();
            var dataset = Datasets.FirstOrDefault(ds => "${" + ds.Name + "}" == select);
            if (dataset != null)
                select = dataset.Select;
            if (connection == null)
            {
                var conn = new WrConnection(factory) { ConnectionString = connectionString };
                conn.Open();
                connection = conn;
            }
            using (WrCommand cmd = connection.CreateCommand())
            {
                var values = new List<object>();
                cmd.CommandText = ProcedureCall(select, values) ?? Regex.Replace(select, @"([\w.""`]+\s*=\s*)?\$\{([^}]+)\}", m =>
                {
                    if (Map == null || !Map.TryGetValue(m.Groups[2].Value, out object value))
                        return m.Value;
                    // a filter's conditions take the place of the whole "column = ${var}"
                    if (value is FilterCondition filter && m.Groups[1].Success)
                        return "(" + string.Join(filter.IsAnd ? " AND " : " OR ", filter.Conditions.Select(c => Condition(c, values))) + ")";
                    values.Add(value);
                    return m.Groups[1].Value + "?";
                });
                for (int i = 0; i < values.Count; i++)
                    cmd.Set(i, values[i]);
                var table = new DataTable();
                using (IDataReader reader = cmd.ExecuteReader())
                    table.Load(reader);
                return table;
            }
        }

        /// <summary>End the connection the selects of this run used (the next select opens a new one).</summary>
        public void Close()
        {
            connection?.Dispose();
            connection = null;
        }
    }

    /// <summary>The root of a SQL data source: a forEach gives the rows of its select.</summary>
    public partial class AdoDataSourceNode : DataSourceNode
    {
        private readonly AdoDataSource source;

        public AdoDataSourceNode(AdoDataSource source) : base(source)
        {
            this.source = source;
        }

        public override object GetForEach(ForEachTag tag, IList<DataSourceNode> stack) => source.Execute(AdjustSelect(tag.getNode(), stack));
    }
}
