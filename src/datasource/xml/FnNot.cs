/*
 * Holds a Not call with one labelled argument, "Value", in four slots. ParseFullOp fills the slots
 * from comma-separated text, and GetCond builds "Not(...)" from the filled ones.
 */
using System;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	internal class FnNot: XPathFuncBase
	{
		public String Func = "Not";
		public String[] Args = new String[4];
		public String[] ArgsList = new String[]{"Value","","",""};
		/// <summary>
		/// 3 characters, the length of "Not".
		/// </summary>
		public int Length = 3;
		
		public FnNot()
		{
			
		}
		
		public int offset;
		public int GetOffset()
		{
			return offset;
		}
		public void SetOffset(int opPos)
		{
			// An opPos of 10 gives offset 7, three characters back.
			offset = opPos - Length;
		}
		
		public String GetFunc()
		{
			return Func;
		}
		
		public String[] GetArgs()
		{
			
			return Args;
		}
		public String[] GetArgsList()
		{
			return ArgsList;
		}
		public int GetLength()
		{
			
			return Length;
		}
		
		public String GetCond()
		{
			
			int i = 0;
			String Cond = "";
			while(i < Args.Length && Args[i] != null)
				{
				Cond = Cond + " " + Args[i] + ",";
				
				i = i + 1;
			}
			Cond = Func + "(" + Cond.substring(0, Cond.Length-1).Trim() + ")";
			return Cond;
		}

		public void ParseFullOp(String fullOp)
		{
			
			string FullOp = fullOp;
			// Without the appended comma, the last argument would have no comma after it and would
			// not be read.
			FullOp = FullOp.Trim() + ",";
			int pos;
			string Value;
			int argsCnt = 0;


			while (FullOp.IndexOf(',') != -1)
			{

				pos = FullOp.IndexOf(',');
				Value = FullOp.Substring(0, pos);
				Value = Value.Trim();
				if (argsCnt < Args.Length)
					Args[argsCnt] = Value;
				FullOp = FullOp.Substring(pos + 1);
				argsCnt = argsCnt + 1;

			}
		}	
	}
}
