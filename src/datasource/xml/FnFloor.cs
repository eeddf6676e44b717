/*
 * Holds the arguments of a Floor call. ParseFullOp splits the argument text at commas into Args,
 * GetCond joins them back as "Floor(a, b)", and SetOffset turns a position after the name into the
 * start of the name. ParseFullOp must run before GetCond, because GetCond needs Args[0] to be set.
 */
using System;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> round down
	/// </summary>
	internal class FnFloor : XPathFuncBase
	{
		public string[] Args = new string[4];
		public int offset = 0;
		public string Func = "Floor";
		public string[] ArgsList = new string[] { "Value", "", "", "" };
		/// <summary>
		/// Equals the character count of Func, so SetOffset(12) steps back over "Floor" to offset
		/// 7.
		/// </summary>
		public int Length = 5;
		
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
			
			
			while (des.IndexOf(',') != - 1)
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
