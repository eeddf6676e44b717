/*
 * Holds the Context-Item call, which has no argument labels, and converts between typed argument
 * text and the full call text. ParseFullOp splits the text at commas into Args. GetCond reads Args
 * back to build "Context-Item(...)", and Length feeds SetOffset.
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnContextItem : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Context-Item";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"", "", "", "" };
		/// <summary>
		/// Matches the character count of "Context-Item", which is 12.
		/// </summary>
		public int Length = 12;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// If opPos is the index just past the name, offset is where the name starts: 30 - 12 =
			// 18.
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
			
			while (i < Args.Length && Args[i] != null)
			{
				cond = cond + " " + Args[i] + ",";
				i++;
			}
			
			// Cuts the trailing comma, then trims the spaces: {"a", "b"} gives " a, b," and then
			// Context-Item(a, b).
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
			// Empty text becomes "," and stores one empty value, which GetCond renders as
			// Context-Item().
			op = op.Trim() + ",";
			int loc;
			string val;
			int count = 0;
			
			//Loop while comma's are still in string
			while(op.IndexOf(',') != -1)
			{
				//find value
				loc = op.IndexOf(',');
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
