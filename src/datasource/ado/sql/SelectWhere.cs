using System.Collections.Generic;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.ado.sql
{
    /// <summary>
    /// Where condition in a select statement
    /// </summary>
    public class SelectWhere : SelectWhereBase
    {
        /// <summary>
        /// Create a new where.
        /// </summary>
        internal SelectWhere()
        {
            Comparisons = new List<SelectWhereBase>();
            AndOp = true;
        }

        /// <summary>
        /// Comparisons that make up the where clause.
        /// </summary>
        public List<SelectWhereBase> Comparisons { get; private set; }

        /// <summary>
        /// True if this is an AND operator, false if OR.
        /// The operator is used between all comparisons.
        /// </summary>
        public bool AndOp { get; set; }

        /// <summary>
        /// Return the select statement for the where clause.
        /// </summary>
        public override string Select
        {
            get
            {
                var s = "";
                foreach (var sel in Comparisons.Select(nodeOn => nodeOn.Select).Where(sel => sel.Length != 0))
                {
                    if (s.Length == 0)
                        s = string.Format("({0})", sel);
                    else
                        s += string.Format(" {0} ({1})", AndOp ? "and" : "or", sel);
                }
                return s;
            }
        }
    }
}
