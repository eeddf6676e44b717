/*
 * Holds the Exists call and converts typed arguments into stored values and labels, and back into
 * call text. ParseFullOp counts the commas to size fresh Args and ArgsList arrays. It then fills
 * Args with the trimmed comma-separated values and labels each one "Item". GetCond wraps the
 * values as "Exists(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnExists : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Exists";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"", "", "", "" };
		/// <summary>
		/// "Exists" is 6 characters long.
		/// </summary>
		public int Length = 6;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 10 gives an offset of 4.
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
			
			while (Args[i] != null)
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
			int count = 0;
			
			//count how many commas are in the string
			for(int c = 0; c < fullOp.Length; c++)
			{
				// The comma count, taken on the untrimmed input, is one less than the number of
				// values.
				if (fullOp[c] == ',')
					count++;
			}
			
			//resize Args and ArgsList
			Args = new String[count + 2];
			// With three values, "a, b, c", the two commas give arrays of length 4, so Args[3]
			// stays null and ends GetCond's loop.
			ArgsList = new String[count + 2];
			
			int loc;
			string val;
			// count is reset so that it indexes the slots as the values are stored.
			count = 0;
			
			//Loop while comma's are still in string
			while(op.IndexOf(',') != -1)
			{
				//find value
				loc = op.IndexOf(',');
				val = op.Substring(0,loc);
				//clear spaces
				val = val.Trim();
				
				//add value to Args[]
				Args[count] = val;
				//remove added value from op
				op = op.Substring(loc+1);
				
				ArgsList[count] = "Item";
				
				count++;
			}
			// A blank label after the last "Item" entry.
			ArgsList[count] = "";
		} // ParseFullOp ----------------------------
	}

} // ElraNo.net.obteren.arrow.datasource.xml namespace
