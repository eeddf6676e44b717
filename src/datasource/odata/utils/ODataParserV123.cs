using log4net;
using Microsoft.Data.Edm;
using Microsoft.Data.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.odata.utils
{
    /// <summary>
    /// Parser that can take a OData Query and build a simple query command.
    /// <para>
    /// Examples:
    /// <code>
    /// Customers => { ods.Customers.ToList() }
    /// Customers?$select=Name => { ods.Customers.Select(p => new ODataDS.Customer { Name = p.Name }).ToList() }
    /// Customers?$filter=Id ge '-5' and Id le '-3' => { ods.Customers.Where(p => ((int.Parse(p.Id) >= -5) AndAlso (int.Parse(p.Id) <= -3))).Select(p => new ODataDS.Customer { Id = p.Id, Name = p.Name }).ToList() }
    /// Customers?$select=Name,Id&$filter=startswith(Name,'M') and Id le ${Id} => { ods.Customers.Where(p => (p.Name.StartsWith("M") AndAlso (int.Parse(p.Id) <= ((int?)Id).Value)))).Select(p => new ODataDS.Customer { Id = p.Id, Name = p.Name }).ToList() }
    /// </code>
    /// </para>
    /// </summary>
    public static class ODataParserV123
    {
        public static ODataStatement Parse(IEdmModel model, string uri, ODataSourceInfo dsInfo)
        {
            ODataServiceNode root = new ODataServiceNod123(dsInfo, model);
            int question = uri.IndexOf('?');
            var resourceUri = (question == -1 ? uri : uri.Substring(0, question));
            ODataEntitySetNodeBase resource = FindNode(root, resourceUri) as ODataEntitySetNodeBase;

            uri = (question == -1 ? "" : uri.Substring(question + 1));
            var strings = uri.Split('&').Where(str => str.Length > 0).ToList();

            // select
            var selects = new List<ODataPropertyNodeBase>();
            string select = strings.FirstOrDefault(str => str.StartsWith("$select="));
            if (!string.IsNullOrEmpty(select))
            {
                select = select.Substring(8);
                foreach (string sel in select.Split(',').Where(str => str.Length > 0))
                {
                    ODataPropertyNode123 prop = FindNode(root, resourceUri + "/" + sel) as ODataPropertyNode123;
                    if (prop != null)
                        selects.Add(prop);
                    else
                    {
                        Trap.trap();
                    }
                }
            }
            // orderby
            var orderBys = new List<ODataPropertyNodeBase>();
            string orderby = strings.FirstOrDefault(str => str.StartsWith("$orderby="));
            if (!string.IsNullOrEmpty(orderby))
            {
                orderby = orderby.Substring(9);
                foreach (string order in orderby.Split(',').Where(str => str.Length > 0))
                {
                    ODataPropertyNode123 prop = FindNode(root, resourceUri + "/" + order) as ODataPropertyNode123;
                    if (prop != null)
                        orderBys.Add(prop);
                    else
                        Trap.trap();
                }
            }
            // filter
            string filter = strings.FirstOrDefault(str => str.StartsWith("$filter="));
            var where = ParseFilter(model, root, resourceUri, filter);
            return new ODataStatement(resource, selects, orderBys, where);
        }

        /// <summary>
        /// Parse the filter clause of the odata query.
        /// </summary>
        /// <param name="root">The root of the nodes for the query.</param>
        /// <param name="resourceUri">The entity we are querying off of.</param>
        /// <param name="filter">The query clause.</param>
        /// <returns></returns>
        static ODataStatement.Comparison ParseFilter(IEdmModel model, ODataServiceNode root, string resourceUri, string filter)
        {
            if (string.IsNullOrEmpty(filter))
                return new ODataStatement.Comparison(true);
            ODataStatement.Comparison rootOpList = new ODataStatement.Comparison(true);
            var opVars = new Stack<ODataStatement.Comparison>();			// where clauses currently open. The Peek one is where we put a new clause
            opVars.Push(rootOpList);
            filter = filter.Substring(8);
            if (!(filter.StartsWith("(") && filter.EndsWith(")")))
                filter = "(" + filter + ")";
            Tokenizer tokenizer = new Tokenizer(filter);
            string property = null;
            string operation = null;
            string textVariable = null;
            int parenCount = 0;
            var eFunctionMode = FUNCTION_MODE.OFF;
            var andsInOr = new HashSet<ODataStatement.Comparison>();	// clauses opened by an "and" after an "or", closed by the next "or" or ")"
            while (tokenizer.HasNext)
            {
                var lex = tokenizer.Next;
                var lexLower = lex.ToLower();

                if (lex == "(")
                {
                    if ((eFunctionMode == FUNCTION_MODE.FUNCTION) || (parenCount > 0))	// functions are "xx(p,t)" so 1st/2nd time thru we'll ignore the "("
                    {
                        parenCount++;
                        if (eFunctionMode == FUNCTION_MODE.FUNCTION)
                            eFunctionMode = FUNCTION_MODE.PROPERTY;
                    }
                    else
                    {
                        var where = new ODataStatement.Comparison(true);
                        opVars.Peek().Operations.Add(where);
                        opVars.Push(where);
                        continue;
                    }
                }
                if (lex == ")")
                {
                    if (parenCount > 0)
                    {
                        parenCount--;
                        if (eFunctionMode == FUNCTION_MODE.VALUE)
                            eFunctionMode = FUNCTION_MODE.CLOSE;
                    }
                    else
                    {
                        WriteFilterElement(model, opVars, root, resourceUri, ref property, ref operation, ref textVariable);
                        if (andsInOr.Contains(opVars.Peek()))
                            opVars.Pop();
                        var clause = opVars.Pop();
                        // if we are back to the first element, try to move the only clauses up so not nested
                        if ((clause.Operations.Count < 2) && (opVars.Count > 0))
                        {
                            var parent = opVars.Peek();
                            parent.Operations.Remove(clause);
                            if (clause.Operations.Count == 1)
                                parent.Operations.Add(clause.Operations[0]);
                            else
                                Trap.trap();
                        }
                        continue;
                    }
                }
                if (lex == ",")
                    if (eFunctionMode == FUNCTION_MODE.PROPERTY)
                        eFunctionMode = FUNCTION_MODE.VALUE;
                if (lexLower == "and")
                {
                    WriteFilterElement(model, opVars, root, resourceUri, ref property, ref operation, ref textVariable);
                    var clause = opVars.Peek();
                    Trap.trap((clause.Operations.Count > 1) && !clause.IsAnd);
                    if ((clause.Operations.Count > 1) && !clause.IsAnd)
                    {
                        // "and" binds before "or": the last term and those and-ed to it make one clause of the "or"
                        var andClause = new ODataStatement.Comparison(true);
                        andClause.Operations.Add(clause.Operations[clause.Operations.Count - 1]);
                        clause.Operations.RemoveAt(clause.Operations.Count - 1);
                        clause.Operations.Add(andClause);
                        opVars.Push(andClause);
                        andsInOr.Add(andClause);
                    }
                    else
                        clause.IsAnd = true;
                }
                else if (lexLower == "or")
                {
                    WriteFilterElement(model, opVars, root, resourceUri, ref property, ref operation, ref textVariable);
                    if (andsInOr.Contains(opVars.Peek()))
                        opVars.Pop();
                    var clause = opVars.Peek();
                    Trap.trap((clause.Operations.Count > 1) && clause.IsAnd);
                    if ((clause.Operations.Count > 1) && clause.IsAnd)
                    {
                        // the terms and-ed so far make one clause of the "or"
                        var andClause = new ODataStatement.Comparison(true);
                        foreach (var op in clause.Operations)
                            andClause.Operations.Add(op);
                        clause.Operations.Clear();
                        clause.Operations.Add(andClause);
                    }
                    clause.IsAnd = false;
                }
                else if ((property == null) || (eFunctionMode != FUNCTION_MODE.OFF))
                {
                    if ((eFunctionMode == FUNCTION_MODE.OFF) || (eFunctionMode == FUNCTION_MODE.FUNCTION))
                        if ((lexLower == "not") || (lexLower == "startswith"))
                            eFunctionMode = FUNCTION_MODE.FUNCTION;
                    if (eFunctionMode == FUNCTION_MODE.CLOSE)
                        eFunctionMode = FUNCTION_MODE.OFF;
                    // assume property names include '/', hence this works.
                    if (property == null)
                        property = lex;
                    else
                        property = property + " " + lex;
                }
                else if (operation == null)
                {
                    operation = lex;
                }
                else if (textVariable == null)
                    textVariable = lex;
                else
                    textVariable = textVariable + " " + lex;
            }
            return rootOpList;
        }

        /// <summary>
        /// Called for each element of the filter clause (the entire filter string is split into elements by the whitespace).
        /// We store each element in the stack of open statements (clauses) we are doing.
        /// Since we push property, operation, text rather than first encountering them, the logic is a little convoluted and
        /// thus this routine creates the chain of three elements into properly chained comparison clauses.
        /// </summary>
        /// <param name="stackWheres">All open OData &quot;where&quot; clauses.</param>
        /// <param name="root">The root of the nodes for the query.</param>
        /// <param name="resourceUri">The entity we are querying off of.</param>
        static void WriteFilterElement(IEdmModel model, Stack<ODataStatement.Comparison> stackWheres, ODataServiceNode root, string resourceUri, ref string property, ref string operation, ref string textVariable)
        {
            if (operation == null && property == null)
                return;
            var comparison = stackWheres.Peek();
            var parenF1 = property.IndexOf('(');
            var parenC1 = property.IndexOf(',');
            var parenC2 = property.LastIndexOf(')');
            if ((parenF1 != -1) && (parenC1 > parenF1) && (parenC2 > parenC1))
            {
                // this is a function name (parameters)
                var valueProperty = property.Substring(parenF1 + 1, parenC1 - parenF1 - 1).Trim();
                ODataPropertyNode123 valueNode = FindNode(root, resourceUri + "/" + valueProperty) as ODataPropertyNode123;
                textVariable = RemoveQuotes(textVariable);
                var paramS = property.Substring(parenC1 + 1, parenC2 - parenC1 - 1).Trim();
                bool varsb = paramS.StartsWith("${") && paramS.EndsWith("}");
                if (valueNode == null)
                {
                    Trap.trap();
                    paramS = RemoveQuotes(paramS);
                }
                else
                    paramS = (!varsb ? ODataUriUtils.ConvertFromUriLiteral(paramS, Microsoft.Data.OData.ODataVersion.V2, model, valueNode.Property.Type) : paramS.ToString())?.ToString();
                var func = new ODataStatement.Operation.FunctionProps(property.Substring(0, parenF1).Trim(), valueNode, paramS);
                comparison.Operations.Add(new ODataStatement.Operation(func, operation, textVariable));
            }
            else
            {
                var propNode = FindNode(root, resourceUri + "/" + property) as ODataPropertyNode123;
                // single word so...
                if (textVariable != null)
                {
                    if (propNode == null)
                    {
                        Trap.trap();
                        textVariable = RemoveQuotes(textVariable);
                    }
                    else
                        textVariable = (!textVariable.StartsWith("${") ? ODataUriUtils.ConvertFromUriLiteral(textVariable, Microsoft.Data.OData.ODataVersion.V2, model, propNode.Property.Type) : textVariable)?.ToString();
                }
                else
                    Trap.trap();	// should not get here
                comparison.Operations.Add(new ODataStatement.Operation(propNode, operation, textVariable));
            }
            property = null;
            operation = null;
            textVariable = null;
        }

        /// <summary>
        /// Removes the quotes around text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        static string RemoveQuotes(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            if ((text[0] == '\'') && (text[text.Length - 1] == '\''))
            {
                Trap.trap();
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }

        /// <summary>
        /// Finds (in the given node or any sudnode) the node for the given resource uri.
        /// </summary>
        /// <param name="root">The root of the nodes for the query.</param>
        /// <param name="resourceUri">The entity we are querying off of.</param>
        /// <returns>The node with the given resource uri</returns>
        static ODataBaseNode FindNode(ODataBaseNode root, string resourceUri)
        {
            foreach (ODataBaseNode node in root.Children)
            {
                ODataBaseNode node2;
                if (node.IsComplexType && (node.Children.Count() == 0) && !(node.Parent is ODataNavigationNode123))
                {
                    node2 = (node as ODataPropertyNodeBase).InstantiateComplexType(node) as ODataBaseNode;
                }
                else
                {
                    node2 = node;
                }
                if (node2.SelectProperty == resourceUri)
                        return node;
                var childNode = FindNode(node2, resourceUri);
                if (childNode != null)
                    return childNode;
            }
            return null;
        }

        /// <summary>
        /// State of the use of functions in the clause.
        /// </summary>
        enum FUNCTION_MODE
        {
            /// <summary>
            /// not a function clause (&quot;startswith(&quot; or &quot;not(&quot;)
            /// </summary>
            OFF,
            /// <summary>
            /// function (&quot;startswith(&quot; or &quot;not(&quot;)
            /// </summary>
            FUNCTION,
            /// <summary>
            /// the '(property' in &quot;startswith(property,'value')&quot;
            /// </summary>
            PROPERTY,
            /// <summary>
            /// the 'value)' in &quot;startswith(property,'value')&quot;
            /// </summary>
            VALUE,
            /// <summary>
            /// the first ' ' after &quot;startswith(property,'value')&quot;
            /// </summary>
            CLOSE
        };

        /// <summary>
        /// Tokenizes the query string into the component pieces.
        /// </summary>
        private class Tokenizer
        {
            private const int LONGEST_OPS = 10;

            private static readonly string[] ops = { " ", ",", "(", ")", "eq", "ne", "le", "lt", "ge", "gt", "not", "startswith", "true" };
            private readonly string select;
            private int offset;
            public Tokenizer(string select)
            {
                this.select = select.Replace('\n', ' ').Replace('\r', ' ').Trim();
                offset = 0;
            }
            public bool HasNext { get { return (offset < select.Length); } }
            public string Next
            {
                get
                {
                    var startOffset = offset;
                    while (offset < select.Length)
                    {
                        string s = (offset < select.Length - LONGEST_OPS ? select.Substring(offset, LONGEST_OPS) : select.Substring(offset));
                        string op = string.Empty;
                        // see if it starts with something special
                        foreach (string t in ops)
                            if (s.StartsWith(t) && (!char.IsLetter(t[0]) || (offset == startOffset && (s.Length == t.Length || !char.IsLetterOrDigit(s[t.Length])))))
                            {
                                op = t;
                                break;
                            }
                        if (op.Length > 0)
                        {
                            if (offset == startOffset)		// if stuff before it, leave it for next time
                                offset += op.Length;
                            break;
                        }
                        offset++;
                    }
                    var ret = select.Substring(startOffset, offset - startOffset).Trim();
                    // remove trailing spaces
                    while ((offset < select.Length) && (select[offset] == ' '))
                        offset++;
                    return ret.Trim();
                }
            }
        }
    }
}
