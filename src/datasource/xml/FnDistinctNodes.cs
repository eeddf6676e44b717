/*
 * Holds the Distinct-Nodes call with one Node argument and converts between typed text and call
 * text. ParseFullOp splits the text at commas into trimmed values in Args. GetCond rebuilds
 * "Distinct-Nodes(...)" from those values.
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnDistinctNodes : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Distinct-Nodes";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"Node", "", "", "" };
		/// <summary>
		/// The name length, 14 characters in "Distinct-Nodes".
		/// </summary>
		public int Length = 14;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 50 gives an offset of 36.
			offset = opPos - Length;
		} // SetOffset ----------------------------
		
		public string GetFunc()
		{
			return Func;
		} // GetFunc ----------------------------
		
		public string[] GetArgs()
		{
			return Args;
		} // GetArgs ----------------------------
		
		public string[] GetArgsList()
		{
			return ArgsList;
		} // GetArgsList ----------------------------
		
		public int GetLength()
		{
			return Length;
		} // GetLength ----------------------------
		
		public string GetCond()
		{
			int i = 0;
			string cond = "";
			
			// Only non-null entries, starting from slot 0, are joined.
			while (i < Args.Length && Args[i] != null)
			{
				cond = cond + " " + Args[i] + ",";
				i++;
			}
			
			// The loop's trailing comma is cut before Trim: {"n1", "n2"} gives Distinct-Nodes(n1,
			// n2).
			cond = Func + "(" + cond.substring(0, cond.Length - 1).Trim() + ")";
			return cond;
		} // GetCond ----------------------------
		
		/* Parse through Args and store
		 * values in Args[].
		 */
		public void ParseFullOp(string fullOp)
		{
			//parse through args and break them into seperate arguments
			string op = fullOp;
			// "n1 ,n2" becomes "n1 ,n2,", and the loop stores "n1" and "n2".
			op = op.Trim() + ",";
			int loc;
			string val;
			int count = 0;
			
			//Loop while comma's are still in string
			while(op.IndexOf(',') != -1)
			{
				//find value
				loc = op.IndexOf(',');
				// The value runs to the next comma. op is then cut just after that comma, so each
				// pass sees a shorter string.
				val = op.Substring(0,loc);
				//clear spaces
				val = val.Trim();
				//add value to Args[]
				if (count < Args.Length)
					Args[count] = val;
				//remove added value from op
				op = op.Substring(loc+1);
				
				count++;
			}
		} // ParseFullOp ----------------------------
	}

} // ElraNo.net.obteren.arrow.datasource.xml namespace
