/*
 * Represents a Matches call with Value and Expression labels. ParseFullOp cuts the argument text
 * at every comma into trimmed Args, and GetCond joins them back as "Matches(a, b)". SetOffset
 * records the start of the name from a later position.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Whether string matches a regular expression
	/// </summary>
	internal class FnMatches : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Matches";
        public string[] ArgsList = new string[] { "Value", "Expression", "", "" };
        /// <summary>
        /// Seven, the length of "Matches"; opPos 15 gives offset 8.
        /// </summary>
        public int Length = 7;
		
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
            string des = fullOp;

            des = des.Trim() + ",";
            int pos;
            string subs;
            int argsCount = 0;


            // Splitting is purely at commas, so a comma inside the Expression text starts a new
            // argument: "s, 'a,b'" yields "s", "'a" and "b'".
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
