using System;
using System.Text;

namespace ElraNo.net.obteren.arrow.datasource.ado.sql
{
	/// <summary>
	/// Base class for Where and actual comparisons.
	/// </summary>
	public abstract class SelectWhereBase : SelectBase
	{
		/// <summary>
		/// Return the select statement for the Where.
		/// </summary>
		public abstract string Select { get; }
	}

    /// <summary>
	/// Base class for clauses.
	/// </summary>
	public abstract class SelectBase
	{
		/// <summary>
		/// Break out a full name in the form "[database].[datasource].[table].[id]" (or more specifically any of "tableid", "[tableid]", "table.id", "datasource.table.id", "db...").
		/// </summary>
		/// <param name="table">everything before the last '.', empty if there is none</param>
		/// <param name="column">column returned, if provided in the fullName</param>
		/// <param name="fullName">string to break out</param>
		internal static void BreakOutFullColumnName(out string table, out string column, string fullName)
		{
			var ix = fullName.LastIndexOf('.');
			if (ix == -1)
			{
				table = string.Empty;
				column = fullName;
			}
			else
			{
				table = fullName.Substring(0, ix);
				column = fullName.Substring(ix + 1);
			}
			table = StripNameBrackets(table);
			column = StripNameBrackets(column);
		}

		/// <summary>
		/// Takes a name and strips any surrounding []'s (SQLServer) and ticks (MySQL).
		/// </summary>
		/// <param name="name">Name</param>
		/// <returns>stripped name</returns>
		public static string StripNameBrackets(string name)
		{
			var vals = name.Split(new[] { '.' });
			for (var i = 0; i < vals.Length; i++)
			{
				if (vals[i].StartsWith("[") && vals[i].EndsWith("]"))
					vals[i] = vals[i].Substring(1, vals[i].Length - 2);
				else if (vals[i].StartsWith("'") && vals[i].EndsWith("'"))
					vals[i] = vals[i].Substring(1, vals[i].Length - 2);
                else if (vals[i].StartsWith("\"") && vals[i].EndsWith("\""))
                    vals[i] = vals[i].Substring(1, vals[i].Length - 2);
                else if (vals[i].StartsWith("`") && vals[i].EndsWith("`"))
                    vals[i] = vals[i].Substring(1, vals[i].Length - 2);
			}

            var sb = new StringBuilder();
			foreach (var s in vals)
				sb.Append(s).Append('.');
			sb.Remove(sb.Length - 1, 1);
			return sb.ToString();
		}
	}
}
