using System.Collections.Generic;
using ElraNo.net.obteren.arrow.generatecode.languages;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.interfaces;

namespace ElraNo.net.obteren.arrow.generatecode
{
    /// <summary>
    /// Common interface implemented by all C#/Java/VB code generator
    /// </summary>
	public interface ICodeGenerator
	{		
		string GenerateCode(IDocumentInfo doc);
		string GenerateVariableCode(List<TemplateVar> variable);
		IGeneratorLanguage GetLanguage();
	}	
}
