using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary>
	/// Helper methods for building and combining XPath selects.
	/// </summary>
	public static class XPathUtilities
	{
		/// <summary>
		/// Rewrites a select so that it is relative to a variable whose select is given.
		/// </summary>
		/// <param name="varName">The name of the variable.</param>
		/// <param name="varSelect">The select of the variable.</param>
		/// <param name="select">The select to rewrite.</param>
		/// <returns>The select using the variable, or the select unchanged if nothing is shared.</returns>
		public static string SelectUsingReference(string varName, string varSelect, string select)
		{
			string[] varNodes = varSelect.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
			string[] selectNodes = select.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);

			int common = 0;
			while ((common < varNodes.Length) && (common < selectNodes.Length) && (varNodes[common] == selectNodes[common]))
				common++;

			// nothing in common
			if (common <= 0)
				return select;

			// select is below the variable
			if (common == varNodes.Length)
			{
				if (common == selectNodes.Length)
					return "${" + varName + "}";
				StringBuilder buf = new StringBuilder("${" + varName + ".");
				for (int ind = common; ind < selectNodes.Length; ind++)
					buf.Append(selectNodes[ind] + (ind == selectNodes.Length - 1 ? '}' : '/'));
				return buf.ToString();
			}

			// go up from the variable, then down to the select
			Kailua.net.obteren.utils.Trap.trap(common == selectNodes.Length);
			Kailua.net.obteren.utils.Trap.trap(common > selectNodes.Length);
			StringBuilder result = new StringBuilder("${" + varName + "}");
			for (int ind = common; ind < varNodes.Length; ind++)
				result.Append("/..");
			for (int ind = common; ind < selectNodes.Length; ind++)
				result.Append("/" + selectNodes[ind]);
			return result.ToString();
		}

		/// <summary>
		/// Replaces the variable references in a select with their selects and removes the parent steps.
		/// </summary>
		/// <param name="definedSelects">The selects of the defined variables, by variable name.</param>
		/// <param name="select">The select to combine.</param>
		/// <returns>The combined select.</returns>
		public static string XPathCombine(Dictionary<string, string> definedSelects, string select)
		{
			Kailua.net.obteren.utils.Trap.trap(select.Contains(".."));

			int start = 0;
			while (true)
			{
				int begin = select.IndexOf("${", start);
				if (begin == -1)
					break;
				int dot = select.IndexOf('.', begin);
				int end = select.IndexOf('}', begin);
				if ((dot == -1) && (end == -1))
					break;
				int nameEnd = dot == -1 ? end : (end == -1 ? dot : Math.Min(dot, end));
				string name = select.Substring(begin + 2, nameEnd - begin - 2);

				if (!definedSelects.ContainsKey(name))
				{
					Kailua.net.obteren.utils.Trap.trap();
					start = nameEnd;
					continue;
				}

				if (nameEnd == end)
				{
					Kailua.net.obteren.utils.Trap.trap(begin != 0);
					select = select.Substring(0, begin) + definedSelects[name] + select.Substring(nameEnd + 1);
				}
				else
				{
					Kailua.net.obteren.utils.Trap.trap(begin != 0);
					string rest = select.Substring(end + 1);
					select = select.Substring(0, begin) + definedSelects[name] + "/" + select.Substring(nameEnd + 1, end - nameEnd - 1);
					if (rest.Length > 0)
					{
						if (rest.StartsWith("/"))
							rest = rest.Substring(1);
						else
							Kailua.net.obteren.utils.Trap.trap();
						if (rest.Length > 0)
						{
							if (select.EndsWith("/"))
							{
								Kailua.net.obteren.utils.Trap.trap();
								select += rest;
							}
							else
								select = select + "/" + rest;
						}
					}
				}
				start = begin;
			}

			Kailua.net.obteren.utils.Trap.trap(select.Contains(".."));

			// remove each parent step along with the node before it
			string[] nodes = select.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
			for (int ind = 0; ind < nodes.Length; ind++)
			{
				if (nodes[ind] != "..")
					continue;
				nodes[ind] = null;
				int prev = ind - 1;
				while ((prev > 0) && (nodes[prev] == null))
					prev--;
				if (prev >= 0)
					nodes[prev] = null;
			}

			StringBuilder buf = new StringBuilder();
			foreach (string node in nodes.Where(node => node != null))
				buf.Append(node + "/");
			if (buf.ToString().EndsWith("/"))
				buf.Remove(buf.Length - 1, 1);
			return buf.ToString();
		}
	}
}
