/*
 * Holds SQL text fragments as tokens, each with a type label, start and end positions and a
 * length. SQLTokenBuilder only forwards to the WRSQLToken constructor. TableBreaker splits a
 * dotted name into DataBase, Table and Column tokens and moves a position counter owned by the
 * caller past each part.
 */
using System;
using System.Collections.Generic;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.ado.sql
{
    public class SQLTokenBuilder
    {
        public WRSQLToken ParseToken(String valin, string Typein, int Startin, int Endin, int Lenin)
        {
            var token = new WRSQLToken(valin, Typein, Startin, Endin, Lenin);
            return token;
        }
    }


    public class WRSQLToken
    {
        public WRSQLToken(String valin, string Typein, int Startin, int Endin, int Lenin)
        {
            Value = valin;
            type = Typein;
            StartPos = Startin;
            EndPos = Endin;
            Length = Lenin;
        }

        public String Value;
        public string type;
        public int StartPos;
        public int EndPos;
        public int Length;

        /// <summary>
        /// StartPos is passed by ref and is read before it is reassigned in each argument list,
        /// because C# evaluates arguments left to right. Tracing "db.tbl.col" from StartPos 10
        /// gives db at 10..11, tbl at 13..15 and col at 17..19, and StartPos ends at 21, one past
        /// the separator assumed after the last part. A name that splits into neither two nor three
        /// parts yields an empty list and leaves StartPos unchanged.
        /// </summary>
        public static List<WRSQLToken> TableBreaker(String table, ref int StartPos, bool From = false)
        {
            var toreturn = new List<WRSQLToken>();
            if (table.IndexOf('.') != -1)
            {
                var parts = table.Split('.');
                if (parts.Length == 3)
                {
                    toreturn.Add(new WRSQLToken(parts[0], "DataBase", StartPos, (StartPos = StartPos + (parts[0].length() + 1)) - 2, parts[0].length()));
                    toreturn.Add(new WRSQLToken(parts[1], "Table", StartPos, (StartPos = StartPos + (parts[1].length() + 1)) - 2, parts[1].length()));
                    toreturn.Add(new WRSQLToken(parts[2], "Column", StartPos, (StartPos = StartPos + (parts[2].length() + 1)) - 2, parts[2].length()));
                }
                else if (parts.Length == 2)
                {
                    // When From is false, a two-part name is read as Table.Column; when it is
                    // true, it is read as DataBase.Table.
                    if (!From)
                    {
                        toreturn.Add(new WRSQLToken(parts[0], "Table", StartPos, (StartPos = StartPos + (parts[0].length() + 1)) - 2, parts[0].length()));
                        toreturn.Add(new WRSQLToken(parts[1], "Column", StartPos, (StartPos = StartPos + (parts[1].length() + 1)) - 2, parts[1].length()));
                    }
                    else //From clause so then its go [DataBase].[Table]
                    {
                        toreturn.Add(new WRSQLToken(parts[0], "DataBase", StartPos, (StartPos = StartPos + (parts[0].length() + 1)) - 2, parts[0].length()));
                        toreturn.Add(new WRSQLToken(parts[1], "Table", StartPos, (StartPos = StartPos + (parts[1].length() + 1)) - 2, parts[1].length()));
                    }
                }
            }
            else
            {
                toreturn.Add(new WRSQLToken(table, "Table", StartPos, (StartPos = StartPos + (table.length() + 1)) - 2, table.length()));
            }

            return toreturn;
        }

        public void BuildDevExprTkn()
        {
        }
    }
}
