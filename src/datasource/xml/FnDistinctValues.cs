/*
 * Holds the Distinct-Values call with one Sequence argument and builds call text from stored
 * values. ParseFullOp ends each value at the next ')' rather than at a comma, though it keeps
 * looping while op still holds a comma. GetCond joins the non-null Args as "Distinct-Values(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnDistinctValues : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Distinct-Values";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"Sequence", "", "", "" };
		/// <summary>
		/// "Distinct-Values" is 15 characters long.
		/// </summary>
		public int Length = 15;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 15 gives an offset of 0.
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
			
			// Joining stops at the first null slot.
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
				
				else loc = op.IndexOf(',');
				// Each argument is the trimmed text before the split index (on later passes the
				// next comma), and the loop continues while a comma remains.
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
