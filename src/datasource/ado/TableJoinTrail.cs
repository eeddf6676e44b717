/*
 * Holds and computes join paths between tables. A TableJoinTrail stores a target table name and a
 * raw trail of steps such as dbo.Orders.CustId=dbo.Customers.Id, separated by semicolons. Build
 * first links tables in both directions through each column's PrimaryKey reference, then extends
 * those links by up to three more hops into each table's TrailColl. TableJoinTrailCollection keys
 * trails by target name without regard to case, so each table keeps at most one trail per target.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Kailua.net.obteren.utils;


namespace ElraNo.net.obteren.arrow.datasource.ado
{
    /// <summary>
    /// A join path from one table to the target table, stored as raw text and parsed on demand.
    /// </summary>
    public class TableJoinTrail
    {
        /// <summary>
        /// Target table name, which is also the collection key.
        /// </summary>
        private readonly string table;
        /// <summary>
        /// Raw semicolon-separated steps; not readonly because Build appends further steps to an
        /// existing trail.
        /// </summary>
        private string trail;

        public TableJoinTrail(string table, string trail)
        {
            this.table = table;
            this.trail = trail;
        }

        public string Table
        {
            get { return table; }
        }

        public string[][] Trail
        {
            get
            {
                // Each step must be exactly left=right with two or three dotted parts on each
                // side, and any malformed step makes the whole result null. For example,
                // dbo.Orders.CustId=Customers.Id parses to dbo.Orders, CustId, Customers, Id. The
                // string is reparsed into a new array on every read.
                string[] parts = trail.Split(';');
                string[][] trailList = new string[parts.Length][];
                for (int pos = 0; pos < parts.Length; pos++)
                {
                    string[] sides = parts[pos].Split('=');
                    if (sides.Length != 2)
                    {
                        Trap.trap();
                        return null;
                    }
                    trailList[pos] = new string[4];
                    String[] pieces = sides[0].Split('.');
                    if ((pieces.Length < 2) || (3 < pieces.Length))
                    {
                        Trap.trap();
                        return null;
                    }
                    trailList[pos][0] = (pieces.Length == 2) ? pieces[0] : pieces[0] + "." + pieces[1];
                    trailList[pos][1] = (pieces.Length == 2) ? pieces[1] : pieces[2];
                    pieces = sides[1].Split('.');
                    if ((pieces.Length < 2) || (3 < pieces.Length))
                    {
                        Trap.trap();
                        return null;
                    }
                    trailList[pos][2] = (pieces.Length == 2) ? pieces[0] : pieces[0] + "." + pieces[1];
                    trailList[pos][3] = (pieces.Length == 2) ? pieces[1] : pieces[2];
                }
                return trailList;
            }
        }

        public string RawTrail
        {
            get { return trail; }
        }

        /// <summary>
        /// Examines all tables and adds foreign key trails to all tables.
        /// In other words, after this method is called, each table in the passed array will have a full join trail
        /// to every other table in the array.
        /// </summary>
        /// <param name="tables"></param>
        public static void Build(TableNode[] tables)
        {
            // start building all 1 hop trails.
            foreach (TableNode table in tables)
            {
                // Every child of a table is read as a ColumnNode; only columns with a non-empty
                // PrimaryKey reference produce one-hop steps.
                foreach (ColumnNode col in table.Children)
                    if ((!string.IsNullOrEmpty(col.ColumnElement.PrimaryKey)))
                    {
                        // Drops the column part of the reference: dbo.Customers.Id gives
                        // dbo.Customers and Customers.Id gives Customers; any other part count is
                        // skipped.
                        string[] parts = col.ColumnElement.PrimaryKey.Split('.');
                        string pkey;
                        if (parts.Length == 3)
                            pkey = parts[0] + "." + parts[1];
                        else if (parts.Length == 2)
                            pkey = parts[0];
                        else
                        {
                            Trap.trap();
                            continue;
                        }
                        // References back to the same table are skipped.
                        if (pkey == table.Element.FullName)
                            // sometimes people have self referential loops that, of course, don't work, so are rejected.
                            continue;

                        // References to tables outside the passed array are skipped.
                        TableNode otherTable = FindTable(tables, pkey);
                        if (otherTable == null)
                            continue;

                        // The step is dropped when any parsed trail of this table already uses
                        // this column as a left side or the referenced column as a right side.
                        string pairOn = table.Element.FullName + "." + col.Element.Name;
                        string pairTo = col.ColumnElement.PrimaryKey;
                        // watch for dup.
                        if (table.TrailColl.Where(trailOn => trailOn.Trail != null).Any(
                            trailOn => trailOn.Trail.Where(t => t.Length == 4).Any(t => (t[0] + "." + t[1] == pairOn) || (t[2] + "." + t[3] == pairTo))))
                            continue;

                        string step = pairOn + "=" + pairTo;
                        // A further reference to the same target table is appended to that
                        // target's trail with a semicolon rather than creating a new entry.
                        if (!table.TrailColl.Contains(pkey))
                            table.TrailColl.Add(new TableJoinTrail(pkey, step));
                        else
                        {
                            TableJoinTrail b = table.TrailColl[pkey];
                            b.trail = b.trail + ";" + step;
                        }

                        Trap.trap(otherTable.TrailColl.Contains(pkey));
                        // The reversed step is stored on the referenced table, keyed by this
                        // table's FullName, so each link can be followed both ways.
                        step = pairTo + "=" + pairOn;
                        if (!otherTable.TrailColl.Contains(table.Element.FullName))
                            otherTable.TrailColl.Add(new TableJoinTrail(table.Element.FullName, step));
                        else
                        {
                            TableJoinTrail b = otherTable.TrailColl[table.Element.FullName];
                            b.trail = b.trail + ";" + step;
                        }
                    }
            }

            // now of those lists create multi hop lists, up to 3 hops.
            foreach (TableNode table in tables)
            {
                // A table with no one-hop link has nothing to extend.
                if (table.TrailColl.Count <= 0)
                    continue;

                // Runs three passes, each extending trails of at least count steps by one
                // single-step trail of the table on the right of their last step. New trails
                // gather in newColl and are merged after the pass, since adding to TrailColl while
                // enumerating it would throw. Merged trails are seen by the next pass.
                for (int count = 1; count < 4; count++)
                {
                    TableJoinTrailCollection newColl = new TableJoinTrailCollection();
                    foreach (TableJoinTrail trail in table.TrailColl)
                    {
                        string[][] trailList = trail.Trail;
                        if ((trailList != null) && (trailList.Length >= count))
                        {
                            TableNode otherTable = FindTable(tables, trailList[trailList.Length - 1][2]);
                            if (otherTable == null)
                                continue;

                            foreach (TableJoinTrail newTrail in otherTable.TrailColl)
                            {
                                string[][] newList = newTrail.Trail;
                                // Only single-step trails are appended, so each pass adds at most
                                // one hop.
                                if ((newList == null) || (newList.Length != 1))
                                    // we only append out 1 step tables; no use searching (count + 1) steps
                                    continue;

                                // Skips a step that leads straight back to the starting table.
                                if (newList[0][2] == table.Element.FullName)
                                    // skip immediate boomerangs (like Order -> OrderProducts -> Orders).
                                    continue;

                                // dup check - if we have already found a way from this table to the endpoint of this new step, we are done
                                if ((table.TrailColl.Contains(newList[0][2])) || (newColl.Contains(newList[0][2])))
                                    // path already exists - don't add it again
                                    continue;

                                // For example, Orders.CustId=Customers.Id plus
                                // Customers.RegionId=Regions.Id gives a two-step trail keyed
                                // Regions; a target that is already reachable keeps its
                                // first-found trail.
                                newColl.Add(new TableJoinTrail(newList[0][2], trail.RawTrail + ";" + newTrail.RawTrail));
                            }
                        }
                    }

                    // once we go through all the trails, add the new ones to the set we are checking for.
                    table.TrailColl.Add(newColl);
                }
            }
        }

        /// <summary>
        /// Returns the first table whose FullName or short Name equals the name exactly, with case
        /// counted, or null when none does.
        /// </summary>
        private static TableNode FindTable(System.Collections.Generic.IEnumerable<TableNode> tables, string name)
        {
            foreach (TableNode t in tables)
            {
                if ((t.Element.FullName == name) || (t.Element.Name == name))
                    return t;
            }
            return null;
        }

        public void ToXml(XmlWriter xmlWriter)
        {
            // Writes the target as an attribute and the raw trail as element text, which FromXml
            // reads back unchanged.
            xmlWriter.WriteStartElement("trail");
            xmlWriter.WriteAttributeString("table", table);
            xmlWriter.WriteString(trail);
            xmlWriter.WriteEndElement();
        }

        public static TableJoinTrail FromXml(TableNode parent, XmlElement elem)
        {
            return new TableJoinTrail(elem.GetAttribute("table"), elem.InnerText);
        }
    }

    /// <summary>
    /// Trails keyed by target table name, compared without regard to case.
    /// </summary>
    public class TableJoinTrailCollection : KeyedCollection<string, TableJoinTrail>
    {
        public TableJoinTrailCollection() : base(new NoCaseStrCompare())
        {
        }

        protected override string GetKeyForItem(TableJoinTrail trail)
        {
            return trail.Table;
        }

        /// <summary>
        /// Merges only trails whose target is not yet present, so existing trails win and
        /// KeyedCollection.Add never meets a duplicate key.
        /// </summary>
        public void Add(TableJoinTrailCollection coll)
        {
            // add any items not already in the list.
            foreach (TableJoinTrail trail in coll.Where(trail => !Contains(trail.Table)))
                Add(trail);
        }
    }
}
