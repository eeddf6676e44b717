/*
 * Compares strings by their lowercased form, so keys differing only in letter case hash and match
 * as equal.
 */
using System.Collections.Generic;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    internal class NoCaseStrCompare : EqualityComparer<string>
    {
        public override bool Equals(string x, string y)
        {
            return x.ToLower() == y.ToLower();
        }

        public override int GetHashCode(string obj)
        {
            return obj.ToLower().GetHashCode();
        }
    }
}
