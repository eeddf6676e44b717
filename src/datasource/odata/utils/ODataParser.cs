/*
 * Turns an OData request URI into an ODataStatement for the given EDM model. The path before '?'
 * names the entity set, and the query's $select, $orderby and $filter options become two property
 * lists and a tree of comparisons. Every name is resolved by FindNode, a depth-first search of a
 * node tree built from the model. ParseFilter takes tokens from the nested Tokenizer and keeps a
 * stack of Comparison groups: parens open and close groups, and and/or set or restructure a
 * group's IsAnd. WriteFilterElement turns each collected property, operator and value into an
 * Operation in the group on top of the stack.
 */
using Microsoft.Data.Edm;
using Microsoft.Data.OData;
using Microsoft.Data.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.odata.utils {
    public class ODataParser {
        /// <summary>
        /// A fresh node tree is built on every call, and the text after the first '?' is split on
        /// '&amp;' with empty pieces dropped. For "Products?$select=Name,Price&amp;$orderby=Name",
        /// resourceUri is "Products" and the property lookups are "Products/Name", "Products/Price"
        /// and "Products/Name".
        /// </summary>
        public static ODataStatement Parse(IEdmModel model, String uri) {
            ODataServiceNode root = new ODataServiceNode(null, model);
            int offset = uri.IndexOf('?');
            String resourceUri = offset == -1 ? uri : uri.Substring(0, offset);
            // baseNode is null when the path matches no node or the match is not an entity set.
            ODataEntitySetNode baseNode = FindNode(root, resourceUri) as ODataEntitySetNode;
            uri = offset == -1 ? "" : uri.Substring(offset + 1);

            String[] elems = uri.Split(new [] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            List<ODataPropertyNode> select = new List<ODataPropertyNode>();
            // Only the first $select= option counts, and 8 is the length of "$select=". A name
            // that resolves to no property node is left out, so select can be shorter than the
            // option's list.
            String strSelect = elems.FirstOrDefault(str => str.StartsWith("$select="));
            if(!String.IsNullOrEmpty(strSelect)) {
                strSelect = strSelect.Substring(8);
                String[] selects = strSelect.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach(String prop in selects) {
                    ODataPropertyNode node = FindNode(root, resourceUri + '/' + prop) as ODataPropertyNode;
                    if(node != null) {
                        select.Add(node);
                    } else {
                        Kailua.net.obteren.utils.Trap.trap();
                    }
                }
            }

            List<ODataPropertyNode> orderby = new List<ODataPropertyNode>();
            // As with $select, only the first option is used, and 9 skips "$orderby=". Each
            // comma-separated item is looked up whole as a property path.
            String strOrderby = elems.FirstOrDefault(str => str.StartsWith("$orderby="));
            if(!String.IsNullOrEmpty(strOrderby)) {
                strOrderby = strOrderby.Substring(9);
                String[] orderbys = strOrderby.Split(new [] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach(String prop in orderbys) {
                    ODataPropertyNode node = FindNode(root, resourceUri + '/' + prop) as ODataPropertyNode;
                    if(node != null) {
                        orderby.Add(node);
                    } else {
                        Kailua.net.obteren.utils.Trap.trap();
                    }
                }
            }

            // The option keeps its "$filter=" prefix, which ParseFilter strips. Without the
            // option, filter is null and the result is a group with no operations.
            String filter = elems.FirstOrDefault(str => str.StartsWith("$filter="));
            ODataStatement.Comparison whereOp = ParseFilter(model, root, resourceUri, filter);

            return new ODataStatement(baseNode, select, orderby, whereOp);
        }

        /// <summary>
        /// Builds the comparison tree for one $filter option and returns its root group, created
        /// with IsAnd true. For "a eq 1 or b eq 2 and c eq 3", the root ends up holding one
        /// or-group: [a eq 1, and-group [b eq 2, c eq 3]].
        /// </summary>
        private static ODataStatement.Comparison ParseFilter(IEdmModel model, ODataServiceNode root, String resourceUri, String filter) {
            if(String.IsNullOrEmpty(filter))
                return new ODataStatement.Comparison(true);

            ODataStatement.Comparison whereOp = new ODataStatement.Comparison(true);
            Stack<ODataStatement.Comparison> stackWheres = new Stack<ODataStatement.Comparison>();
            stackWheres.Push(whereOp);
            filter = filter.Substring(8);

            // if there are no parens, add them.
            if(!filter.StartsWith("(") || !filter.EndsWith(")")) {
                // A term is only written when a ")", "and" or "or" follows it, so the wrapping
                // gives the last term a closing paren. "(a eq 1) and (b eq 2)" already starts and
                // ends with a paren and is left as it is.
                filter = '(' + filter + ')';
            }

            Tokenizer tokenizer = new Tokenizer(filter);
            String property = null;
            String operation = null;
            String textVariable = null;
            // functionLevel counts parens opened inside a function call. Those parens stay in the
            // property text instead of opening groups.
            int functionLevel = 0;
            // function goes to FUNCTION after "not" or "startswith", to PROPERTY at the call's
            // "(", and to VALUE at its ",". At the matching ")" it becomes CLOSE and at once OFF
            // again. Until then every token, parens and comma included, is appended to property.
            // So "startswith(categoryName,'Meat/Poultry') eq true" gives property "startswith (
            // categoryName , 'Meat/Poultry' )", operation "eq" and textVariable "true".
            FUNCTION_MODE function = FUNCTION_MODE.OFF;
            HashSet<ODataStatement.Comparison> andsInOr = new HashSet<ODataStatement.Comparison>(); // opened by an "and" after an "or", closed by the next "or" or ")"

            // Outside a function, once property is set, the next token becomes operation and each
            // later token is added to textVariable after a single space. For "name eq 'New York'",
            // the tokens "'New" and "York'" give "'New York'".
            while(tokenizer.HasNext) {
                String next = tokenizer.Next;
                String nextLower = next.ToLower();
                if(next == "(") {
                    // Inside a function a "(" opens no group. It falls through to the code below,
                    // is appended to property, and WriteFilterElement looks for it there.
                    if(function == FUNCTION_MODE.FUNCTION || functionLevel > 0) {
                        ++functionLevel; // "$filter=startswith(categoryName,'Meat/Poultry')" is startswith (categoryName,'Meat/Poultry')
                        if(function == FUNCTION_MODE.FUNCTION)
                            function = FUNCTION_MODE.PROPERTY;
                    } else {
                        // The new group is added to the current group and pushed as well, so the
                        // terms that follow land in it.
                        ODataStatement.Comparison where = new ODataStatement.Comparison(true);
                        stackWheres.Peek().Operations.Add(where);
                        stackWheres.Push(where);
                        continue; // propety and operation may be set; if so wait until final paren.
                    }
                }
                if(next == ")") {
                    if(functionLevel > 0) {
                        --functionLevel; // "$filter=startswith(categoryName,'Meat/Poultry'); a function paren
                        if(function == FUNCTION_MODE.VALUE)
                            function = FUNCTION_MODE.CLOSE;
                    } else {
                        // At a group's closing paren the pending term is written first. An
                        // and-group opened inside an or is popped before the group itself, so the
                        // next pop takes the group this paren closes.
                        WriteFilterElement(model, stackWheres, root, resourceUri, ref property, ref operation, ref textVariable);
                        if(andsInOr.Contains(stackWheres.Peek()))
                            stackWheres.Pop();
                        ODataStatement.Comparison where = stackWheres.Pop();
                        // A group with fewer than two operations is collapsed. A single operation
                        // takes the group's place in its parent, and an empty group is dropped. A
                        // group with no parent left on the stack is kept.
                        if(where.Operations.Count < 2 && stackWheres.Count > 0) {
                            ODataStatement.Comparison parent = stackWheres.Peek();
                            parent.Operations.Remove(where);
                            if(where.Operations.Count == 1)
                                parent.Operations.Add(where.Operations[0]);
                            else {
                                Kailua.net.obteren.utils.Trap.trap();
                            }
                        }
                        continue; // property and operation may be set; if so wait until final paren.
                    }
                }
                // note: single quotes may be in non-literal text (xxx -gt '5'), the tokenizer removes all spaces around them. "$filter=startswith(categoryName,'Meat/Poultry')".
                // all the quotes are in non-literal text; '$filter=substringof('5'%20eq%20ProductID,QuantityPerUnit)' requires the quotes stay with the '5'.
                if(next == "," && (function == FUNCTION_MODE.PROPERTY || function == FUNCTION_MODE.VALUE)) {
                    // Inside a call, a comma starts the second argument. The comma is still
                    // appended to property below.
                    function = FUNCTION_MODE.VALUE;
                }
                // The pending term is written first, so it joins the current group before that
                // group's and/or state changes.
                if(nextLower == "and") {
                    WriteFilterElement(model, stackWheres, root, resourceUri, ref property, ref operation, ref textVariable);
                    ODataStatement.Comparison where = stackWheres.Peek();
                    Kailua.net.obteren.utils.Trap.trap(where.Operations.Count > 1 && !where.IsAnd);
                    // In "a eq 1 or b eq 2 and c eq 3", the group holds [a eq 1, b eq 2] with
                    // IsAnd false. b eq 2 moves into a new and-group, which takes its place, is
                    // pushed to receive c eq 3, and is recorded in andsInOr. A group with one
                    // operation, or one that is already an and, simply becomes an and.
                    if(where.Operations.Count > 1 && !where.IsAnd) {
                        // "and" binds before "or": the last term and those and-ed to it make one clause of the "or"
                        ODataStatement.Comparison andWhere = new ODataStatement.Comparison(true);
                        andWhere.Operations.Add(where.Operations[where.Operations.Count - 1]);
                        where.Operations.RemoveAt(where.Operations.Count - 1);
                        where.Operations.Add(andWhere);
                        stackWheres.Push(andWhere);
                        andsInOr.Add(andWhere);
                    } else
                        where.IsAnd = true;
                } else if(nextLower == "or") {
                    WriteFilterElement(model, stackWheres, root, resourceUri, ref property, ref operation, ref textVariable);
                    // An "or" ends an and-group that was opened inside an or, so the or applies to
                    // the enclosing group.
                    if(andsInOr.Contains(stackWheres.Peek()))
                        stackWheres.Pop();
                    ODataStatement.Comparison where = stackWheres.Peek();
                    Kailua.net.obteren.utils.Trap.trap(where.Operations.Count > 1 && where.IsAnd);
                    // In "a and b or c", the group [a, b] has IsAnd true. Its operations move into
                    // one and-group, so the group itself can become an or of that clause and what
                    // follows.
                    if(where.Operations.Count > 1 && where.IsAnd) {
                        // the terms and-ed so far make one clause of the "or"
                        ODataStatement.Comparison andWhere = new ODataStatement.Comparison(true);
                        foreach(ODataStatement.OperationBase op in where.Operations)
                            andWhere.Operations.Add(op);
                        where.Operations.Clear();
                        where.Operations.Add(andWhere);
                    }
                    where.IsAnd = false;
                } else if(property == null || function != FUNCTION_MODE.OFF) {
                    // Only outside a call, or right after "not", can "not" or "startswith" start
                    // function mode.
                    if(function == FUNCTION_MODE.OFF || function == FUNCTION_MODE.FUNCTION) {
                        if(nextLower == "not" || nextLower == "startswith") // "$filter=not startswith(categoryName,'Meat/Poultry')" or "$filter=startswith(categoryName,'Meat/Poultry')".
                            function = FUNCTION_MODE.FUNCTION;
                    }
                    if(function == FUNCTION_MODE.CLOSE)
                        function = FUNCTION_MODE.OFF;
                    if(property == null)
                        property = next;
                    else
                        property += ' ' + next;
                } else if(operation == null)
                    operation = next;
                else if(textVariable == null)
                    textVariable = next;
                else
                    textVariable += ' ' + next;
            }

            // whereOp is the outermost group. The group for the whole filter sits under it, or has
            // been collapsed into it if it held a single operation.
            return whereOp;
        }

        private enum FUNCTION_MODE { OFF, FUNCTION, PROPERTY, VALUE, CLOSE };

        /// <summary>
        /// Turns the collected property, operation and textVariable into one Operation in the top
        /// group, then clears all three. With no operation it returns at once and leaves property
        /// as it is.
        /// </summary>
        private static void WriteFilterElement(IEdmModel model, Stack<ODataStatement.Comparison> stackWheres, ODataServiceNode root, String resourceUri, ref String property, ref String operation, ref String textVariable) {
            if(operation == null)
                return; // end paren of a filter function.
            ODataStatement.Comparison where = stackWheres.Peek();
            int offset = property.IndexOf('(');
            int comma = property.IndexOf(',');
            int offsetLast = property.LastIndexOf(')');
            // Function form: property has a '(', a ',' after it and a ')' after that. In
            // "startswith ( categoryName , 'Meat/Poultry' )", the text before '(' is the function
            // name. The text between '(' and ',' is looked up as the property, and the text
            // between ',' and the last ')' is the argument.
            if(offset != -1 && comma > offset && offsetLast > comma) {
                String funcName = property.Substring(offset + 1, comma - offset - 1).Trim();
                ODataPropertyNode node = FindNode(root, resourceUri + '/' + funcName) as ODataPropertyNode;
                // The value that the call result is compared with, such as "true", loses one pair
                // of surrounding single quotes.
                textVariable = RemoveQuotes(textVariable);
                String funcOp = property.Substring(comma + 1, offsetLast - comma - 1).Trim();
                // parameters of $<text> (settable in subreports) should not have quotes around them.
                bool IsPanReference = funcOp.StartsWith("${") && funcOp.EndsWith("}");
                // With no property node there is no type to convert to, so the argument only loses
                // its quotes.
                if(node == null) {
                    Kailua.net.obteren.utils.Trap.trap();
                    funcOp = RemoveQuotes(funcOp);
                } else {
                    Object obj = funcOp.ToString();
                    // The argument is read as an OData V2 URI literal of the property's type, so
                    // "'Meat/Poultry'" for a string property gives Meat/Poultry. A "${...}"
                    // argument is kept as written.
                    if(!IsPanReference)
                        obj = ODataUriUtils.ConvertFromUriLiteral(funcOp, ODataVersion.V2, model, node.Property.Type);
                    funcOp = obj == null ? null : obj.ToString();
                }

                // assume the first one is the property (not a string).
                ODataStatement.Operation.FunctionProps values = new ODataStatement.Operation.FunctionProps(property.Substring(0, offset).Trim(), node, funcOp);
                where.Operations.Add(new ODataStatement.Operation(values, operation, textVariable));
            } else {
                // Plain form: the whole property text is the name under the entity set's path. A
                // value is converted to that property's type unless it starts with "${".
                ODataPropertyNode node = FindNode(root, resourceUri + '/' + property) as ODataPropertyNode;
                if(textVariable != null) {
                    if(node == null) {
                        Kailua.net.obteren.utils.Trap.trap();
                        textVariable = RemoveQuotes(textVariable);
                    } else {
                        Object obj = null;
                        if(!textVariable.StartsWith("${")) // parameters of $<text> (settable in subreports) should not have quotes around them.
                            obj = ODataUriUtils.ConvertFromUriLiteral(textVariable, ODataVersion.V2, model, node.Property.Type);
                        else
                            obj = textVariable;
                        textVariable = obj == null ? null : obj.ToString();
                    }
                } else {
                    Kailua.net.obteren.utils.Trap.trap();
                }
                where.Operations.Add(new ODataStatement.Operation(node, operation, textVariable));
            }
            // Clearing all three lets the next tokens start a new term.
            property = operation = textVariable = null;
        }

        /// <summary>
        /// Splits filter text into tokens. Each OPS entry found in the text is a token of its own,
        /// the text between entries is another, and a token never contains a space.
        /// </summary>
        private class Tokenizer {

            /// <summary>
            /// Entries are tried in this order and the first match wins. Because " " is an entry,
            /// words are split at spaces.
            /// </summary>
            private static readonly String[] OPS = { " ", ",", "(", ")", "eq", "ne", "le", "lt", "ge", "gt", "not", "startswith", "true" };
            /// <summary>
            /// The length of "startswith", the longest entry, so a window this wide can test every
            /// entry.
            /// </summary>
            private const int LONGEST_OPS = 10;

            private readonly String select;
            private int offset;
            public Tokenizer(String select) {
                // Line breaks become spaces and the ends are trimmed, so HasNext turns false right
                // after the last token.
                this.select = select.Replace('\n', ' ').Replace('\r', ' ').Trim();
                this.offset = 0;
            }

            public Boolean HasNext {
                get { return offset < select.Length; }
            }

            // gets the next non-spaces string of letters/numbers or an operator.
            public String Next {
                get {
                    int offsetStart = offset;
                    while(offset < select.Length) {
                        String nextO = offset < select.Length - LONGEST_OPS ? select.Substring(offset, LONGEST_OPS) : select.Substring(offset);
                        // stop when we hit an operator.
                        String opFound = String.Empty;
                        foreach(String op in OPS) {
                            // A word entry counts only when it stands alone. In "tone eq 5" the
                            // "ne" inside "tone" is skipped because a letter comes before it, and
                            // a word entry right after a single quote is skipped too.
                            if(nextO.StartsWith(op)) {
                                // word operators count only when they stand alone, not inside a name or literal.
                                if(Char.IsLetter(op[0]) && ((offset > 0 && (Char.IsLetterOrDigit(select[offset - 1]) || select[offset - 1] == '\'')) || (offset + op.Length < select.Length && Char.IsLetterOrDigit(select[offset + op.Length]))))
                                    continue;
                                opFound = op;
                                break;
                            }
                        }
                        // A match at the token's first character is the token itself. A match
                        // further on ends the text token just before it and leaves the operator
                        // for the next call.
                        if(opFound.Length > 0) {
                            if(offset != offsetStart) // if someone searchs for something like "titleof Director", we have non-operator text before the operator ("titleof").
                                break;
                            offset += opFound.Length;
                            break;
                        }
                        ++offset;
                    }
                    String ret = select.Substring(offsetStart, offset - offsetStart).Trim();
                    while(offset < select.Length && select[offset] == ' ')
                        ++offset; // remove all the spaces, so the HasNext works (and whether there are spaces after an operator, like "," or "eq", does not matter).
                    return ret.Trim();
                }
            }
        }

        /// <summary>
        /// Strips one pair of single quotes, only when the text both starts and ends with one. Null
        /// and empty text come back unchanged.
        /// </summary>
        private static String RemoveQuotes(String text) {
            if(String.IsNullOrEmpty(text))
                return text;
            if(text[0] == '\'' && text[text.Length - 1] == '\'') {
                Kailua.net.obteren.utils.Trap.trap();
                return text.Substring(1, text.Length - 2);
            }
            return text;
        }

        /// <summary>
        /// Depth-first search for the first node whose SelectProperty equals resourceUri exactly;
        /// returns null if there is none. An unexpanded navigation node (no children, and a parent
        /// that is not a navigation node) is replaced by the node InstantiateComplexType builds,
        /// both for the comparison and for the descent. The original child is still what gets
        /// returned.
        /// </summary>
        private static ODataBaseNode FindNode(ODataBaseNode root, String resourceUri) {
            foreach(ODataBaseNode child in root.Children) {
                // quote from 2.4.1.6 of protocol spec (http://www.odata.org/developers/protocols/json-format/verbose): If expanded, the __deferred JSON object MUST be a complex type instance that represents the content. ... The combination of having neither a next link nor content is reserved for future use. A service encountering such a situation MAY respond with an empty content as if "$expand" had not been used at all.
                ODataBaseNode childTyped;
                if(child is ODataNavigationNode && child.Children.Count() == 0 && !(child.Parent is ODataNavigationNode))
                    childTyped = ((ODataNavigationNode)child).InstantiateComplexType(child) as ODataBaseNode;
                else
                    childTyped = child;
                if(childTyped.SelectProperty == resourceUri)
                    return child;
                ODataBaseNode found = FindNode(childTyped, resourceUri);
                if(found != null)
                    return found;
            }
            return null;
        }
    }
}
