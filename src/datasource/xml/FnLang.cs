/*
 * Represents a Lang call with one labelled argument, Lang. ParseFullOp breaks the argument text at
 * commas into trimmed Args entries, and GetCond writes them back as "Lang(...)". The offset pair
 * keeps where the name starts in the caller's text.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Language of nodes
	/// </summary>
	internal class FnLang : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Lang";
        public string[] ArgsList = new string[] { "Lang", "", "", "" };
        /// <summary>
        /// Four characters in "Lang"; opPos 9 gives offset 5.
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
		/// <summary>
		/// Builds " 'en', x," from the slots, then cuts the final comma and trims, giving
		/// "Lang('en', x)".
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


            // des shrinks after every comma, so "'en', x" runs twice and stores "'en'" and then
            // "x".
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
