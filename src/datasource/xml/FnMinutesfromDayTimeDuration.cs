/*
 * Represents a Minutes-from-DayTimeDuration call labelled with DayTimeDuration. ParseFullOp fills
 * Args with trimmed comma-separated parts, and GetCond prints the filled slots as
 * "Minutes-from-DayTimeDuration(...)". The offset methods keep the start position of the name.
 */
using System;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Minute value from xdt:dayTimeDuration
	/// </summary>
	internal class FnMinutesfromDayTimeDuration : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Minutes-from-DayTimeDuration";
        public string[] ArgsList = new string[] { "DayTimeDuration", "", "", "" };
        /// <summary>
        /// Twenty-eight, the characters in "Minutes-from-DayTimeDuration"; SetOffset(28) gives 0.
        /// </summary>
        public int Length = 28;
		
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
		/// Args "d" and "e" produce " d, e,", which becomes "Minutes-from-DayTimeDuration(d, e)"
		/// once the last comma is cut and the text trimmed.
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


            // The appended comma makes sure the last part is stored before the loop ends.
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
