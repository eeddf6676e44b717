namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary>
	/// Base style for all XML xpath functions
	/// </summary>
	public interface XPathFuncBase
	{
		string GetFunc();
		string[] GetArgs();
		int GetOffset();
		string GetCond();
		void SetOffset( int opPos );
		int GetLength();
		string[] GetArgsList();
		void ParseFullOp( string fullOp );
	}
}
