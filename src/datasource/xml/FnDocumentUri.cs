/*
 * Holds the Document-Uri call with one Node argument and converts between typed text and call
 * text. ParseFullOp stores the comma-separated values in Args, in order. GetCond reads them back
 * into "Document-Uri(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnDocumentUri : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Document-Uri";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"Node", "", "", "" };
		/// <summary>
		/// Matches the length of "Document-Uri", which is 12 characters.
		/// </summary>
		public int Length = 12;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 12 gives an offset of 0; an opPos of 22 gives 10.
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
			
			// The first null marks the end of the stored values.
			while (i < Args.Length && Args[i] != null)
			{
				cond = cond + " " + Args[i] + ",";
				i++;
			}
			
			// Cutting the final character removes the comma left by the last value, and Trim then
			// drops the leading space.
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
			// Empty input gives "," and a single empty value, so the call text becomes
			// Document-Uri().
			op = op.Trim() + ",";
			int loc;
			string val;
			int count = 0;
			
			//Loop while comma's are still in string
			while(op.IndexOf(',') != -1)
			{
				//find value
				loc = op.IndexOf(',');
				// The text before the next comma; it is trimmed on the next line.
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
