/*
 * Holds the Deep-Equal call, whose arguments are labelled Item, Item and Collation, and moves
 * between argument text and call text. ParseFullOp stores the comma-separated pieces in Args.
 * GetCond wraps Args, up to the first null, as "Deep-Equal(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnDeepEqual : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Deep-Equal";
		public string[] Args = new string[4];
		/// <summary>
		/// One label for each slot in argument order; the fourth slot has none.
		/// </summary>
		public string[] ArgsList = new String[]{"Item", "Item", "Collation", "" };
		/// <summary>
		/// "Deep-Equal" is 10 characters long.
		/// </summary>
		public int Length = 10;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 14 gives an offset of 4.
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
			
			// {"x", "y"} builds " x, y,", which becomes "x, y" and then Deep-Equal(x, y).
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
			// The text is trimmed before the comma is added, so " x,y " becomes "x,y," and splits
			// into "x" and "y".
			op = op.Trim() + ",";
			int loc;
			string val;
			int count = 0;
			
			//Loop while comma's are still in string
			while(count < Args.Length && op.IndexOf(',') != -1)
			{
				//find value
				loc = op.IndexOf(',');
				// The piece of op that remains before its first comma.
				val = op.Substring(0,loc);
				//clear spaces
				val = val.Trim();
				//add value to Args[]
				Args[count] = val;
				//remove added value from op
				op = op.Substring(loc+1);
				
				count++;
			}
		} // ParseFullOp ----------------------------
	}

} // ElraNo.net.obteren.arrow.datasource.xml namespace
