/*
 * Represents an IDref call with ID and Node argument labels. ParseFullOp cuts the argument text at
 * each comma and stores the trimmed parts in Args. GetCond joins the non-null parts as "IDref(a,
 * b)", and offset records the call's start position.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Nodes with matching ID references
	/// </summary>
	internal class FnIDref : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "IDref";
        public string[] ArgsList = new string[] { "ID", "Node", "", "" };
        /// <summary>
        /// Matches the five characters of "IDref"; SetOffset relies on this to step back from opPos
        /// to the start of the name.
        /// </summary>
        public int Length = 5;
		
		public int GetOffset()
		{
			return offset;
		}
		public void SetOffset(int opPos)
		{
			offset = opPos - Length;
		}
        public string GetFunc()
        {
            return Func;
        }
        public string[] GetArgs()
        {
            return Args;
        }
        public string[] GetArgsList()
        {
            return ArgsList;
        }
        public int GetLength()
        {
            return Length;
        }
		public string GetCond()
		{
			int i = 0;
			string result = "";
			while (i < Args.Length && Args[i] != null)
			{
				result = result + " " + Args[i] + ",";
				i++;
			}
			result = Func + "(" + result.Substring(0, result.Length - 1).Trim() + ")";
			return result;
		}

        public void ParseFullOp(string fullOp)
        {
            String des = fullOp;

            des = des.Trim() + ",";
            int pos;
            String subs;
            int argsCount = 0;


            // Each pass removes one comma-ended piece from the front of des, and the loop ends
            // once the appended final comma is consumed.
            while (des.IndexOf(',') != -1)
            {
               

                pos = des.IndexOf(',');
                subs = des.Substring(0, pos);
                subs = subs.Trim();
                if (argsCount < Args.Length)
                    Args[argsCount] = subs;

                des = des.Substring(pos + 1);
                

                argsCount++;
            }
        }
	}
}
