using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kailua.net.obteren.utils;
using net.obteren.utils.ado;

namespace ElraNo.net.obteren.arrow.datasource.ado.sql
    {
    /// <summary>
    /// This class encapsulates a simple SELECT statement. It is not, in fact, guaranteed to generate SQL, but
    /// will hopefully generate SQL that works in all supported ADO implementations.
    /// </summary>
    public class SqlStatement
        {
        readonly DatabaseNode database;

        /// <summary>
        /// Create an empty select statement.
        /// </summary>
        /// <param name="database">The Schema of the datasource</param>
        public SqlStatement(DatabaseNode database)
            {
            this.database = database;
            HasDistinct = false;
            Columns = new List<SelectColumn>();
            Tables = new List<String>();
            Joins = new List<SelectJoin>();
            TablesToBeJoined = new List<string>();
            Wheres = new SelectWhere();
            Orders = new List<SelectOrder>();
            }

        /// <summary>
        /// If the SELECT statement uses SELECT DISTINCT.
        /// </summary>
        public bool HasDistinct { get; set; }

        /// <summary>
        /// All the columns selected for the query (the 'SELECT' portion of the query.
        /// </summary>
        public List<SelectColumn> Columns { get; private set; }

        /// <summary>
        /// All the tables used for the query.
        /// </summary>
        public List<String> Tables { get; private set; }

        /// <summary>
        /// All the joins used for the query.
        /// </summary>
        public List<SelectJoin> Joins { get; private set; }

        /// <summary>
        /// All the tables to be joined (finish null joins).
        /// </summary>
        public List<string> TablesToBeJoined { get; private set; }

        /// <summary>
        /// The filters, ie the 'WHERE' portion of the statement.
        /// </summary>
        public SelectWhere Wheres { get; private set; }

        /// <summary>
        /// The order by fields.
        /// </summary>
        public List<SelectOrder> Orders { get; private set; }

        /// <summary>
        /// Return the SQL SELECT string.
        /// </summary>
        public string SqlSelect
            {
            get
                {
                // if the statement is bad, the resulting sql is ''.
                if (Columns.Count == 0 || (Joins.Count == 0 && Tables.Count == 0))
                    return "";

                WrVendor vendor = database.AdoDataSource.Vendor;
                StringBuilder sb = new StringBuilder("SELECT ");
                if (HasDistinct)
                    sb.Append("DISTINCT ");
                foreach (SelectColumn selCol in Columns)
                    {
                    string col = vendor.SafeTableColumnName(selCol.TableName, selCol.ColumnName);
                    // do aggregate functions if needed
                    switch (selCol.Function)
                        {
                        case SelectColumn.FUNCTION.AVG:
                            {
                            col = string.Format("AVG({0})", col);
                            break;
                            }
                        case SelectColumn.FUNCTION.COUNT:
                            {
                            col = string.Format("COUNT({0})", col);
                            break;
                            }
                        case SelectColumn.FUNCTION.MAX:
                            {
                            col = string.Format("MAX({0})", col);
                            break;
                            }
                        case SelectColumn.FUNCTION.MIN:
                            {
                            col = string.Format("MIN({0})", col);
                            break;
                            }
                        case SelectColumn.FUNCTION.SUM:
                            {
                            col = string.Format("SUM({0})", col);
                            break;
                            }
                        }
                    if (!string.IsNullOrEmpty(selCol.Alias))
                        col = string.Format("{0} AS {1}", col, selCol.Alias);
                    sb.Append(string.Format("{0}, ", col));
                    }
                sb.Remove(sb.Length - 2, 2);
                sb.Append(" FROM ");
                if (Joins.Count == 0)
                    {
                    foreach (string table in Tables)
                        sb.Append(string.Format("{0}, ", vendor.SafeTableName(table)));
                    sb.Remove(sb.Length - 2, 2);
                    }
                else
                    {
                    StringBuilder joins = new StringBuilder();
                    //first do the tables to be joined (the ones that are not used in a join)
                    foreach (string table in TablesToBeJoined)
                        joins.Append(
                            string.Format("{0} CROSS JOIN ", vendor.SafeTableName(table)));

                    List<string> table2 = new List<string>();
                    bool isFirst = true;
                    int altTable = 1;
                    string nextTable = null;
                    foreach (SelectJoin join in Joins)
                        {
                        Trap.trap(!join.isInnerJoin);
                        string sourceColName = vendor.SafeTableColumnName(join.SourceTable, join.SourceColumn);
                        if (!string.IsNullOrEmpty(nextTable))
                            {
                            // if we use1 an alternate name for the table in the next join we must do it in the source col as well
                            Trap.trap();
                            sourceColName = vendor.SafeTableColumnName(nextTable, join.SourceColumn);
                            nextTable = null;
                            }
                        string joinTable = join.DestTable;
                        string destColName = vendor.SafeTableColumnName(join.DestTable, join.DestColumn);
                        //JOIN doesn't work if a table exists twice (A.x=B.y AND B.q=C.w) - need to alloc table aliases
                        if (isFirst)
                            {
                            table2.Add(join.SourceTable);
                            }
                        if (table2.Contains(join.DestTable))
                            {
                            // need to alloc an alternate table name
                            Trap.trap();
                            nextTable = string.Format("Table{0}", altTable++);
                            joinTable = string.Format("{0} as {1}", join.DestTable, nextTable);
                            destColName = vendor.SafeTableColumnName(nextTable, join.DestColumn);
                            }
                        else
                            {
                            // first time table is used - no alias
                            table2.Add(join.DestTable);
                            }
                        // we want them listed in right-to-left order
                        joins.Insert(0, '(');
                        joins.Append(string.Format(
                                isFirst ? "{0} INNER JOIN {2} ON {1} = {3}) " : "INNER JOIN {2} ON {1} = {3}) ",
                                vendor.SafeTableName(join.SourceTable), sourceColName,
                                vendor.SafeTableName(joinTable), destColName));
                        isFirst = false;
                        }
                    if (joins.Length > 0)
                        {
                        joins.Remove(0, 1);
                        joins.Remove(joins.Length - 2, 2);
                        sb.Append(joins);
                        }
                    else
                        Trap.trap();
                    }

                if (Wheres.Comparisons.Count > 0)
                    sb.Append(string.Format(" WHERE ({0})", Wheres.Select));
                if (Orders.Count > 0)
                    {
                    sb.Append(" ORDER BY ");
                    foreach (SelectOrder orderOn in Orders)
                        sb.Append(string.Format("{0}, ", orderOn.Select));
                    sb.Remove(sb.Length - 2, 2);
                    }

                return sb.ToString();
                }
            }

        /// <summary>
        /// Scan the query and remove the joins and tables that are not needed as well as add new ones if 
        /// new tables are needed.
        /// </summary>
        public void BuildAutoJoins()
            {
            TablesToBeJoined.Clear();
            foreach (string tableName in Columns.Select(colOn => GetTableNameOfColumn(colOn.FullName)).Where(tableName => !TablesToBeJoined.Contains(tableName)))
                TablesToBeJoined.Add(tableName);
            foreach (string tableName in Orders.Select(orderOn => GetTableNameOfColumn(orderOn.Column)).Where(tableName => !TablesToBeJoined.Contains(tableName)))
                TablesToBeJoined.Add(tableName);
            GetTablesInFilterTree(TablesToBeJoined, Wheres);
            //No need to join one table...
            if (TablesToBeJoined.Count <= 1)
                {
                Joins.Clear();
                TablesToBeJoined.Clear();
                return;
                }

            while (Joins.Count > 0 && !TablesToBeJoined.Contains(Joins[0].SourceTable))
                {
                Trap.trap();
                Joins.RemoveAt(0);
                }

            //analyze the join and remove any non-needed tables.
            List<string> tablesInUse = new List<string>();
            if (Joins.Count > 0)
                {
                Trap.trap();
                tablesInUse.Add(Joins[0].SourceTable);
                TablesToBeJoined.Remove(Joins[0].SourceTable);
                }
            int lastrec = -1;
            bool sdir = true;
            string sglobTable = null;
            for (int i = 0; i < Joins.Count && TablesToBeJoined.Count != 0; i++)
                {
                if (sdir && !tablesInUse.Contains(Joins[i].SourceTable))
                    {
                    Trap.trap();
                    break;//SelectJoin broken...
                    }
                if (!sdir && Joins[i].SourceTable != sglobTable)
                    {
                    Trap.trap();
                    break; // SelectJoin broken...
                    }
                if (TablesToBeJoined.Contains(Joins[i].DestTable))
                    {
                    Trap.trap();
                    tablesInUse.Add(Joins[i].DestTable);
                    TablesToBeJoined.Remove(Joins[i].DestTable);
                    lastrec = i;
                    sdir = true;
                    }
                else
                    {
                    Trap.trap(sdir);
                    Trap.trap(!sdir);
                    sglobTable = Joins[i].DestTable;
                    sdir = false;
                    }
                }
            int backup = Joins.Count - lastrec - 1;
            if (backup > 0)
                {
                Trap.trap();
                Joins.RemoveRange(lastrec + 1, backup);
                }

            // see if there any tables to be joined (that we need to add to the join)
            if (TablesToBeJoined.Count == 0)
                {
                Trap.trap();
                return;
                }

            if (tablesInUse.Count == 0)
                {
                tablesInUse.Add(TablesToBeJoined[0]);
                TablesToBeJoined.RemoveAt(0);
                }
            else
                Trap.trap();
            while (TablesToBeJoined.Count > 0)
                {
                TableNode node = database.Tables.Children.Cast<TableNode>().FirstOrDefault(tbl => tbl.Name == TablesToBeJoined[0]);
                if (node == null)
                    return;
                TableJoinTrail trail2Table = null;
                foreach (string nameTableTry in tablesInUse)
                    {
                    TableNode table = database.Tables.Children.Cast<TableNode>().First(tbl => tbl.Name == nameTableTry);
                    TableJoinTrail trail = table.GetTrail(TablesToBeJoined[0]);
                    if (trail == null)
                        continue;
                    if (trail2Table == null || trail.Trail.Length < trail2Table.Trail.Length)
                        trail2Table = trail;
                    }
                if (trail2Table == null)
                    return;
                int startCount = TablesToBeJoined.Count();
                foreach (string[] oneJoin in trail2Table.Trail)
                    {
                    string tableA = FullTableName(oneJoin[0]);
                    string tableB = FullTableName(oneJoin[2]);
                    Trap.trap(TablesToBeJoined.Contains(tableA));
                    if (TablesToBeJoined.Contains(tableB))
                        {
                        TablesToBeJoined.Remove(tableB);
                        tablesInUse.Add(tableB);
                        }
                    //Lovely SelectJoin implements elements of trail as dest on top of src
                    Joins.Add(new SelectJoin(tableA + "." + oneJoin[1], tableB + "." + oneJoin[3], true));
                    }
                if (TablesToBeJoined.Count == startCount)
                    {
                    Trap.trap();
                    return;//No progress at all
                    }
                }
            }



        private void GetTablesInFilterTree(ICollection<string> tablesInUse, SelectWhere filters)
            {
            foreach (SelectWhereBase where in filters.Comparisons)
                {
                SelectComparison comp = where as SelectComparison;
                if (comp != null)
                    {
                    Trap.trap();
                    string tableName = GetTableNameOfColumn(comp.Column);
                    if (!tablesInUse.Contains(tableName))
                        tablesInUse.Add(tableName);
                    continue;
                    }
                Trap.trap();
                GetTablesInFilterTree(tablesInUse, (SelectWhere)where);
                }
            }

        /// <summary>
        /// Add a column to the select statement.
        /// </summary>
        /// <param name="column">The column to add. If alread on there it is ignored.</param>
        public void AddColumn(ColumnNode column)
            {
            if (!Columns.Any(col => col.FullName == column.FullName))
                Columns.Add(new SelectColumn(column.FullName));
            string tableName = ((TableNode)column.Parent).Name;
            if (!Tables.Contains(tableName))
                Tables.Add(tableName);
            }

        /// <summary>
        /// Add a column to the select statement.
        /// </summary>
        /// <param name="column">The column to add. If alread on there it is ignored.</param>
        public void AddColumn(SelectColumn column)
            {
            if (!Columns.Any(col => col.FullName == column.FullName))
                Columns.Add(column);
            if (!Tables.Contains(column.TableName))
                Tables.Add(column.TableName);
            }

        /// <summary>
        /// Parse a valid sql select statement and build an instance of this class.
        /// </summary>
        /// <param name="database">The Schema of the datasource.</param>
        /// <param name="select">The select statement.</param>
        /// <returns>An SqlStatement instance.</returns>
        public static SqlStatement Parse(DatabaseNode database, string select)
            {
            return SqlParser.Parse(database, select);
            }




        string FullTableName(string tableName)
            {
            if (tableName.IndexOf('.') != -1)
                return tableName;
            TableNode table = database.Tables.Children.Cast<TableNode>().FirstOrDefault(tbl => tbl.Name == tableName);
            if (table != null)
                {
                Trap.trap();
                return table.TableElement.FullName;
                }
            Trap.trap();
            return tableName;
            }

        string GetTableNameOfColumn(string fullname)
            {
            int pos = fullname.LastIndexOf('.');
            if (pos != -1)
                return fullname.Substring(0, pos);

            Trap.trap();
            foreach (SelectColumn selCol in Columns)
                {
                if (string.IsNullOrEmpty(selCol.Alias) || fullname != selCol.Alias)
                    continue;
                Trap.trap();
                return !string.IsNullOrEmpty(selCol.TableName) ? selCol.TableName : GetTableNameOfColumn(selCol.ColumnName);
                }

            Trap.trap();
            foreach (string nameTableOn in Tables)
                {
                TableNode node = database.Tables.Children.Cast<TableNode>().FirstOrDefault(table => table.Name == nameTableOn);
                if (node == null)
                    node = database.Views.Children.Cast<TableNode>().FirstOrDefault(view => view.Name == nameTableOn);
                if (node == null)
                    {
                    continue;
                    }
                if (node.Children.Cast<ColumnNode>().Any(colOn => colOn.Name == fullname))
                    {
                    Trap.trap();
                    return node.TableElement.FullName;
                    }
                }
            Trap.trap();
            TableNode tblOnly = database.Tables.Children.Cast<TableNode>().FirstOrDefault(table => table.Name == fullname);
            if (tblOnly != null)
                {
                Trap.trap();
                return tblOnly.TableElement.FullName;
                }
            TableNode viewOnly = database.Views.Children.Cast<TableNode>().FirstOrDefault(table => table.Name == fullname);
            if (viewOnly != null)
                {
                Trap.trap();
                return viewOnly.TableElement.FullName;
                }
            Trap.trap();
            return null;
            }
        }
    }
