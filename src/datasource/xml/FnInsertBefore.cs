/*
 * Models an Insert-Before call with Sequence, Position and Item labels. ParseFullOp splits the
 * argument text at ')' characters rather than commas, and edits the text once on the first pass.
 * GetCond joins the stored pieces into "Insert-Before(...)", and offset marks where the name
 * begins.
 */
using System;
using System.Collections.Generic;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Sequence with new items inserted before a target position
	/// </summary>
	internal class FnInsertBefore : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Insert-Before";
        public string[] ArgsList = new string[] { "Sequence", "Position", "Item", "" };
        /// <summary>
        /// Thirteen, the length of "Insert-Before"; opPos 40 gives offset 27.
        /// </summary>
        public int Length = 13;
		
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
                // Each argument is the trimmed text before the split index (on later passes the
                // next comma), and the loop continues while a comma remains.
                else pos = des.IndexOf(',');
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
