/*
 * Holds a Local-name call's argument text, which ParseFullOp splits into trimmed Args and GetCond
 * rejoins as "Local-name(...)". ArgsList starts with no labels. ParseFullOp labels the first slot
 * Name once it sees any non-empty argument, and that label stays for later calls.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Name of node
	/// </summary>
	internal class FnLocalname : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Local-name";
        public string[] ArgsList = new string[] { "", "", "", "" };
        /// <summary>
        /// Ten characters in "Local-name"; opPos 25 gives offset 15.
        /// </summary>
        public int Length = 10;
		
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


            while (des.IndexOf(',') != -1)
            {

                pos = des.IndexOf(',');
                subs = des.Substring(0, pos);
                subs = subs.Trim();
                // Only non-empty pieces set the label, so parsing "" leaves ArgsList[0] empty
                // while "." makes it "Name". Whichever argument triggers this, slot 0 is the one
                // renamed.
                if ((subs != ""))
                {
                    ArgsList[0] = "Name";
                }
                if (argsCount < Args.Length)
                    Args[argsCount] = subs;

                des = des.Substring(pos + 1);

                argsCount++;
                
            }
        }
	}
}
