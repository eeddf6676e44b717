/*
 * Holds the Ends-With call, with arguments labelled Suffix and String, and moves between argument
 * text and call text. ParseFullOp splits the comma-separated text into trimmed Args. GetCond joins
 * Args, up to the first null, as "Ends-With(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnEndsWith : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Ends-With";
		public string[] Args = new string[4];
		/// <summary>
		/// Labels follow argument order: String for slot 0 and Suffix for slot 1.
		/// </summary>
		public string[] ArgsList = new String[]{"String", "Suffix", "", "" };
		/// <summary>
		/// "Ends-With" is 9 characters long.
		/// </summary>
		public int Length = 9;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 9 gives an offset of 0, the start of the name.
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
			
			// {"s", "t"} builds " s, t,", which is cut to " s, t" and trimmed, giving Ends-With(s,
			// t).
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
			// "s ,t" becomes "s ,t," and splits into "s" and "t".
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
