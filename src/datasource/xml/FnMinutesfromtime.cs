/*
 * Keeps a Minutes-from-time call with one Time argument. ParseFullOp splits the argument text at
 * commas into trimmed Args, and GetCond rebuilds it as "Minutes-from-time(...)". The offset marks
 * the start of the name as computed by SetOffset.
 */
using System;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Minute value from xs:time
	/// </summary>
	internal class FnMinutesfromtime : XPathFuncBase
	{
        /// <summary>
        /// Four slots; GetCond reads them until one is null.
        /// </summary>
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Minutes-from-time";
        public string[] ArgsList = new string[] { "Time", "", "", "" };
        /// <summary>
        /// Seventeen, the length of "Minutes-from-time"; opPos 20 gives offset 3.
        /// </summary>
        public int Length = 17;
		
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


            // Repeated calls overwrite Args from slot 0 but do not clear later slots, so extra
            // parts from an earlier parse remain for GetCond.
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
