/*
 * Holds the Escape-Uri call with one URI argument and converts between typed text and call text.
 * ParseFullOp splits the text at commas into trimmed Args. GetCond builds "Escape-Uri(...)" from
 * the non-null entries.
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnEscapeUri : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Escape-Uri";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"URI", "", "", "" };
		/// <summary>
		/// "Escape-Uri" is 10 characters long.
		/// </summary>
		public int Length = 10;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 16 gives an offset of 6.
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
			
			// Each value is added as a space, the value and a comma.
			while (i < Args.Length && Args[i] != null)
			{
				cond = cond + " " + Args[i] + ",";
				i++;
			}
			
			// {"u"} gives " u,", which becomes "u" and then Escape-Uri(u).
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
			// Spaces around the whole text are removed first, and the added comma then ends the
			// final value.
			op = op.Trim() + ",";
			int loc;
			string val;
			int count = 0;
			
			//Loop while comma's are still in string
			while(op.IndexOf(',') != -1)
			{
				//find value
				loc = op.IndexOf(',');
				// The piece before the next comma. op is then cut after that comma, so it shrinks
				// on each pass.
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
