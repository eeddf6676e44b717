/*
 * Holds an Id call's two arguments, ID and Node, as parsed from its argument text, and writes them
 * back as "Id(ID, Node)"-style condition text. SetOffset and GetOffset keep the start of the name,
 * computed from a position after it.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Nodes with ID attributes
	/// </summary>
	internal class FnId : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Id";
        public string[] ArgsList = new string[] { "ID", "Node", "", "" };
        /// <summary>
        /// Two, the length of "Id"; with opPos 10 the offset becomes 8.
        /// </summary>
        public int Length = 2;
		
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
