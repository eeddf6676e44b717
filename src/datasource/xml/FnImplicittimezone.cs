/*
 * Keeps the text of an Implicit-timezone call. ArgsList has no labels, but ParseFullOp still
 * stores whatever comma-separated text it is given in Args. GetCond rebuilds the call as
 * "Implicit-timezone(...)" from the slots filled before the first null.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Timezone value for the evaluation context
	/// </summary>
	internal class FnImplicittimezone : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Implicit-timezone";
        public string[] ArgsList = new string[] { "", "", "", "" };
        /// <summary>
        /// Seventeen, the character count of "Implicit-timezone"; opPos 30 gives offset 13.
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
		/// Needs Args[0] to be non-null, so ParseFullOp must run first, even on empty text; empty
		/// text gives "Implicit-timezone()".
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
