/*
 * Holds the Exactly-one call and converts between typed arguments and call text, sizing its arrays
 * to the number of values typed. ParseFullOp counts the commas and makes new Args and ArgsList
 * arrays two longer than that count. It stores each comma-separated value with the label "Item"
 * and ends the labels with a blank. GetCond joins the values as "Exactly-one(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnExactlyone : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Exactly-one";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"", "", "", "" };
		/// <summary>
		/// "Exactly-one" is 11 characters long.
		/// </summary>
		public int Length = 11;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 11 gives an offset of 0.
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
				if (fullOp[c] == ',')
					count++;
			}
			
			//resize Args and ArgsList
			Args = new String[count + 2];
			// "x" has no commas, so both arrays get length 2: Args[0] is set to "x" and Args[1]
			// stays null, which ends GetCond's loop.
			ArgsList = new String[count + 2];
			
			int loc;
			string val;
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
				
				// Each value gets the label "Item".
				ArgsList[count] = "Item";
				
				count++;
			}
			// count is one past the last value but still inside the array, so this blank closes
			// the label list.
			ArgsList[count] = "";
		} // ParseFullOp ----------------------------
	}

} // ElraNo.net.obteren.arrow.datasource.xml namespace
