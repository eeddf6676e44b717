// Stand-in for the reporting engine's data source providers, as this library calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using java.util;
using net.obteren.chart;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;

namespace net.obteren.datasource
{
    /// <summary>
    /// A data source the engine reads a template's data from. The nodes evaluate the tags; each kind of data
    /// source gives them its data through selectRows, selectValue, selectData and getMetaData.
    /// </summary>
    public partial class DataSourceProvider : IDataSourceProviderMetaData
    {
        private DataSourceNode rootNode;

        /// <summary>Values of the template variables, put in for ${name}.</summary>
        public IDictionary<string, object> Map { get; set; } = new Dictionary<string, object>();

        /// <summary>The root node of the data.</summary>
        public virtual DataSourceNode getRootNode()
        {
            return rootNode ?? (rootNode = new DataSourceNode(this, null, null));
        }

        /// <summary>The root node as metadata.</summary>
        public virtual IDataSourceMetaData RootNode
        {
            get { return getRootNode(); }
        }

        /// <summary>Check that the tag can be evaluated by this data source; throws if not.</summary>
        public virtual void validateTag(BaseTag tag)
        {
            if (tag == null)
                throw new ArgumentNullException("tag");
        }

        /// <summary>The rows (DataRow, XPathNavigator, JToken...) a forEach or query select gives.</summary>
        public virtual IEnumerable<object> selectRows(BaseTag tag, string select, DataSourceNode[] stack)
        {
            return DataSourceNode.Rows(selectData(tag, select, stack));
        }

        /// <summary>The value a select gives, relative to the row of node.</summary>
        public virtual object selectValue(BaseTag tag, string select, DataSourceNode node, DataSourceNode[] stack)
        {
            throw NotHere();
        }

        /// <summary>The data of a select in the data source's own form (a DataTable for SQL, XPathNavigator[] for XML).</summary>
        public virtual object selectData(BaseTag tag, string select, DataSourceNode[] stack)
        {
            throw NotHere();
        }

        /// <summary>The metadata (elements, columns) a tag's select can use; null if the select is empty.</summary>
        public virtual IList<MetaDataElement> getMetaData(BaseTag tag, int graph, DataSourceNode[] stack)
        {
            throw NotHere();
        }

        /// <summary>What a select has in place of ${var} (its text) whose value is value: the value as text.</summary>
        public virtual string putVariable(string text, object value)
        {
            return Convert.ToString(value);
        }

        protected NotSupportedException NotHere()
        {
            return new NotSupportedException(GetType().Name + " does not evaluate tags in this build.");
        }
    }

    /// <summary>A node of a data source's data (the root, or the row a forEach is on); tags are evaluated against it.</summary>
    public partial class DataSourceNode : IDataSourceMetaData
    {
        private static readonly Regex varRegex = new Regex(@"^\$\{\s*([^}.\s]+)(?:\.([^}]+))?\}$");

        private readonly DataSourceProvider provider;
        private readonly object row;
        private readonly string var;
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        /// <summary>The values of the switches open on this node, innermost last.</summary>
        private readonly List<object> switches = new List<object>();
        private DataSourceIterator iteratorOn;

        public DataSourceNode(DataSourceProvider provider) : this(provider, null, null)
        {
        }

        /// <summary>A node for one row of a forEach whose var names it.</summary>
        public DataSourceNode(DataSourceProvider provider, object row, string var)
        {
            this.provider = provider;
            this.row = row;
            this.var = var;
        }

        /// <summary>The data source this node is in.</summary>
        public DataSourceProvider getDataSourceProvider() { return provider; }

        /// <summary>The row of data this node is on; null for the root.</summary>
        public virtual object getRow() { return row; }

        /// <summary>The var of the forEach this node is a row of.</summary>
        public virtual string getVar() { return var; }

        /// <summary>The iterator over this node's children (the rows of the last forEach run on it); null if none.</summary>
        public DataSourceIterator getIterator() { return iteratorOn; }

        /// <summary>
        /// The value of ${name} or ${name.field}: a var set or queried on the stack, or the row (or a field of the
        /// row) of the forEach named name. Found is false if no node on the stack knows name.
        /// </summary>
        public static object resolveVariable(string name, string field, DataSourceNode[] stack, out bool found)
        {
            for (int i = (stack == null ? 0 : stack.Length) - 1; i >= 0; i--)
            {
                DataSourceNode node = stack[i];
                if (node == null)
                    continue;
                object value;
                found = true;
                if (node.getVar() == name)
                    return field == null ? node.getRow() : node.provider.selectValue(null, field, node, stack);
                if (node.variables.TryGetValue(name, out value))
                    return value;
            }
            found = false;
            return null;
        }

        /// <summary>The value of a select: a ${var}, a literal (leading single quote), or what the data source gives.</summary>
        protected virtual object evaluate(BaseTag tag, string select, DataSourceNode[] stack)
        {
            if (select == null)
                return null;
            if (select.StartsWith("'"))
                return select.Substring(1);
            Match match = varRegex.Match(select.Trim());
            if (match.Success)
            {
                bool found;
                object value = resolveVariable(match.Groups[1].Value, match.Groups[2].Success ? match.Groups[2].Value : null, stack, out found);
                if (found)
                    return value;
            }
            return provider.selectValue(tag, select, this, stack);
        }

        /// <summary>Iterate the rows the forEach tag selects; each row is a node named by the tag's var.</summary>
        public virtual DataSourceIterator iterator(BaseTag tag, DataSourceNode[] stack)
        {
            string name = tag.getAttribute("var");
            List<DataSourceNode> rows = new List<DataSourceNode>();
            foreach (object rowOn in provider.selectRows(tag, tag.getNode(), stack))
                rows.Add(new DataSourceNode(provider, rowOn, name));
            return keepIterator(new DataSourceIterator(tag, rows));
        }

        /// <summary>Keep the iterator as this node's (getIterator), closing the one it replaces.</summary>
        protected DataSourceIterator keepIterator(DataSourceIterator iterator)
        {
            if (iteratorOn != null && iteratorOn != iterator)
                iteratorOn.close();
            iteratorOn = iterator;
            return iterator;
        }

        /// <summary>The value of an out tag.</summary>
        public virtual object getOut(OutTag tag, DataSourceNode[] stack, Locale locale, object context)
        {
            return evaluate(tag, tag.getNode(), stack);
        }

        /// <summary>The bitmap an out tag of type BITMAP selects.</summary>
        public virtual java.io.InputStream getBitmap(OutTag tag, DataSourceNode[] stack, object context)
        {
            object value = getOut(tag, stack, null, context);
            return value == null ? null : value as java.io.InputStream ?? new java.io.ByteArrayInputStream((byte[])value);
        }

        /// <summary>The data of a chart tag: the evaluated data of its graph selects.</summary>
        public virtual ChartDataSet getData(ChartTag tag, DataSourceNode[] stack, Locale locale)
        {
            var graphs = new List<GraphDataSet>();
            for (int graph = 0; graph < 20; graph++)
            {
                string select = tag.getAttribute(BaseTag.indexProperty("graph{0}-select", graph));
                if (string.IsNullOrEmpty(select))
                    break;
                string rowsSelect = tag.getAttribute(BaseTag.indexProperty("graph{0}-rows-select", graph));
                var series = new List<ChartSeries>();
                var points = new List<PlotPoint>();
                DataSourceIterator it = iterator(LoopTag(select, "series", tag.getDatasource()), stack);
                while (it.hasNext())
                {
                    DataSourceNode seriesOn = (DataSourceNode)it.next();
                    object[] cells = Cells(seriesOn.getRow());
                    if (string.IsNullOrEmpty(rowsSelect))
                    {
                        // no rows select: each row of the select is a point (category, value, ...) of one series
                        points.Add(new PlotPoint(cells));
                        continue;
                    }
                    // a rows select: each row of the select is a series, its points the rows of the rows select within it
                    var inner = new List<DataSourceNode>(stack ?? new DataSourceNode[0]) { seriesOn };
                    DataSourceIterator rows = seriesOn.iterator(LoopTag(rowsSelect, "data", tag.getDatasource()), inner.ToArray());
                    var seriesPoints = new List<PlotPoint>();
                    while (rows.hasNext())
                        seriesPoints.Add(new PlotPoint(Cells(((DataSourceNode)rows.next()).getRow())));
                    rows.close();
                    series.Add(new ChartSeries(cells.Length == 0 ? "" : Convert.ToString(cells[0]), seriesPoints.ToArray()));
                }
                it.close();
                if (string.IsNullOrEmpty(rowsSelect))
                    series.Add(new ChartSeries(tag.getAttribute(BaseTag.indexProperty("graph{0}-title", graph)) ?? "", points.ToArray()));
                graphs.Add(new GraphDataSet(series));
            }
            return new ChartDataSet(graphs.ToArray());
        }

        private static ForEachTag LoopTag(string select, string var, string datasource)
        {
            var attrs = new HashMap();
            attrs.put("select", select);
            attrs.put("var", var);
            if (!string.IsNullOrEmpty(datasource))
                attrs.put("datasource", datasource);
            return new ForEachTag(attrs);
        }

        /// <summary>The values of a row: the columns of a DataRow, the child elements (or the text) of an XML node.</summary>
        public static object[] Cells(object row)
        {
            if (row is System.Data.DataRow)
                return ((System.Data.DataRow)row).ItemArray.Select(v => v is DBNull ? null : v).ToArray();
            var nav = row as System.Xml.XPath.XPathNavigator;
            if (nav != null)
            {
                var cells = new List<object>();
                var child = nav.Clone();
                if (child.MoveToFirstChild())
                    do
                        if (child.NodeType == System.Xml.XPath.XPathNodeType.Element)
                            cells.Add(child.Value);
                    while (child.MoveToNext());
                return cells.Count > 0 ? cells.ToArray() : new object[] { nav.Value };
            }
            return row == null ? new object[0] : new[] { row };
        }

        /// <summary>The rows of a select's data: the rows of a DataTable, the items of a list, else the one value.</summary>
        public static List<object> Rows(object data)
        {
            if (data == null)
                return new List<object>();
            if (data is System.Data.DataTable)
                return ((System.Data.DataTable)data).Rows.Cast<object>().ToList();
            if (data is System.Collections.IEnumerable && !(data is string))
                return ((System.Collections.IEnumerable)data).Cast<object>().ToList();
            return new List<object> { data };
        }

        /// <summary>The template an import tag selects.</summary>
        public virtual object getImport(ImportTag tag, DataSourceNode[] stack, Locale locale, object context)
        {
            return evaluate(tag, tag.getNode(), stack);
        }

        /// <summary>The url of a link or drillDown tag.</summary>
        public virtual object getLink(BaseTag tag, DataSourceNode[] stack)
        {
            return evaluate(tag, tag.getNode(), stack);
        }

        public virtual bool isIf(IfTag tag, DataSourceNode[] stack, object context)
        {
            return IsTrue(evaluate(tag, tag.getNode(), stack));
        }

        public virtual bool isCase(CaseTag tag, DataSourceNode[] stack, object context)
        {
            // the innermost open switch, whatever its var is named
            DataSourceNode open = (stack ?? new DataSourceNode[0]).LastOrDefault(node => node != null && node.switches.Count > 0);
            return open != null && Convert.ToString(open.switches[open.switches.Count - 1], System.Globalization.CultureInfo.InvariantCulture) == tag.getAttribute("value");
        }

        /// <summary>Run a query tag; its var then names the rows. False if it gives no row.</summary>
        public virtual bool addQuery(QueryTag tag, DataSourceNode[] stack)
        {
            List<object> rows = Rows(GetQuery(tag, stack));
            variables[tag.getAttribute("var") ?? ""] = rows;
            return rows.Count > 0;
        }

        /// <summary>Set a variable to the value of the tag's select (or value).</summary>
        public virtual void addSet(SetTag tag, DataSourceNode[] stack, object context)
        {
            variables[tag.getAttribute("var") ?? ""] = tag.getAttribute("select") == null ? tag.getAttribute("value") : GetSet(tag, stack);
        }

        public virtual void addSwitch(SwitchTag tag, DataSourceNode[] stack)
        {
            object value = evaluate(tag, tag.getNode(), stack);
            variables[tag.getAttribute("var") ?? "switch"] = value;
            switches.Add(value);
        }

        public virtual void endSwitch(EndSwitchTag tag, DataSourceNode[] stack)
        {
            variables.Remove(tag.getAttribute("var") ?? "switch");
            if (switches.Count > 0)
                switches.RemoveAt(switches.Count - 1);
        }

        /// <summary>Release what the node holds (the iterator over its children).</summary>
        public virtual void close()
        {
            if (iteratorOn != null)
                iteratorOn.close();
            iteratorOn = null;
        }

        public virtual IList<MetaDataElement> GetMetaData(BaseTag tag, int graph, IList<DataSourceNode> stack)
        {
            return provider.getMetaData(tag, graph, ToArray(stack));
        }

        public virtual object GetForEach(ForEachTag tag, IList<DataSourceNode> stack)
        {
            return provider.selectData(tag, tag.getNode(), ToArray(stack));
        }

        public virtual object GetQuery(BaseTag tag, IList<DataSourceNode> stack)
        {
            return provider.selectData(tag, tag.getNode(), ToArray(stack));
        }

        public virtual object GetSet(SetTag tag, IList<DataSourceNode> stack)
        {
            string select = tag.getAttribute("select");
            return select == null ? tag.getAttribute("value") : evaluate(tag, select, ToArray(stack));
        }

        /// <summary>The select with each ${var} or ${var.field} the stack knows put in.</summary>
        public virtual string AdjustSelect(string select, IList<DataSourceNode> stack)
        {
            DataSourceNode[] nodes = ToArray(stack);
            return Regex.Replace(select ?? "", @"\$\{\s*([^}.\s]+)(?:\.([^}]+))?\}", m =>
            {
                bool found;
                object value = resolveVariable(m.Groups[1].Value, m.Groups[2].Success ? m.Groups[2].Value : null, nodes, out found);
                return found ? provider.putVariable(m.Value, value) : m.Value;
            });
        }

        private static DataSourceNode[] ToArray(IList<DataSourceNode> stack)
        {
            if (stack == null)
                return new DataSourceNode[0];
            DataSourceNode[] ret = new DataSourceNode[stack.Count];
            stack.CopyTo(ret, 0);
            return ret;
        }

        private static bool IsTrue(object value)
        {
            if (value == null || value is DBNull)
                return false;
            if (value is bool)
                return (bool)value;
            if (value is string)
            {
                string text = ((string)value).Trim();
                return text.Length > 0 && !text.Equals("false", StringComparison.OrdinalIgnoreCase) && text != "0";
            }
            if (value is System.Collections.ICollection)
                return ((System.Collections.ICollection)value).Count > 0;
            if (value is IConvertible)
                try
                {
                    return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) != 0;
                }
                catch (FormatException)
                {
                }
            return true;
        }

        private NotSupportedException NotHere()
        {
            return new NotSupportedException((provider == null ? GetType().Name : provider.GetType().Name) + " does not evaluate tags in this build.");
        }
    }

    /// <summary>Iterates the rows (nodes) a forEach tag selects.</summary>
    public partial class DataSourceIterator
    {
        private readonly BaseTag tag;
        private readonly IEnumerator<DataSourceNode> rows;
        private DataSourceNode peeked;
        private bool hasPeeked;

        public DataSourceIterator(BaseTag tag, IEnumerable<DataSourceNode> rows)
        {
            this.tag = tag;
            this.rows = rows.GetEnumerator();
        }

        /// <summary>The forEach tag iterated.</summary>
        public BaseTag getTag() { return tag; }

        public bool hasNext()
        {
            if (!hasPeeked)
            {
                peeked = rows.MoveNext() ? rows.Current : null;
                hasPeeked = true;
            }
            return peeked != null;
        }

        /// <summary>The next row; null when there are no more.</summary>
        public object next()
        {
            if (!hasNext())
                return null;
            hasPeeked = false;
            return peeked;
        }

        public void close()
        {
            rows.Dispose();
        }
    }
}

namespace net.obteren.env
{
    /// <summary>An error reading a data source; the sub type tells what failed (8: the connection).</summary>
    public partial class DataSourceException : Exception
    {
        private readonly int subType;

        public DataSourceException(string message, int subType) : base(message)
        {
            this.subType = subType;
        }

        public DataSourceException(string message, int subType, Exception inner) : base(message, inner)
        {
            this.subType = subType;
        }

        public int getSubType() { return subType; }
    }

    /// <summary>A data source could not be connected to.</summary>
    public partial class DataConnectionException : Exception
    {
        public DataConnectionException(string message) : base(message)
        {
        }

        public DataConnectionException(string message, Exception inner) : base(message, inner)
        {
        }

        public DataConnectionException(string message, string providerClass, string connectionString, string server, string database, Exception inner)
            : base(message, inner)
        {
            ProviderClass = providerClass;
            setProperties(connectionString, server, database);
        }

        public string ProviderClass { get; private set; }
        public string ConnectionString { get; private set; }
        public string Server { get; private set; }
        public string Database { get; private set; }

        /// <summary>Set what was connected to.</summary>
        public void setProperties(string connectionString, string server, string database)
        {
            ConnectionString = connectionString;
            Server = server;
            Database = database;
        }
    }
}

namespace net.obteren.debug
{
    /// <summary>Receives the engine's debug events while a report runs.</summary>
    public partial interface IDebugHandler
    {
    }
}
