/*
 * Represents a Local-name-from-Qname call as up to four trimmed argument strings. ParseFullOp
 * fills Args from comma-separated text, and GetCond turns them back into
 * "Local-name-from-Qname(...)". ArgsList has no labels, and offset holds the start of the name.
 */
using System;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Local part of QName
	/// </summary>
	internal class FnLocalnamefromQname : XPathFuncBase
	{
        public string[] Args = new string[4];
        public int offset = 0;
        public string Func = "Local-name-from-Qname";
        public string[] ArgsList = new string[] { "", "", "", "" };
        /// <summary>
        /// Twenty-one, the length of "Local-name-from-Qname"; SetOffset uses it, so opPos 30 gives
        /// 9.
        /// </summary>
        public int Length = 21;
		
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
		/// Relies on ParseFullOp having already filled Args[0].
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


            // Each pass stores the text before the next comma, so "$q" alone becomes Args[0] "$q"
            // and the loop ends.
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
