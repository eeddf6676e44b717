/*
 * Holds the Doc call with one URI argument and moves between argument text and call text.
 * ParseFullOp breaks the typed text at commas into Args. GetCond joins Args, up to the first null,
 * into "Doc(...)", and SetOffset uses Length to find where the name starts.
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnDoc : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Doc";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"URI", "", "", "" };
		/// <summary>
		/// "Doc" is 3 characters long.
		/// </summary>
		public int Length = 3;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 8 gives an offset of 5.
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
			
			// {"u"} builds " u,", which becomes "u" once the comma is cut and the space trimmed,
			// giving Doc(u).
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
			// Appending a comma means every value, including the last, ends at a comma.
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
				
				// count advances one slot per value, so the values land in Args[0], Args[1] and so
				// on, in input order.
				count++;
			}
		} // ParseFullOp ----------------------------
	}

} // ElraNo.net.obteren.arrow.datasource.xml namespace
