/*
 * Holds the Day-From-Date call with one Date argument and converts between typed arguments and
 * call text. ParseFullOp fills Args from comma-separated text, keeping the typed order. GetCond
 * reads Args until it reaches a null and wraps them as "Day-From-Date(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnDayFromDate : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Day-From-Date";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"Date", "", "", "" };
		/// <summary>
		/// The length of "Day-From-Date", which is 13 characters.
		/// </summary>
		public int Length = 13;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// A name that ends at opPos 13 starts at offset 0.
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
			
			// A null entry ends the list, so the values must sit in consecutive slots starting at
			// 0, which is how ParseFullOp stores them.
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
			op = op.Trim() + ",";
			int loc;
			string val;
			int count = 0;
			
			//Loop while comma's are still in string
			while(op.IndexOf(',') != -1)
			{
				//find value
				loc = op.IndexOf(',');
				// For "d1, d2" the trimmed pieces are "d1" and then "d2", stored in Args[0] and
				// Args[1].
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
