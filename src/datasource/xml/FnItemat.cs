/*
 * Holds an Item-at call's argument text split into trimmed pieces. ParseFullOp separates the text
 * at commas into Args, and GetCond reassembles the pieces as "Item-at(...)". GetOffset returns the
 * start of the name that SetOffset computed, and ArgsList carries no labels.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Item at a position in a sequence
	/// </summary>
	internal class FnItemat : XPathFuncBase
	{
        /// <summary>
        /// Four slots for parsed pieces; GetCond stops at the first one that is still null.
        /// </summary>
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Item-at";
        public string[] ArgsList = new string[] { "", "", "", "" };
        /// <summary>
        /// Seven, the number of characters in "Item-at"; SetOffset(7) places the offset at 0.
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
            String des = fullOp;

            des = des.Trim() + ",";
            int pos;
            String subs;
            int argsCount = 0;


            // Spaces around each piece are trimmed, so " 3 , 4 " stores "3" and "4".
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
