/*
 * Holds the Data call with one Item argument and moves between argument text and call text.
 * ParseFullOp splits the typed text at commas into trimmed Args entries. GetCond joins the
 * non-null entries into "Data(...)", and SetOffset uses Length to find where the name starts.
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnData : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Data";
		public string[] Args = new string[4];
		/// <summary>
		/// A label for each argument slot; only the first slot has one, "Item".
		/// </summary>
		public string[] ArgsList = new String[]{"Item", "", "", "" };
		/// <summary>
		/// "Data" is 4 characters long.
		/// </summary>
		public int Length = 4;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 10 gives an offset of 6.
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
			
			// From {"n"} the loop builds " n,"; cutting the comma and trimming leave "n", which
			// gives Data(n).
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
			op = op.Trim() + ",";
			int loc;
			string val;
			int count = 0;
			
			//Loop while comma's are still in string
			while(op.IndexOf(',') != -1)
			{
				//find value
				loc = op.IndexOf(',');
				// Everything up to the next comma forms one value, and op then continues after
				// that comma.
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
