/*
 * Models an Hours-from-time call for condition text. ParseFullOp fills Args with one trimmed piece
 * per comma-separated part, and GetCond turns the filled slots back into "Hours-from-time(...)".
 * The offset, set from a caller's position, marks where the name starts.
 */
using System;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Hour value from xs:time
	/// </summary>
	internal class FnHoursfromtime : XPathFuncBase
	{
        /// <summary>
        /// Four slots, so a call holds at most four parsed arguments; slots never written stay
        /// null, and GetCond stops at the first of them.
        /// </summary>
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Hours-from-time";
        public string[] ArgsList = new string[] { "Time", "", "", "" };
        public int Length = 15;
		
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
        /// Empty text still produces one argument: "" becomes ",", so Args[0] is "" and GetCond
        /// later gives "Hours-from-time()".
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
