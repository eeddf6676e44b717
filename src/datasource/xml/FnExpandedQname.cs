/*
 * Holds the Expanded-Qname call, with arguments labelled URI and Local Name, and moves between
 * argument text and call text. ParseFullOp stores the comma-separated values in Args, in order.
 * GetCond joins them, up to the first null, as "Expanded-Qname(...)".
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnExpandedQname : XPathFuncBase
	{
		public int offset = 0000;
		
		public string Func = "Expanded-Qname";
		public string[] Args = new string[4];
		/// <summary>
		/// Slot 0 is labelled URI and slot 1 Local Name; the rest have no label.
		/// </summary>
		public string[] ArgsList = new String[]{"URI", "Local Name", "", "" };
		/// <summary>
		/// "Expanded-Qname" has 14 characters.
		/// </summary>
		public int Length = 14;
		
		public int GetOffset()
		{
			return offset;
		} // GetOffset ----------------------------
		
		public void SetOffset(int opPos)
		{
			// An opPos of 14 gives an offset of 0.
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
			
			// Stops at the first null slot.
			while (i < Args.Length && Args[i] != null)
			{
				cond = cond + " " + Args[i] + ",";
				i++;
			}
			
			// {"u", "n"} yields Expanded-Qname(u, n) after the trailing comma is cut and the
			// leading space trimmed.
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
			// "u , n" becomes "u , n," and splits into "u" and "n".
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
