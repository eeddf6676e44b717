/*
 * Stores the argument text of an Input call for the designer and turns it back into condition
 * text. ParseFullOp splits the text at commas into Args. GetCond writes "Input(...)" from the
 * slots up to the first null, and SetOffset derives the start of the name from a later position.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> An input source when calling the fn:document function
	/// </summary>
	internal class FnInput : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Input";
        public string[] ArgsList = new string[] { "", "", "", "" };
        /// <summary>
        /// Five, the length of "Input"; SetOffset(20) yields offset 15.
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

        /// <summary>
        /// Each trimmed piece lands in the next Args slot, so "x,y" sets Args[0] to "x" and Args[1]
        /// to "y", and stops once the appended comma is used up.
        /// </summary>
        public void ParseFullOp(string fullOp)
        {
            String des = fullOp;

            des = des.Trim() + ",";
            int pos;
            String subs;
            int argsCount = 0;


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
