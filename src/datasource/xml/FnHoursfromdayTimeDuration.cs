/*
 * Represents an Hours-from-dayTimeDuration call in the designer. It records where the call starts,
 * splits its argument text into up to four trimmed Args, and rebuilds the call text from them.
 * ArgsList names the single expected argument, DayTimeDuration.
 */
using System;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Hour value from xdt:dayTimeDuration
	/// </summary>
	internal class FnHoursfromdayTimeDuration : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Hours-from-dayTimeDuration";
        public string[] ArgsList = new string[] { "DayTimeDuration", "", "", "" };
        /// <summary>
        /// Character count of Func (26); SetOffset subtracts it from opPos to reach the start of
        /// the name.
        /// </summary>
        public int Length = 26;
		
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
		/// Each argument is written as " arg,", then the final comma is cut and the whole is
		/// trimmed, so Args "x" and "y" give "Hours-from-dayTimeDuration(x, y)".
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
