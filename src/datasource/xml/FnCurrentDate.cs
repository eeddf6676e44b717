/*
 * Holds the Current-Date call, which takes no argument labels, and turns typed argument text into
 * stored values and back into call text. ParseFullOp fills Args by splitting at commas. GetCond
 * joins the non-null entries as "Current-Date(...)", and SetOffset uses Length to place the name.
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnCurrentDate : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Current-Date";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"", "", "", "" };
		/// <summary>
		/// "Current-Date" has 12 characters.
		/// </summary>
		public int Length = 12;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// For an opPos of 12, just after a name at the very start, offset is 0.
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
			
			// Joining stops at the first null, so slots that ParseFullOp never filled are left
			// out.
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
			// Appending a comma lets the final value be cut like the others: "x" becomes "x," and
			// Args[0] is set to "x".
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
