/*
 * Holds a Max call's Sequence argument and, when present, a Collation. ParseFullOp splits the
 * argument text at ')' characters after a one-time edit, and relabels the second ArgsList slot
 * Collation once a second piece is read. GetCond joins the pieces as "Max(...)".
 */
using System;
using System.Collections.Generic;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Maximum value in a sequence
	/// </summary>
	internal class FnMax : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Max";
        public string[] ArgsList = new string[] { "Sequence", "", "", "" };
        /// <summary>
        /// Three, the length of "Max"; opPos 8 gives offset 5.
        /// </summary>
        public int Length = 3;
		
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


            while (des.IndexOf(',') != -1)
            {

                // On the first pass only, the split index is set one past the first closing
                // parenthesis, so the first argument is the whole parenthesized sequence.
                if (argsCount == 0)
                {
                    pos = des.IndexOf(')') + 1;
                }
                
                else pos = des.IndexOf(',');
                subs = des.Substring(0, pos);
                subs = subs.Trim();
                if (argsCount < Args.Length)
                    Args[argsCount] = subs;

                des = des.Substring(pos + 1);
                // Runs after the second piece, so ArgsList[1] becomes "Collation" and keeps that
                // label on this instance.
                if (argsCount == 1) ArgsList[argsCount] = "Collation";
                

                argsCount++;
            }
        }
	}
}
