/*
 * Holds the Day-From-DateTime call with one DateTime argument and converts between argument text
 * and call text. ParseFullOp stores each comma-separated piece in Args. GetCond joins Args back
 * into "Day-From-DateTime(...)", and SetOffset steps back from a position by Length.
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnDayFromDateTime : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Day-From-DateTime";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"DateTime", "", "", "" };
		/// <summary>
		/// "Day-From-DateTime" is 17 characters long.
		/// </summary>
		public int Length = 17;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 17 maps to offset 0, and an opPos of 20 maps to 3.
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
			
			// substring drops the last comma and Trim drops the leading space: {"t"} gives
			// Day-From-DateTime(t).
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
			// With a comma appended, every value, including the last, ends at a comma and is cut
			// the same way. After each cut, op resumes just past that comma.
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
