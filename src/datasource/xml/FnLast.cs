/*
 * Keeps the text of a Last call, which has no argument labels. ParseFullOp still stores any
 * comma-separated pieces in Args, and GetCond prints them back as "Last(...)". SetOffset computes
 * the start of the name from a position behind it.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Size of evaluation context
	/// </summary>
	internal class FnLast : XPathFuncBase
	{
        /// <summary>
        /// Filled by ParseFullOp and read by GetCond up to the first null slot.
        /// </summary>
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Last";
        public string[] ArgsList = new string[] { "", "", "", "" };
        /// <summary>
        /// Four, the length of "Last"; SetOffset(4) gives offset 0.
        /// </summary>
        public int Length = 4;
		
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
        /// With empty text, one empty piece is stored, so GetCond later returns "Last()".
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
