/*
 * Represents a Month-from-date call with one Date argument. ParseFullOp splits the argument text
 * at commas into trimmed Args, and GetCond prints the non-null slots back as
 * "Month-from-date(...)". GetOffset reports where the name begins, as set by SetOffset.
 */
using System;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Month component from xs:date
	/// </summary>
	internal class FnMonthfromdate : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Month-from-date";
        public string[] ArgsList = new string[] { "Date", "", "", "" };
        /// <summary>
        /// Fifteen, the length of "Month-from-date"; opPos 15 gives offset 0.
        /// </summary>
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
		/// <summary>
		/// Requires Args[0] from an earlier ParseFullOp call; Args "$date" gives
		/// "Month-from-date($date)".
		/// </summary>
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


            // The text "$date" becomes "$date," and one pass stores "$date"; with "" the stored
            // argument is empty.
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
