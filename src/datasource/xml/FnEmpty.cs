/*
 * Holds the Empty call and converts between typed arguments and call text, labelling however many
 * values are typed. ParseFullOp counts the commas and replaces Args and ArgsList with arrays sized
 * to fit. It then stores each comma-separated value and labels it "Item". GetCond joins the values
 * into "Empty(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnEmpty : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Empty";
		public string[] Args = new string[4];
		public string[] ArgsList = new String[]{"", "", "", "" };
		/// <summary>
		/// "Empty" has 5 characters.
		/// </summary>
		public int Length = 5;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 5 gives an offset of 0.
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
				// Counts the commas in the untrimmed input; Trim removes only whitespace, so the
				// count matches op.
				if (fullOp[c] == ',')
					count++;
			}
			
			//resize Args and ArgsList
			Args = new String[count + 2];
			// Both arrays get one slot per value plus one. "a, b" has one comma, so each array has
			// length 3, and Args[2] stays null to end GetCond's loop.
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
				
				// Every typed value is labelled "Item".
				ArgsList[count] = "Item";
				
				count++;
			}
			// count now equals the number of values, which is still inside the array, so the label
			// list ends with a blank.
			ArgsList[count] = "";
		} // ParseFullOp ----------------------------
	}

} // ElraNo.net.obteren.arrow.datasource.xml namespace
