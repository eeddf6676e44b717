/*
 * Keeps a Lower-case call with one Value argument. ParseFullOp splits the argument text at commas
 * into trimmed Args, and GetCond rebuilds "Lower-case(...)" from the slots up to the first null.
 * The offset pair records where the name starts.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnLowercase : XPathFuncBase
	{
        /// <summary>
        /// Parsed pieces in order; entries that were never written stay null.
        /// </summary>
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Lower-case";
        public string[] ArgsList = new string[] { "Value", "", "", "" };
        /// <summary>
        /// Ten, the characters of "Lower-case"; opPos 10 gives offset 0.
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
		/// <summary>
		/// Args "name" gives " name,", and once the last comma is cut and the text trimmed,
		/// "Lower-case(name)".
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
                if (argsCount < Args.Length)
                    Args[argsCount] = subs;

                des = des.Substring(pos + 1);

                argsCount++;
            }

        }
	}
}
