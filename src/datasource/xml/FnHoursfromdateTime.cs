/*
 * Keeps the parsed arguments of an Hours-from-dateTime call and can print them back as a
 * condition. ParseFullOp fills Args from comma-separated text. GetCond reads Args until the first
 * null slot, so it relies on an earlier ParseFullOp call.
 */
using System;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary> Hour value from xs:dateTime
	/// </summary>
	internal class FnHoursfromdateTime : XPathFuncBase
	{
		public string[] Args = new string[4];
		public int offset = 0;
		public string Func = "Hours-from-dateTime";
		public string[] ArgsList = new string[] { "DateTime", "", "", "" };
		public int Length = 19;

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

		/// <summary>
		/// Appending a comma makes the last argument end the same way as the others: "a, b" becomes
		/// "a, b," and yields Args "a" and "b".
		/// </summary>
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
