using Obteren.Core.Data.parser;

namespace ElraNo.net.obteren.arrow.generatecode.languages
{
	/// <summary>
	/// Common interface to be implemented by each language provider.
	/// </summary>
	public interface IGeneratorLanguage
	{
		string Name();
		string FileExtension();

		ICodeGenerator EngineCodeGenerator();
		ICodeGenerator RestFulEngineCodeGenerator();

		IQueryLanguage GetLanguageLexer();
	}
}
