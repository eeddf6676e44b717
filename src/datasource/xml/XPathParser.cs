using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary>
	/// Parse an XPath string. Breaks every command & values into fields and tokens.
	/// </summary>
	public class XPathParser
	{
		/// <summary>
		/// An operation to be performed on an XML tree. An XPath select can be broken into a set of SelectBase that operate on the tree.
		/// </summary>
		public abstract class SelectBase
		{
		}

		/// <summary>
		/// Sort the results before finishing.
		/// </summary>
		public class SelectOrder : SelectBase
		{
		    private readonly string node;
		    private readonly bool ascending;

		    /// <summary>
		/// Initializes a new instance of the <see cref="SelectOrder"/> class. private to force those who want to construct this to do it via the Parse interface.
		/// </summary>
		/// <param name="node">The node with the thing to order by.</param>
		/// <param name="ascending">If true, sort ascending, else sort descending.</param>
        internal SelectOrder(string node, bool ascending)
			{
				this.node = node;
				this.ascending = ascending;
			}
	
			/// <summary>
			/// Gets the node with the thing to order by.
			/// </summary>
			/// <value>
			/// The node with the thing to order by.
			/// </value>
			public string Node
			{
				get { return node; }
			}

			/// <summary>
			/// Gets a value indicating whether [ascending] to sort ascending.
			/// </summary>
			public bool Ascending
			{
				get { return ascending; }
			}
		}

		/// <summary>
		/// Select the named node.  Noe group to be selected is in brackets.
		/// </summary>
		public class SelectNode : SelectBase
		{
		    private readonly string node;

		    /// <summary>
		/// Initializes a new instance of the <see cref="SelectNode"/> class. private to force those who want to construct this to do it via the Parse interface.
		/// </summary>
		/// <param name="node">The XPath node to select.</param>
        internal SelectNode(string node)
			{
				this.node = node;
			}

			/// <summary>
			/// Gets the node.
			/// </summary>
			/// <value>
			/// The node.
			/// </value>
			public string Node
			{
				get { return node; }
			}
		}

		/// <summary>
		/// Select the given list of operations between brackets in XPath.
		/// </summary>
		public class SelectBoolGroup : SelectBase
		{
			/// <summary>
			/// operation to perform on the select contained below this select.
			/// </summary>
			public enum BOOL_CODE
			{
				/// <summary>
				/// logically and the operatators associated with this select.
				/// </summary>
				AND,			
						   
				/// <summary>
				/// logically or the operatators associated with this select.
				/// </summary>
				OR,			
			};

			private BOOL_CODE boolCode;
		    private readonly List<SelectBase> operations;

		    /// <summary>
			/// Initializes a new instance of the <see cref="SelectBoolGroup"/> class. private to force those who want to construct this to do it via the Parse interface.
			/// </summary>
            internal SelectBoolGroup()
			{
				operations = new List<SelectBase>();
			}

			/// <summary>
			/// Gets or sets the operation to perform on the select contained below this select.
			/// </summary>
			/// <value>
			/// The operation to perform on the select contained below this select.
			/// </value>
			public BOOL_CODE BoolCode
			{
				get { return boolCode; }
				set { boolCode = value; }
			}

			/// <summary>
			/// Gets the list of operations.
			/// </summary>
			public List<SelectBase> Operations
			{
				get { return operations; }
			}
		}

		/// <summary>
		/// Select the given list of operations between brackets in XPath.
		/// </summary>
		public class SelectCompare : SelectBase
		{
			/// <summary>
			/// The comparisons that can be performed. NOTE: some engines vaillay so always double check any add by looking in the Driver API docs under Expression.
			/// </summary>
            public enum OP_CODE
			{
				/// <summary>
				/// does value of node equal var?
				/// </summary>
				EQUAL,			
						  
				/// <summary>
				///  does value of node != value of var?
				/// </summary>
				NOT_EQUAL,		
							
				/// <summary>
				/// is value of node > value of var?
				/// </summary>
				GREATER,		
							 
				/// <summary>
				///  is value of node >= value of var?
				/// </summary>
				GREATER_EQUAL,	
								
				/// <summary>
				///  is value of node &lt; value of var?
				/// </summary>
				LESS,			
							
				/// <summary>
				///  is value of node &lt;= value of var?
				/// </summary>
				LESS_EQUAL,		
										  
				/// <summary>
				///  <b>LIKELY NOT WORK WITH MOST DB's.</b> does node contain var?
				/// </summary>
				CONTAINS,		
							
				/// <summary>
				///  <b>LIKELY NOT WORK WITH MOST DB's.</b> does value of node start with var?
				/// </summary>
				STARTS_WITH,	
							
			};
		    private readonly string nodes;
		    private readonly OP_CODE opCode;
		    private readonly string var;

		    internal SelectCompare(string cmd)
			{
				cmd = cmd.Trim();
				if (cmd.StartsWith("contains(") && cmd.EndsWith(")"))
				{
					cmd = cmd.Substring(9, cmd.Length - 10).Trim();
					int comma = cmd.IndexOf(',');
					nodes = cmd.Substring(0, comma).Trim();
					opCode = OP_CODE.CONTAINS;
					var = cmd.Substring(comma + 1).Trim();
					if (var.StartsWith("'") && var.EndsWith("'"))
						var = var.Substring(1, var.Length - 2);
					return;
				}
				if (cmd.StartsWith("starts-with(") && cmd.EndsWith(")"))
				{
					cmd = cmd.Substring(12, cmd.Length - 13).Trim();
					int comma = cmd.IndexOf(',');
					nodes = cmd.Substring(0, comma).Trim();
					opCode = OP_CODE.STARTS_WITH;
					var = cmd.Substring(comma + 1).Trim();
					if (var.StartsWith("'") && var.EndsWith("'"))
						var = var.Substring(1, var.Length - 2);
					return;
				}
				int idx = cmd.IndexOfAny(new[] {'=', '!', '<', '>'});
				int idxOp = idx + 1;
				while ((idxOp < cmd.Length) && ("=!<>".IndexOf(cmd[idxOp]) >= 0))
					idxOp++;
				if ((idx == -1) || (idxOp == 0))
				{
					Kailua.net.obteren.utils.Trap.trap();
					return;
				}
				this.nodes = cmd.Substring(0, idx).Trim();
				var = cmd.Substring(idxOp).Trim();
				if (var.StartsWith("'") && var.EndsWith("'"))
					var = var.Substring(1, var.Length - 2);
				string op = cmd.Substring(idx, idxOp-idx);
				if (op == "=")
					opCode = OP_CODE.EQUAL;
				else if (op == "!=")
					opCode = OP_CODE.NOT_EQUAL;
				else if (op == "<")
					opCode = OP_CODE.LESS;
				else if (op == "<=")
					opCode = OP_CODE.LESS_EQUAL;
				else if (op == ">")
					opCode = OP_CODE.GREATER;
				else if (op == ">=")
					opCode = OP_CODE.GREATER_EQUAL;
			}

		    /// <summary>
			/// Gets the node to be compared.
			/// </summary>
			/// <value>
			/// The node to be compared.
			/// </value>
			public string Node
		    {
		        get { return nodes; }
		    }

		    /// <summary>
			/// Gets the operation to be performed.
			/// </summary>
			/// <value>
			/// The operation to be performed.
			/// </value>
			public OP_CODE Operation
			{
				get { return opCode; }
			}

			/// <summary>
			/// Gets the value to be compared with the node.
			/// </summary>
			public string Variable
			{
				get { return var; }
			}
		}

		private static readonly Regex regexOrderBy = new Regex("[\r\n\t ]+order[\r\n\t ]+by[\r\n\t ]+", RegexOptions.IgnoreCase);

		/// <summary>
		/// Parses the specified x path.
		/// </summary>
		/// <param name="xpath">The x path.</param>
		/// <returns></returns>
		public static List<SelectBase> Parse(string xpath)
		{
			List<SelectBase> ops = new List<SelectBase>();
			if ((xpath == null) || (xpath.Trim().Length == 0))
				return ops;

			// tokenize
			string order = null;
			Match match = regexOrderBy.Match(xpath);
			if (match.Success)
			{
				order = xpath.Substring(match.Index + match.Length).Trim();
				xpath = xpath.Substring(0, match.Index).Trim();
			}

			Regex r = new Regex("([\\[\\]])");
			string[] tokens = r.Split(xpath.Trim());

			// states: 0=none, 1=[, 2=boolean group
			int on = 0;
			foreach (string token in tokens.Where(tok => tok.Length != 0))
			{
				if (token == "[")
				{
					if (on != 0)
					{
						Kailua.net.obteren.utils.Trap.trap();
						return ops;
					}
					on = 1;
					continue;
				}
					
				if (token == "]")
				{
					if (on != 2)
					{
						Kailua.net.obteren.utils.Trap.trap();
						return ops;
					}
					on = 0;
					continue;
				}
					
				// if we are not in a bracket we are a select
				if (on == 0)
				{
					ops.Add(new SelectNode(token));
					continue;
				}
					
				// if we are in bracket we are a boolean group
				if (on != 1)
				{
					Kailua.net.obteren.utils.Trap.trap();
					return ops;
				}
					
				var g = new SelectBoolGroup();
				ops.Add(g);
				var groups = new List<SelectBoolGroup> {g};
				Regex b = new Regex("([\\(\\)])");
				string[] btoks = b.Split(token.Trim());
				// we are in a boolean group. Split the group into sub-groups.
				on = 2;
				int count = 0;
				int multiStatement = 0;		// 1=contains, 2=starts-with
				foreach (string btok in btoks)
				{
					string btok2 = btok.Trim();
					if (btok2.Length == 0)
						continue;

					if (btok2 == "(")
					{
						if (multiStatement != 0)
							continue;
						count += 1;
						if (count <= groups.Count) continue;
						var g2 = new SelectBoolGroup();
						// always bind sub-groups to last group
						groups[groups.Count - 1].Operations.Add(g2);
						groups.Add(g2);
						continue;
					}
					if (btok2 == ")")
					{
						if (multiStatement != 0)
							multiStatement = 0;
						else
						{
							count -= 1;
							while (count < groups.Count - 1)
								groups.RemoveAt(groups.Count - 1);
						}
						continue;
					}
					if (btok2 == "or")
					{
						groups[groups.Count-1].BoolCode = SelectBoolGroup.BOOL_CODE.OR;
						continue;
					}
					if (btok2 == "and")
					{
						groups[groups.Count-1].BoolCode = SelectBoolGroup.BOOL_CODE.AND;
						continue;
					}
					if (btok2 == "contains")
					{
						multiStatement = 1;
						continue;
					}
					if (btok2 == "starts-with")
					{
						multiStatement = 2;
						continue;
					}
						
					while ((groups.Count > count) && (count > 1))
					{
						Kailua.net.obteren.utils.Trap.trap();
						groups.RemoveAt(groups.Count-1);
					}
						
					switch (multiStatement)
					{
						case 1:
							btok2 = "contains(" + btok2 + ")";
							break;
						case 2:
							btok2 = "starts-with(" + btok2 + ")";
							break;
					}
					SelectCompare cmd = new SelectCompare(btok2);
					groups[groups.Count - 1].Operations.Add(cmd);
				}
			}

		    // is there an order by?
			if (!String.IsNullOrEmpty(order))
			{
				string[] orderT = order.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string orde in orderT)
				{
					string ord = orde.Trim();
					if (ord.Length == 0)
						continue;
					bool asc = true;
					if (ord.EndsWith(" descending"))
					{
						asc = false;
						ord = ord.Substring(0, ord.Length - 11).Trim();
					}
					else if (ord.EndsWith(" ascending"))
					{
						Kailua.net.obteren.utils.Trap.trap();
						ord = ord.Substring(0, ord.Length - 10).Trim();
					}
					if (ord.Length > 0)
						ops.Add(new SelectOrder(ord, asc));
				}
			}

			return ops;
		}
	}
}
