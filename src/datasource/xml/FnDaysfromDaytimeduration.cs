/*
 * Holds the Days-from-Daytimeduration call with one DayTimeDuration argument and converts between
 * typed text and call text. ParseFullOp splits the text at commas into Args, in order. GetCond
 * turns the non-null Args into "Days-from-Daytimeduration(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnDaysfromDaytimeduration : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Days-from-Daytimeduration";
		public string[] Args = new string[4];
		/// <summary>
		/// Only the first argument slot carries a label.
		/// </summary>
		public string[] ArgsList = new String[]{"DayTimeDuration", "", "", "" };
		/// <summary>
		/// "Days-from-Daytimeduration" has 25 characters.
		/// </summary>
		public int Length = 25;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 30 gives an offset of 5, the start of a 25-character name that ends
			// there.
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
			
			// Each stored value adds a space, the value and a comma.
			while (i < Args.Length && Args[i] != null)
			{
				cond = cond + " " + Args[i] + ",";
				i++;
			}
			
			// " a," becomes "a" after the comma is cut and the space trimmed, so the call reads
			// Days-from-Daytimeduration(a).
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
				// The value before the next comma; the spaces around it are trimmed on the next
				// line.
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
