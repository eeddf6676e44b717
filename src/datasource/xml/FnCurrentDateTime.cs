/*
 * Holds the Current-DateTime call, which has no argument labels, and moves between argument text
 * and full call text. ParseFullOp stores comma-separated values in Args in their typed order.
 * GetCond wraps those values back into "Current-DateTime(...)", and SetOffset steps back from a
 * position by Length.
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnCurrentDateTime : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Current-DateTime";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"", "", "", "" };
		/// <summary>
		/// The character count of "Current-DateTime", which SetOffset uses to step back from opPos.
		/// </summary>
		public int Length = 16;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 40 gives an offset of 24, since the name is 16 characters long.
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
			
			// Each value adds " v,", so the last comma is cut and the leading space trimmed: {"p"}
			// gives Current-DateTime(p).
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
				// Takes the text before the next comma and trims it: "p , q," yields "p" first and
				// then "q".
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
