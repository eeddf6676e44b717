/*
 * Turns the text of a SQL SELECT into a SqlStatement. A nested Tokenizer walks the text once,
 * yielding names, operators, quoted sections and ${...} placeholders as separate tokens. Parse
 * consumes them in one pass, switching among column, FROM, WHERE and ORDER BY modes and holding
 * partly built joins, comparisons and sort keys in locals. WriteFromElement and WriteWhereElement
 * move a finished join or comparison into the statement and clear those locals through ref
 * parameters, and a final switch flushes whatever the last mode still holds. Text that does not
 * begin with "select" and whitespace yields an empty statement rather than an exception.
 */
using System;
using System.Collections.Generic;
using Kailua.net.obteren.utils;
using net.obteren.utils.ado;

namespace ElraNo.net.obteren.arrow.datasource.ado.sql
    {
    /// <summary>
    /// This is the class that actually parses the text of the select statement and throws up if it is not valid.
    /// </summary>
    class SqlParser
        {
        /// <summary>
        /// Matched by index against funcValue: a lowercased token equal to funcText[i] selects
        /// funcValue[i], so both arrays must keep the same order and length.
        /// </summary>
        static readonly string[] funcText = new string[] { "avg", "count", "max", "min", "sum" };
        static readonly SelectColumn.FUNCTION[] funcValue = new SelectColumn.FUNCTION[]
            {
            SelectColumn.FUNCTION.AVG,
            SelectColumn.FUNCTION.COUNT,
            SelectColumn.FUNCTION.MAX,
            SelectColumn.FUNCTION.MIN,
            SelectColumn.FUNCTION.SUM
            };

        /// <summary>
        /// This class takes a valid sql select statement and tokenizes it (splits it into tokens or statement parts).
        /// Throws up if it finds anything unexpected.
        /// </summary>
        class Tokenizer
            {
// ReSharper disable InconsistentNaming
            private const int LONGEST_OPS = 2;    // set to the length of the longest op below
// ReSharper restore InconsistentNaming
            static readonly string[] ops = new[]
                {" ", ",", "(", ")", "=", "!=", "<>", "<=", "<", ">=", ">"};
            /// <summary>
            /// Inside a quoted section, a closing character that begins one of these sequences is
            /// treated as an escape instead of ending the section, so 'it''s' stays one token.
            /// </summary>
            static readonly string[] escapes = new[]
                {
                "''"
                };
            /// <summary>
            /// Parallel with ignEnd: an opening character at ignStart[i] is closed by ignEnd[i],
            /// and everything between, spaces and operators included, stays in the current token.
            /// </summary>
            static readonly char[] ignStart = new[] {'[', '\'', '`'};
            static readonly char[] ignEnd = new[] {']', '\'', '`'};
            /// <summary>
            /// The statement with line breaks turned into spaces and outer whitespace trimmed;
            /// offset is the read position in it and only ever moves forward.
            /// </summary>
            readonly string select;
            int offset;

            /// <summary>
            /// Create a tokenixer from a select statement.
            /// </summary>
            /// <param name="select">A select statement.</param>
            public Tokenizer(string select)
                {
                // Line breaks become spaces so they separate tokens like any space, and trimming
                // keeps HasNext from reporting a token made only of trailing whitespace.
                this.select = select.Replace('\n', ' ').Replace('\r', ' ').Trim();
                offset = 0;
                }

            /// <summary>
            /// True if there are more tokens, false if we are at the end of the select.
            /// </summary>
            public bool HasNext
                {
                get
                    {
                    return offset < select.Length;
                    }
                }

            /// <summary>
            /// Return the next token.
            /// </summary>
            public string Next
                {
                get
                    {
                    // Scans from offset until the token ends, then returns the trimmed text
                    // between startOffset and the stop point. Example: "a.b, c" yields "a.b"
                    // (stopping before the comma), then "," (an operator at the token start is
                    // taken whole), then "c".
                    int startOffset = offset;
                    // Holds the closing character while inside a quoted or bracketed section, and
                    // '\0' otherwise.
                    char ignEnd = '\0';
                    while (offset < select.Length)
                        {
                        // A look-ahead of at most LONGEST_OPS characters so two-character
                        // operators are recognised; near the end it is whatever remains, e.g. a
                        // single character at the last position.
                        String curr = offset < select.Length - LONGEST_OPS ? select.Substring(offset, LONGEST_OPS) : select.Substring(offset);
                        if (ignEnd != '\0')
                            {
                            //still in ignored section - we've only got out when we hit the end of section character.
                            if (ignEnd == select[offset])
                                {
                                // found stays true unless the closing character starts an escape;
                                // an escape consumes its extra characters and leaves the section
                                // open.
                                bool found = true;
                                foreach (string escape in escapes)
                                    {
                                    if (!curr.StartsWith(escape))
                                        continue;
                                    Trap.trap();
                                    found = false;
                                    offset += escape.Length - 1;
                                    break;
                                    }
                                if (found)
                                    ignEnd = '\0';
                                else
                                    Trap.trap();
                                }
                            // Every character inside a quoted section, the closing one included,
                            // becomes part of the token.
                            offset++;
                            continue;
                            }
                        //if we're at the beginning of one or our start chars, note the matching stop char and ignore till found
                        bool start = false;
                        // The opening character stays in the token text; the matching closing
                        // character is taken from ignEnd at the same index.
                        for (int i = 0; i < Tokenizer.ignStart.Length; i++)
                            {
                            char begin = Tokenizer.ignStart[i];
                            if (begin != select[offset])
                                continue;
                            ignEnd = ignEnd = Tokenizer.ignEnd[i];
                            start = true;
                            offset++;
                            break;
                            }
                        if (start)
                            continue;

                        //if we're at the beginning of a replaceable, get the rest but abbreviate
                        if (curr.StartsWith("${"))
                            {
                            // A placeholder met after other characters ends the current token
                            // there, so the placeholder comes back as its own token on the next
                            // call.
                            if (offset > startOffset)
                                {
                                Trap.trap();
                                break;
                                }
                            // Consumes through the closing brace; an unclosed placeholder runs to
                            // the end of the statement.
                            while (offset < select.Length && select[offset] != '}')
                                offset++;
                            if (offset < select.Length && select[offset] == '}')
                                offset++;
                            break;
                            }

                        // ops is searched in order, so "<>" and "<=" are tested before "<", and
                        // ">=" before ">", letting the two-character form win.
                        string foundOp = string.Empty;
                        //special chars - stop at each
                        foreach (string op in ops)
                            {
                            if (!curr.StartsWith(op))
                                continue;
                            foundOp = op;
                            break;
                            }

                        // An operator at the token start is returned as the token itself; an
                        // operator after other characters only ends the token, leaving the
                        // operator for the next call.
                        if (foundOp.Length > 0)
                            {
                            if (offset == startOffset)
                                offset += foundOp.Length;
                            break;
                            }
                        offset++;
                        }
                    string t = select.Substring(startOffset, offset - startOffset).Trim();
                    // Skipping trailing spaces leaves offset on the next token's first character,
                    // so HasNext turns false once only spaces remain.
                    while (offset < select.Length && select[offset] == ' ')
                        offset++;
                    return t.Trim();
                    }
                }
            }

        /// <summary>
        /// Throws SqlParserException when an aggregate name is not followed by "(" or when join is
        /// preceded by anything other than inner or cross.
        /// </summary>
        internal static SqlStatement Parse(DatabaseNode database, string select)
            {
            int section = 0;
            select = select.Trim();
            // The keyword must be followed by whitespace, so "selectx" or a bare "select" gives an
            // empty SqlStatement.
            if (!(select.ToLower().StartsWith("select") && select.Length > 6 && char.IsWhiteSpace(select[6])))
                {
                // bad select statement - create an empty one
                return new SqlStatement(database);
                }

            select = select.Substring(6).Trim();
            section += 7;
            bool hasDistinct;
            // Substring(8) leaves the space that follows "distinct", which Trim removes; a
            // distinct found inside an aggregate's parentheses also sets HasDistinct.
            if (select.ToLower().StartsWith("distinct "))
                {
                select = select.Substring(8).Trim();
                hasDistinct = true;
                }
            else
                hasDistinct = false;

            SqlStatement sel = new SqlStatement(database) { HasDistinct = hasDistinct };
            // 0 reads the column list, 1 the FROM clause, 2 the WHERE clause, 3 the ORDER BY list;
            // the mode only advances, on from, where or order by.
            int mode = 0;
            string lastWord = string.Empty;
            Tokenizer tok = new Tokenizer(select);
            bool loop = tok.HasNext;
            //old "From" parsing values
            string tableLast = null;
            string tableLastCol = null;
            string tableOn = null;
            string tableOnCol = null;
            // Tells which slot the next plain FROM token fills: 0 the first table, 1 a table after
            // a comma or join, 2 the column after on, 3 the column after "=".
            int lastTableSection = 0;
            //old "Where" parsing values
            bool hasNot = false;
            // Counts parentheses opened inside a comparison value, such as an in list, so their
            // closing parentheses do not close a where group.
            int depth = 0;
            // Set by "as" so that the next column-list token becomes the alias of the last added
            // column.
            bool isFirst = false;
            loop = tok.HasNext;
            //note col func stuff
            int col = 0;
            // col tracks aggregate syntax: 0 outside a function, 1 after its name, 2 inside its
            // parentheses; func is applied to columns read while col is 2.
            SelectColumn.FUNCTION func = SelectColumn.FUNCTION.NONE;
            //where
            Stack<SelectWhere> stackWheres = new Stack<SelectWhere>();
            // The top of the stack is the group new comparisons go into; the root is the
            // statement's own Wheres, and each opening group parenthesis pushes a child.
            stackWheres.Push(sel.Wheres);
            // The column, operator and value of the comparison being built in the WHERE clause.
            string compCol = null;
            string compOp = null;
            string compVar = null;
            //order
            string orderBy = null;
            bool orderAsc = true;
            while (tok.HasNext)
                {
                string curr = tok.Next;
                string currLower = curr.ToLower();
                switch (mode)
                    {
                    //col
                    case 0:
                        if (currLower == "from")
                            {
                            hasNot = true;
                            mode = 1;
                            section++;
                            }
                        else if (curr == ",")
                            break;//ignore
                        else if (currLower == "as")
                            {
                            section += 2;
                            isFirst = true;
                            }
                        else
                            {
                            // Example "count(distinct t.id) as n": count sets func and col 1, "("
                            // moves to col 2, distinct sets HasDistinct, t.id is added with
                            // Function COUNT and table t, ")" resets col to 0, as sets isFirst and
                            // n becomes the alias.
                            if (col == 0)
                                {
                                for (int i = 0; i < funcText.Length; i++)
                                    {
                                    if (funcText[i] != currLower)
                                        continue;
                                    func = funcValue[i];
                                    section += 2;
                                    col = 1;
                                    break;
                                    }
                                if (col == 1)
                                    break;
                                }
                            else
                                {
                                if (col == 1)
                                    {
                                    if (currLower != "(")
                                        throw new SqlParserException("function must be followed by a (");
                                    col = 2;
                                    break;
                                    }
                                if (col == 2 && currLower == ")")
                                    {
                                    col = 0;
                                    break;
                                    }
                                }
                            if (isFirst)
                                {
                                isFirst = false;
                                sel.Columns[sel.Columns.Count - 1].Alias = curr;
                                break;
                                }
                            if (currLower == "distinct" && col == 2)
                                sel.HasDistinct = true;
                            else
                                {
                                sel.Columns.Add(new SelectColumn(curr));
                                if (col == 2)
                                    sel.Columns[sel.Columns.Count - 1].Function = func;

                                // The part before the last dot, after StripNameBrackets, is
                                // recorded as a table, so "dbo.t.id" records from "dbo.t"; a
                                // column without a dot adds no table.
                                int posPad = curr.LastIndexOf('.');
                                if (posPad != -1)
                                    {
                                    string tableName = SelectBase.StripNameBrackets(curr.Substring(0, posPad).Trim());
                                    hasNot = false;
                                    if (!sel.Tables.Contains(tableName))
                                        sel.Tables.Add(tableName);
                                    }
                                }
                            }
                        break;
                    // Example "a inner join b on a.x = b.y where": a becomes tableLast, join sets
                    // slot 1, b becomes tableOn, a.x and b.y fill the column slots, and where
                    // writes a join on those columns, leaves b as tableLast and switches to mode
                    // 2. With "a, b" and no on, a join between the two table names is written when
                    // the clause ends.
                    case 1:
                        {
                        // Parentheses around joins are dropped, so nesting in FROM does not change
                        // the joins built.
                        if (currLower == "(" || currLower == ")")
                            break;//ignore
                        // Each of these tokens ends the pending join: once both a left and a right
                        // table are known it is written, before the token itself is handled.
                        if (currLower == "where" || (lastWord == "order" && currLower == "by") || currLower == "," || (currLower == "join" && (lastWord == "inner" || lastWord == "cross")))
                            {
                            if (tableLast != null && tableOn != null)
                                WriteFromElement(sel, ref tableLast, ref tableLastCol, ref tableOn, ref tableOnCol);
                            }
                        if (currLower == "where")
                            mode = 2;
                        else if (lastWord == "order" && currLower == "by")
                            mode = 3;
                        else if (currLower == "order")
                            break;//ignore
                        else if (currLower == "inner" || currLower == "cross")
                            section++;
                            //just ignore
                        else if (currLower == ",")
                            lastTableSection = 1;
                        else if (currLower == "join")
                            {
                            section++;
                            // lastWord is lowercased, so "INNER JOIN" passes, while e.g. "left
                            // join" throws.
                            if (lastWord != "inner" && lastWord != "cross")
                                throw new SqlParserException(lastWord + " join is not legal");
                            lastTableSection = 1;
                            }
                        else if (currLower == "on")
                            {
                            section++;
                            lastTableSection = 2;
                            }
                        else if (currLower == "=")
                            {
                            section++;
                            lastTableSection = 3;
                            }
                        else
                            {
                            hasNot = false;
                            //must be anything but a reserved word - so must be the name of a table or column
                            switch (lastTableSection)
                                {
                                // Tables are added to Tables once each, whichever slot they fill;
                                // columns are kept as written.
                                case 0:
                                    tableLast = SelectBase.StripNameBrackets(curr);
                                    if (!sel.Tables.Contains(tableLast))
                                        sel.Tables.Add(tableLast);
                                    break;
                                case 1:
                                    tableOn = SelectBase.StripNameBrackets(curr);
                                    if (!sel.Tables.Contains(tableOn))
                                        sel.Tables.Add(tableOn);
                                    break;
                                case 2:
                                    tableLastCol = curr;
                                    break;
                                case 3:
                                    tableOnCol = curr;
                                    break;
                                }
                            }
                        break;
                        }
                    case 2:
                        {
                        // Checked before a lone "order" is ignored, so the pending comparison is
                        // written and ORDER BY parsing starts with the next token.
                        if (lastWord == "order" && currLower == "by")
                            {//assume "Where" completed without parens!
                            WriteWhereElement(stackWheres, ref compOp, ref compCol, ref compVar);
                            mode = 3;
                            break;
                            }
                        if (currLower == "order")
                            break;//ignore
                        if (curr == "(")
                            {
                            // A parenthesis opens a new group only at depth 0 when no comparison
                            // is half built (nothing started, or a value already read); otherwise
                            // it belongs to the value and falls through to be appended. Example "x
                            // in (1,2)": x, in, then "(" raises depth to 1, the tokens build
                            // compVar "(1,2)", and ")" lowers depth back to 0.
                            bool possible = (compVar != null || compOp == null) && depth == 0;
                            if (!possible)
                                {
                                depth++;
                                }
                            else
                                {
                                var nw = new SelectWhere();
                                stackWheres.Peek().Comparisons.Add(nw);
                                stackWheres.Push(nw);
                                break;
                                }
                            }
                        if (curr == ")")
                            {
                            if (depth > 0)
                                {
                                depth--;
                                }
                            else
                                {
                                WriteWhereElement(stackWheres, ref compOp, ref compCol, ref compVar);
                                SelectWhere pop = stackWheres.Pop();
                                // A closed group with fewer than two comparisons is removed from
                                // its parent, and a single comparison in it is added to the parent
                                // directly, at the end of the parent's list.
                                if (pop.Comparisons.Count < 2 && stackWheres.Count > 0)
                                    {
                                    SelectWhere tpop = stackWheres.Peek();
                                    tpop.Comparisons.Remove(pop);
                                    // duplicate optimize
                                    if( pop.Comparisons.Count == 1 )
                                        tpop.Comparisons.Add(pop.Comparisons[0] );
                                    else
                                        Trap.trap();
                                    }
                                break;
                                }
                            }
                        // Each connective writes the pending comparison and sets the current
                        // group's AndOp, so a group holds one operator, the one set last. Other
                        // tokens fill column, operator and value in turn; "not", or "is" followed
                        // by "not", joins the next token into the operator ("not like", "is not"),
                        // and tokens after the value are appended to it with no separator.
                        if (currLower == "and")
                            {
                            WriteWhereElement(stackWheres, ref compOp, ref compCol, ref compVar);
                            SelectWhere swhere = stackWheres.Peek();
                            Trap.trap(swhere.Comparisons.Count > 1 && swhere.AndOp == false);
                            swhere.AndOp = true;
                            }
                        else if (currLower == "or")
                            {
                            WriteWhereElement(stackWheres, ref compOp, ref compCol, ref compVar);
                            SelectWhere swhere = stackWheres.Peek();
                            swhere.AndOp = false;
                            }
                        else if (compCol == null)
                            compCol = curr;
                        else if (compOp == null)
                            compOp = curr;
                        else if ((compVar == null && (compOp.ToLower() == "not" || (compOp.ToLower() == "is" && currLower == "not"))))
                            compOp = compOp + " " + curr;
                        else if (compVar == null)
                            compVar = curr;
                        else
                            compVar = compVar + curr;
                        break;
                        }
                    case 3:
                        {
                        // Each comma emits the pending sort key and resets it to ascending; asc or
                        // desc may come before or after the column, since they only set orderAsc.
                        if (curr == ",")
                            {
                            sel.Orders.Add(new SelectOrder(orderBy, orderAsc));
                            orderBy = null;
                            orderAsc = true;
                            }
                        else if (currLower == "asc" || currLower == "ascending")
                            orderAsc = true;
                        else if (currLower == "desc" || currLower == "descending")
                            orderAsc = false;
                        else
                            orderBy = curr;
                        break;
                        }
                    }
                // Lowercased so the checks against lastWord ("order", "inner", "cross") ignore
                // case.
                lastWord = curr.ToLower();
                }
            // Flushes what the final mode still holds; column mode keeps nothing pending, and a
            // FROM join is written only if a right-hand table was read.
            switch (mode)
                {
                case 1:
                    {
                    if (tableLast != null && tableOn != null)
                        WriteFromElement(sel, ref tableLast, ref tableLastCol, ref tableOn, ref tableOnCol);
                    break;
                    }
                case 2:
                    WriteWhereElement(stackWheres, ref compOp, ref compCol, ref compVar);
                    break;
                case 3:
                    if (orderBy != null)
                        sel.Orders.Add(new SelectOrder(orderBy, orderAsc));
                    break;
                }
            return sel;
            }

        /// <summary>
        /// Adds the built comparison to the group on top of the stack, with brackets stripped from
        /// the column, then clears all three parts; with no operator read it changes nothing,
        /// leaving a lone column pending.
        /// </summary>
        static void WriteWhereElement(Stack<SelectWhere> stackWheres, ref string compOp, ref string compCol, ref string compVar)
            {
            if (compOp == null)// compOp will always be set (to "is null" or "is not null" for 1-element operators)
                return;

            SelectWhere swhere = stackWheres.Peek();
            swhere.Comparisons.Add(new SelectComparison(SelectBase.StripNameBrackets(compCol), compOp, compVar));
            compCol = null;
            compOp = null;
            compVar = null;
            }

        /// <summary>
        /// Adds a join on columns (flag true) when both on-columns were read, otherwise a join
        /// between the two tables (flag false); the right table then becomes the left one, so "a
        /// join b join c" gives a–b then b–c.
        /// </summary>
        static void WriteFromElement(SqlStatement sel, ref string tableLast, ref string tableLastCol, ref string tableOn, ref string tableOnCol)
            {
            if (tableLastCol != null && tableOnCol != null)
                sel.Joins.Add(new SelectJoin(tableLastCol, tableOnCol, true));
            else
                sel.Joins.Add(new SelectJoin(tableLast, tableOn, false));
            tableLast = tableOn;
            tableOn = null;
            tableLastCol = null;
            tableOnCol = null;
            }
        }
    }
