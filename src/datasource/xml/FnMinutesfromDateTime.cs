/*
 * Holds a Minutes-from-DateTime call with one DateTime argument. ParseFullOp stores the
 * comma-separated parts of the argument text in Args, trimmed. GetCond writes the filled slots
 * back as "Minutes-from-DateTime(...)", and SetOffset turns a position after the name into its
 * start.
 */
using System;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Minute value from xs:dateTime
	/// </summary>
	internal class FnMinutesfromDateTime : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Minutes-from-DateTime";
        public string[] ArgsList = new string[] { "DateTime", "", "", "" };
        /// <summary>
        /// Twenty-one, the length of "Minutes-from-DateTime"; opPos 50 gives offset 29.
        /// </summary>
        public int Length = 21;
		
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
		/// Stops at the first null slot, so only parsed arguments are printed.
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


            // A single argument such as " $d " ends up as Args[0] "$d" in one pass.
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
