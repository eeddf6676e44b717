/*
 * Keeps an In-Scope-Prefixes call as trimmed argument strings. ParseFullOp fills Args left to
 * right from the comma-separated text, and GetCond prints the filled slots back as
 * "In-Scope-Prefixes(a, b)". ArgsList holds no argument labels.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Namespace prefixes in scope for a given element
	/// </summary>
	internal class FnInScopePrefixes : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "In-Scope-Prefixes";
        public string[] ArgsList = new string[] { "", "", "", "" };
        /// <summary>
        /// Seventeen, matching the characters of "In-Scope-Prefixes", so the offset is opPos minus
        /// the length of the name.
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
		/// <summary>
		/// Slots are read in order until the first null; with Args "n" followed by null, the text
		/// is " n," before the trailing comma is cut, giving "In-Scope-Prefixes(n)".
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
