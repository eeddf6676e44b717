using ElraNo.net.obteren.arrow.datasource;

namespace ElraNo.net.obteren.arrow.generatecode.datasource
{
    /// <summary>
    /// Common interface to be implemented by each datasource providers (ado.net provider, salesforce, mongodb, ...)
    /// for generating code in C#, VB and Java.<para />
    /// This interface could be use by advance user if they wanted to develop  new features that can store/manipulate
    /// other kind of datasource and wanted to generate code in the main languages.
    /// </summary>
    public interface IDatasourceCodeGenerator
	{
		string[] CSharpGenerate( DataSourceProfile profile, string name );
		string[] VBGenerate( DataSourceProfile profile, string name );
		string[] JavaGenerate( DataSourceProfile profile, string name );
	}	
}
