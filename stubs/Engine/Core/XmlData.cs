// Stand-in for the reporting engine's data-source runtime over XML (what the nodes ask of an XPath data source), as this library calls it.
using System.Collections.Generic;
using System.Xml.XPath;
using net.obteren.datasource;
using net.obteren.tags;

namespace ObterenReportsDrivers.net.obteren.datasource.xml
{
    /// <summary>The values and node sets of a select, for the nodes of an XML data source.</summary>
    public partial class XPathDataSource
    {
        /// <summary>The nodes (XPathNavigator[]) or value of the select, in the context of the innermost row of this source on the stack.</summary>
        public override object selectData(BaseTag tag, string select, DataSourceNode[] stack)
        {
            return Evaluate(ContextOf(null, stack), AdjustSelect(select, stack));
        }

        /// <summary>The value of the select in the context of node (or the innermost row of the stack): a node set gives its first node's value.</summary>
        public override object selectValue(BaseTag tag, string select, DataSourceNode node, DataSourceNode[] stack)
        {
            object ret = Evaluate(ContextOf(node, stack), AdjustSelect(select, stack));
            var nodes = ret as XPathNavigator[];
            return nodes == null ? ret : nodes.Length == 0 ? null : GetNativeValue(nodes[0]);
        }

        private XPathNavigator ContextOf(DataSourceNode node, IList<DataSourceNode> stack)
        {
            var row = node as XPathDataSourceNode;
            if (row != null && row.getVar() != null)
                return row.Navigator;
            if (stack != null)
                for (int i = stack.Count - 1; i >= 0; i--)
                    if (stack[i] is XPathDataSourceNode && stack[i].getDataSourceProvider() == this)
                        return ((XPathDataSourceNode)stack[i]).Navigator;
            return Document;
        }
    }

    /// <summary>A row of an XML data source as the runtime reads it: its node, and the var of its forEach.</summary>
    public partial class XPathDataSourceNode
    {
        public override object getRow() => Navigator;

        public override string getVar() => Var;

        /// <summary>Set the variable, and hand its value to the selects of the source (which put ${var} in from its Map).</summary>
        public override void addSet(SetTag tag, DataSourceNode[] stack, object context)
        {
            base.addSet(tag, stack, context);
            bool found;
            object value = resolveVariable(tag.getAttribute("var") ?? "", null, new DataSourceNode[] { this }, out found);
            var nodes = value as XPathNavigator[];
            source.Map[tag.getAttribute("var") ?? ""] = nodes == null ? value : nodes.Length == 0 ? null : XPathDataSource.GetNativeValue(nodes[0]);
        }
    }
}
