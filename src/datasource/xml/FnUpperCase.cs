using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary>
	/// An XSLT Upper-Case function object.
	/// </summary>
	class FnUpperCase : XPathFuncBase
	{
		/// <summary>
		/// The function name [like 'fn:contains'].
		/// </summary>
		public string Func = "Upper-Case";

		/// <summary>
		/// The arguments [works thru 4 arguments for 'fn:contains(arg1, arg2, arg3, arg4)'].
		/// </summary>
		public string[] Args = new string[4];
		// <summary>
		// The argument labels [works thru 4 arguments for 'fn:contains(string, substr, collation)'].
		// </summary>
		public string[] ArgsList = new[] { "String", "", "", "" };
		// <summary>
		// The argument offset from the start of the expression.
		// </summary>
		public int offset;
		/// <summary>
		/// This is the offset of the function in the expression it is part of.
		/// </summary>
		/// <returns></returns>
		public int GetOffset() { return offset; }
		/// <summary>
		/// Sets the op position.
		/// </summary>
		/// <param name="opPos">The op position.</param>
		public void SetOffset(int opPos) { offset = opPos - Length; }

		/// <summary>
		/// Returns the XSLT string that starts this function.
		/// </summary>
		/// <returns></returns>
		public string GetFunc() { return Func; }
		/// <summary>
		/// Returns the XSLT arguments (elements) for the function. These arguments are specific to this kind of Function.
		/// </summary>
		/// <returns></returns>
		public string[] GetArgs() { return Args; }
		/// <summary>
		/// Returns the XSLT Argument name of the arguments for the function. These arguments are specific to this kind of Function.
		/// </summary>
		/// <returns></returns>
		public string[] GetArgsList() { return ArgsList; }
		/// <summary>
		/// The number of characters in the function [Func] string.
		/// </summary>
		public int Length = 10;
		/// <summary>
		/// Returns the length of the entire function string.
		/// </summary>
		/// <returns></returns>
		public int GetLength() { return Length; }

		/// <summary>
		/// Returns the XSLT string needed for xsl:when in a Choose when.
		/// </summary>
		/// <returns></returns>
		public string GetCond()
		{
			int i = 0;
			string cond = "";
			while (i < Args.Length && Args[i] != null)
			{
				cond = cond + " " + Args[i] + ",";
				i++;
			}

			cond = Func + "(" + cond.substring(0, cond.Length - 1).Trim() + ")";
			return cond;
		}

		/// <summary>
		/// Parses the full op.
		/// </summary>
		public void ParseFullOp(string fullOp)
		{
			string fo = fullOp;
			fo = fo.Trim() + ",";
			int arg = 0;
			while (fo.IndexOf(',') != -1)
			{
				int idx = fo.IndexOf(',');
				string sub = fo.Substring(0, idx);
				sub = sub.Trim();

				if (arg < Args.Length)
					Args[arg] = sub;
				
				fo = fo.Substring(idx + 1);
				arg++;
			}
		}
	}
}
