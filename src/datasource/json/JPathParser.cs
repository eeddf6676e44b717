/*
 * Turns a JSONPath-like string into a flat, ordered list of steps. SelectNode holds path text,
 * SelectBoolGroup holds the SelectCompare clauses of a filter, and SelectOrder and SelectLimit
 * come from the orderby(...) and limit(...) pseudo-functions. Parse first splits off one "[?(@."
 * filter and splits the rest on dots. It then walks the pieces, building path text in selectNode
 * and adding it as a SelectNode once a segment completes. A path starting with "=" becomes a
 * single SelectNode holding the whole string, and an empty path gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ikvm.extensions;
using Kailua.net.obteren.utils;

namespace ElraNo.net.obteren.arrow.datasource.json
{
    public class JPathParser
    {
        /// <summary>
        /// Common base for the step types that Parse places in its result list.
        /// </summary>
        public abstract class SelectBase
        {
            protected SelectBase()
            {
            }
        }

        /// <summary>
        /// Sort step. Node keeps the column text exactly as written, braces included, for example
        /// "{col2}".
        /// </summary>
        public class SelectOrder : SelectBase
        {
            private readonly string node;

            internal SelectOrder(string node, bool ascending)
            {
                this.node = node;
                this.Ascending = ascending;
            }

            public string Node
            {
                get { return node; }
            }

            public bool Ascending { get; }
        }

        public class SelectLimit : SelectBase
        {
            internal SelectLimit(int limitCount)
            {
                this.LimitCount = limitCount;
            }

            public int LimitCount { get; set; }
        }

        /// <summary>
        /// Path step. Its text is either the root joined to the next segment, such as "$.store", or
        /// a single segment with a leading dot, such as ".book".
        /// </summary>
        public class SelectNode : SelectBase
        {
            private readonly string node;

            internal SelectNode(string node)
            {
                this.node = node;
            }

            public string Node
            {
                get { return node; }
            }
        }

        /// <summary>
        /// A group of filter clauses joined by one operator. Operations can hold both SelectCompare
        /// clauses and a nested SelectBoolGroup.
        /// </summary>
        public class SelectBoolGroup : SelectBase
        {
            public enum BOOL_CODE
            {
                AND,
                OR
            }

            private BOOL_CODE boolCode;
            private readonly List<SelectBase> operations;

            internal SelectBoolGroup()
            {
                operations = new List<SelectBase>();
            }

            public BOOL_CODE BoolCode
            {
                get { return boolCode; }
                set { boolCode = value; }
            }

            public List<SelectBase> Operations
            {
                get { return operations; }
            }
        }

        /// <summary>
        /// One filter clause split into left side, operator and right side.
        /// </summary>
        public class SelectCompare : SelectBase
        {
            public enum OP_CODE
            {
                EQUAL,
                NOT_EQUAL,
                GREATER,
                LESS,
                GREATER_EQUAL,
                LESS_EQUAL
            }

            private readonly string nodes;
            private readonly OP_CODE opCode;
            private readonly string var;

            internal SelectCompare(string cmd)
            {
                cmd = cmd.Trim();
                // The operator is the first '=', '!', '<' or '>' together with every operator
                // character that follows it. In "price < 10", opIndex is 6 and opLast stops at 7
                // because of the space, so the operator is "<".
                int opIndex = cmd.IndexOfAny(new[] {'=', '!', '<', '>'});
                int opLast = opIndex + 1;
                while (opLast < cmd.Length && "=!<>".IndexOf(cmd[opLast]) >= 0)
                    opLast++;
                if (opIndex == -1 || opLast == 0)
                {
                    // When there is no operator, nodes and var stay null and opCode keeps its
                    // default, EQUAL.
                    Trap.trap();
                }
                else
                {
                    nodes = cmd.Substring(0, opIndex).Trim();
                    var = cmd.Substring(opLast).Trim();

                    // One pair of surrounding single quotes is removed, so "name != 'abc'" gives
                    // the Variable abc.
                    if (var.StartsWith("'") && var.EndsWith("'"))
                        var = var.Substring(1, var.Length - 2);

                    string opNode = cmd.Substring(opIndex, opLast - opIndex);

                    // An operator run with no case here, such as "==", leaves opCode at its
                    // default, EQUAL.
                    switch (opNode)
                    {
                        case "=":
                            opCode = OP_CODE.EQUAL;
                            break;

                        case "!=":
                            opCode = OP_CODE.NOT_EQUAL;
                            break;

                        case "<":
                            opCode = OP_CODE.LESS;
                            break;

                        case ">":
                            opCode = OP_CODE.GREATER;
                            break;

                        case "<=":
                            opCode = OP_CODE.LESS_EQUAL;
                            break;

                        case ">=":
                            opCode = OP_CODE.GREATER_EQUAL;
                            break;
                    }
                }
            }

            public string Node
            {
                get { return nodes; }
            }

            public OP_CODE Operation
            {
                get { return opCode; }
            }

            public string Variable
            {
                get { return var; }
            }
        }

        public static List<SelectBase> Parse(string jpath)
        {
            // Only a string with exactly one "[?(@." marker is split. With no marker or several,
            // the whole path goes through the dot split below.
            string[] parts0 = jpath.Split(new[] {"[?(@."}, StringSplitOptions.None);
            string boolPart0 = jpath;
            string boolPart = null;
            string[] extendPart = null;
            if (parts0.Length == 2)
            {
                boolPart0 = parts0[0];
                // Restores the marker and keeps the text up to the first "]". For
                // "$.store.book[?(@.price < 10)].title" this gives "[?(@.price < 10)]".
                boolPart = "[?(@." + parts0[1].Substring(0, parts0[1].IndexOf("]") + 1);
                // Text after that "]" is split on dots and appended after the filter, so ".title"
                // adds the segment "title".
                if (parts0[1].IndexOf("]") + 1 < parts0[1].Length)
                    extendPart = parts0[1].Substring(parts0[1].IndexOf("]") + 1).Split(new[] {'.'},
                        StringSplitOptions.RemoveEmptyEntries);
            }

            // Empty entries are dropped, so "$..a" yields the segments "$" and "a".
            string[] parts = boolPart0.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
            List<string> partsList = new List<string>();
            partsList.AddRange(parts);
            if (!string.IsNullOrEmpty(boolPart))
                partsList.Add(boolPart);
            if (extendPart != null && extendPart.Length > 0)
            {
                partsList.AddRange(extendPart);
            }

            List<SelectBase> rootColl = new List<SelectBase>();
            if (string.IsNullOrEmpty(jpath))
            {
                // nothing                                                                     
            }
            else if (jpath.StartsWith("="))
            {
                // The whole string becomes one node and the segments are not used.
                rootColl.Add(new SelectNode(jpath));
            }
            else
            {
                List<string> tstList = new List<string>();

                for (int i = 0; i < partsList.Count; i++)
                {
                    int iVarStart = partsList[i].IndexOf(@"${");
                    int iVarEnd = (i == partsList.Count - 1) ? -1 : partsList[i + 1].IndexOf(@"}");
                    int iBracketStart = partsList[i].IndexOf("[");
                    int iBracketEnd = (i == partsList.Count - 1) ? -1 : partsList[i + 1].IndexOf(@"]");
                    // Every segment goes into tstList unchanged. The only exception is the throw,
                    // which fires when "${" or "[" sits at index 1 and the next segment has no
                    // closing "}" or "]". For the last segment the lookahead is -1, so only the
                    // position test counts.
                    if (iVarStart == -1 && (iBracketStart == -1 || partsList[i].EndsWith("[*]")))
                    {
                        tstList.Add(partsList[i]);
                    }
                    else if (iVarStart == 1 && iVarEnd == -1 || 
                        (iBracketStart == 1 && iBracketEnd == -1))
                    {
                        throw new Exception("Cannot have a variable with no closing braces: " + partsList[i]);
                    }
                    else
                    {
                        string val = "";
                        val = partsList[i];
                        tstList.Add(val);
                    }
                }

                string selectNode = "";


                foreach (string casen in tstList)
                {
                    // ParseFunctions runs first. For orderby or limit it adds its step and resets
                    // selectNode to "".
                    selectNode = ParseFunctions(casen, rootColl, selectNode);

                    if (casen.Contains("[") && casen.Contains("]") && !casen.Contains("[*]"))
                    {
                        int opIndex = casen.IndexOf("[");
                        int closeIndex = casen.IndexOf("]");
                        string casePart = casen.Substring(0, opIndex);
                        string boolPart1 = casen.Substring(opIndex + 1, closeIndex - opIndex - 1);
                        string lacking = Regex.Replace(boolPart1, @"\s+", "");
                        // Strips the "?(" and ")" wrapper, so "?(@.price < 10)" becomes "@.price <
                        // 10".
                        if (boolPart1.StartsWith("?("))
                            boolPart1 = boolPart1.Substring(2);
                        if (boolPart1.EndsWith(")"))
                            boolPart1 = boolPart1.Substring(0, boolPart1.Length - 1);
                        if (!string.IsNullOrEmpty(selectNode))
                        {
                            // Pending path text comes before the filter. For example, "$" followed
                            // by "book[?(price<10)]" adds "$.book[*]".
                            selectNode = selectNode + "." + casePart + "[*]";
                            rootColl.Add(new SelectNode(selectNode));
                        }

                        {
                            // For the clauses "@.price < 10 && @.qty > 2 || @.x = 1", this loop
                            // records the operator that follows each clause, giving ['&', '|'].
                            // The last clause has no operator after it.
                            var range = boolPart1.Split(new[] { @"&&", "||" }, StringSplitOptions.None);
                            var boolList = new List<char>();
                            int iIndex = 0;
                            for (int ir = 0; ir < range.Length; ir++)
                            {
                                var boolran = range[ir];
                                iIndex += boolran.Length;
                                if (iIndex < boolPart1.Length && !boolPart1.charAt(iIndex).Equals(' '))
                                    boolList.Add(boolPart1.charAt(iIndex));
                                iIndex += 2;
                            }

                            char lastChar = '!';
                            SelectBoolGroup.BOOL_CODE lastBoolCode = SelectBoolGroup.BOOL_CODE.AND;
                            SelectBoolGroup lastBoolGroup = new SelectBoolGroup {BoolCode = lastBoolCode};

                            for (int iOp = 0; iOp < range.Length; iOp++)
                            {
                                string rangeClause = range[iOp];
                                rangeClause = rangeClause.Trim();
                                // A new group starts whenever the operator after a clause differs
                                // from the one before. It becomes a root entry if the current
                                // group is empty, and is nested inside the current group
                                // otherwise. The example above gives AND{price < 10, OR{qty > 2, x
                                // = 1}}.
                                if (iOp < boolList.Count && lastChar != boolList[iOp])
                                {
                                    lastChar = boolList[iOp];
                                    switch (boolList[iOp])
                                    {
                                        case '|':
                                            lastBoolCode = SelectBoolGroup.BOOL_CODE.OR;
                                            break;
                                        default:
                                            lastBoolCode = SelectBoolGroup.BOOL_CODE.AND;
                                            break;
                                    }

                                    SelectBoolGroup nextGroup = new SelectBoolGroup {BoolCode = lastBoolCode};
                                    if (lastBoolGroup.Operations.Count > 0)
                                    {
                                        lastBoolGroup.Operations.Add(nextGroup);
                                        lastBoolGroup = nextGroup;
                                    }
                                    else
                                    {
                                        lastBoolGroup = nextGroup;
                                        rootColl.Add(lastBoolGroup);
                                    }
                                }

                                // When no group has been placed in the list yet, as with a single
                                // clause that has no operator, the default AND group is added. The
                                // check covers every entry in the list.
                                if (!rootColl.Any(sel => sel.getClass().Equals(new SelectBoolGroup().getClass())))
                                    rootColl.Add(lastBoolGroup);
                                if (rangeClause.startsWith("@."))
                                    rangeClause = rangeClause.Substring(2);
                                lastBoolGroup.Operations.Add(new SelectCompare(rangeClause));
                            }
                        }

                        // Clears the pending path so segments after the filter start fresh.
                        selectNode = "";
                    }
                    else
                    {
                        // A segment beginning with "$" is appended without a dot; any other
                        // segment gets a leading dot. So "$" followed by "store" becomes
                        // "$.store".
                        if (!casen.StartsWith("$"))
                            selectNode = selectNode + "." + casen;
                        else selectNode += casen;
                    }

                    // some functions (orderby) are not real function sin the JPath.
                    if (!string.IsNullOrEmpty(selectNode) && !selectNode.Equals("$") &&
                        !selectNode.ToLower().StartsWith(".orderby") &&
                        !selectNode.ToLower().StartsWith(".limit"))
                    {
                        // A lone "$" is held back so it joins the next segment. Function text,
                        // such as ".orderby(...)", is also held back and never becomes a node.
                        rootColl.Add(new SelectNode(selectNode));
                        selectNode = "";
                    }
                }

                // Covers a path such as "$", where nothing was added, by adding the pending text
                // as a single node.
                if (rootColl.Count == 0)
                    rootColl.Add(new SelectNode(selectNode));
            }

            return rootColl;
        }

        private static string ParseFunctions(string part, List<SelectBase> rootColl, string selectNode)
        {
            if (part.StartsWith("orderby("))
                selectNode = ParseOrderBy(part, rootColl, selectNode);
            if (part.StartsWith("limit("))
                selectNode = ParseLimit(part, rootColl, selectNode);
            return selectNode;
        }

        // limit(100)
        private static string ParseLimit(string part, List<SelectBase> rootColl, string selectNode)
        {
            string[] values = GetFunctionParameters(part);
            if (values.Length > 0)
            {
                // int.Parse throws when the count is not an integer.
                int limitCount = int.Parse(values[0]);
                var sel = new SelectLimit(limitCount);
                rootColl.Add(sel);
            }

            return "";
        }

        // orderby({col2}, 0)
        private static string ParseOrderBy(string part, List<SelectBase> rootColl, string selectNode)
        {
            string[] values = GetFunctionParameters(part);
            if (values.Length > 1) {
                // "{col2}", 0);
                string ascendingCode = values.Last().Trim();
                string orderByColumn = values.First().Trim();

                bool ascending = true;
                try
                {
                    // "1" means ascending and any other integer means descending. A value that is
                    // not an integer leaves the default, true.
                    ascending = (int.Parse(ascendingCode) == 1);
                }
                catch
                {
                }

                SelectOrder sel = new SelectOrder(orderByColumn, ascending);
                rootColl.Add(sel);
            }

            return "";
        }

        private static string[] GetFunctionParameters(string part)
        {
            int openIndex = part.IndexOf("(");

            int closeIndex = part.IndexOf(")");
            // Takes the text between the first "(" and the first ")" and splits it on commas
            // without trimming.
            string parms = part.Substring(openIndex + 1, closeIndex - openIndex - 1);
            string[] values = parms.Split(',');
            return values;
        }
    }
}
