/*
 * Holds a call to the function named in Func with up to four argument texts and no slot labels,
 * since every ArgsList entry is empty. Arguments go in through ParseFullOp and come back out as
 * call text from GetCond.
 */
using System;
using ikvm.extensions;


namespace ElraNo.net.obteren.arrow.datasource.xml
{
	
	internal class FnStringpad : XPathFuncBase
	{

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
        /// Appends each non-null slot in order as " arg,". For example, Args {"s", "5"} builds " s,
        /// 5," and returns "String-pad(s, 5)".
        /// </summary>
        public string GetCond()
        {
            int i = 0;
            string res = "";
            while(i < Args.Length && Args[i] != null)
            {
                res = res + " " + Args[i] + ",";
                i++;
            }
            res = Func + "(" + res.substring(0,res.Length - 1).Trim() + ")";
            return res;
        }

		public void ParseFullOp(string fullOp)
		{
			string q;
			q = fullOp;
			q = q.Trim() + ",";
			int pos;
			string temp;
			int i = 0;
			while (q.IndexOf(',') != -1)
			{
				pos = q.IndexOf(',');
				temp = q.Substring(0, pos);
				temp = temp.Trim();
				if (i < Args.Length)
					Args[i] = temp;
				q = q.Substring(pos + 1);
				i++;
			}
		}

        public string Func = "String-pad";
		public string[] Args = new string[4];
		public string[] ArgsList = new string[]{"", "", "", ""};
        public int offset;
		public int Length = 10;
	}

}
