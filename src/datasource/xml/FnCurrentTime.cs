/*
 * Holds the Current-Time call, which has no labelled arguments, and converts between argument text
 * and call text. ParseFullOp breaks the text at commas and stores each trimmed piece in Args.
 * GetCond puts the pieces back together between "Current-Time(" and ")".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnCurrentTime : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Current-Time";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"", "", "", "" };
		/// <summary>
		/// The same as the length of "Current-Time", which is 12.
		/// </summary>
		public int Length = 12;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// Steps back from opPos by the length of the name: 25 - 12 = 13.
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
			// Only the surrounding whitespace is trimmed before the comma is added. Input of "  "
			// therefore becomes ",", which yields one empty value and the call text
			// Current-Time().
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
				
				// count indexes the next free Args slot and advances once for each value found.
				count++;
			}
		} // ParseFullOp ----------------------------
	}

} // ElraNo.net.obteren.arrow.datasource.xml namespace
