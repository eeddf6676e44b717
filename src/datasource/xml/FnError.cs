/*
 * Holds the Error call, with arguments labelled Code, Description and Parameter, and converts
 * between argument text and call text. ParseFullOp stores each comma-separated piece in Args, in
 * order. GetCond wraps the non-null Args as "Error(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnError : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Error";
		public string[] Args = new string[4];
		/// <summary>
		/// One label for each argument, in order; the fourth slot has none.
		/// </summary>
		public string[] ArgsList = new String[]{"Code", "Description", "Parameter", "" };
		/// <summary>
		/// "Error" is 5 characters long.
		/// </summary>
		public int Length = 5;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 11 gives an offset of 6.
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
			
			// Stops at the first null, which follows the last stored value, or at the end of Args.
			while (i < Args.Length && Args[i] != null)
			{
				cond = cond + " " + Args[i] + ",";
				i++;
			}
			
			// {"c", "d", "p"} gives Error(c, d, p) once the trailing comma is cut and the leading
			// space trimmed.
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
			// The added comma closes the last value, so the loop takes it too.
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
