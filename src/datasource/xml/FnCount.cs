/*
 * Holds the Count call with one Sequence argument and builds the call text from stored values.
 * Unlike the comma-based parsers, ParseFullOp ends each value at the next ')' rather than at the
 * next comma. The loop still runs as long as op holds a comma. GetCond joins Args back into
 * "Count(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnCount : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Count";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"Sequence", "", "", "" };
		/// <summary>
		/// Five characters, the length of "Count"; SetOffset subtracts it, so an opPos of 9 gives
		/// an offset of 4.
		/// </summary>
		public int Length = 5;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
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
			op = op.Trim() + ",";
			int loc;
			string val;
			int count = 0;
			
			//Loop while comma's are still in string
			while(op.IndexOf(',') != -1)
			{
				//find value
				if (count == 0)
				{
					// On the first pass only, the split index is set one past the first closing
					// parenthesis, so the first argument is the whole parenthesized sequence.
					loc = op.IndexOf(')') + 1;
				}
				
				// Each argument is the trimmed text before the split index (on later passes the
				// next comma), and the loop continues while a comma remains.
				else loc = op.IndexOf(',');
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
