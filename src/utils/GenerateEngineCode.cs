/*
 * Routes code-generation requests to one generator per target language. It keeps two tables, one
 * for plain engine code and one for RESTful client code, and the static constructor fills both
 * once. The caller picks a language, and the matching generator builds either the whole program
 * text from the document or the snippet for a single data source. GenerateFullCode returns an
 * exception's message as its result, while the RESTful and data source paths let the exception
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.utils;
using ElraNo.net.obteren.arrow.utils.generatecode;
using ElraNo.net.obteren.arrow.interfaces;

namespace ElraNo.net.obteren.arrow.utils
{
	/// <summary>
	/// Static wrapper around the codegenerators, to use it
	/// GenerateEngineCode.GenerateFullCode(...);
	/// </summary>
	public class GenerateEngineCode
	{
		public enum GenerateLanguages
		{
			GENERATE_CSHARP,
			GENERATE_JAVA,
		}
		/// <summary>
		/// Both tables hold one shared generator per language for the life of the process, and
		/// lookups never add entries.
		/// </summary>
		internal static Dictionary<GenerateLanguages, BaseCodeGenerator> _codeGenerators;
		internal static Dictionary<GenerateLanguages, BaseCodeGenerator> _restCodeGenerators;
		public const String REPORT_DEFAULT_NAME = "MyReport";
		// these are paramenter keys we use in a few spots
		internal const String SemiColon = "%SC%";

		static GenerateEngineCode()
		{
			_codeGenerators = new Dictionary<GenerateLanguages, BaseCodeGenerator>();
			_restCodeGenerators = new Dictionary<GenerateLanguages, BaseCodeGenerator>();
			_codeGenerators.Add(GenerateLanguages.GENERATE_CSHARP, new CSharpCodeGenerator());
			_codeGenerators.Add(GenerateLanguages.GENERATE_JAVA, new JavaCodeGenerator());
			_restCodeGenerators.Add(GenerateLanguages.GENERATE_CSHARP, new CSharpRestfulGenerator());
			_restCodeGenerators.Add(GenerateLanguages.GENERATE_JAVA, new JavaRestfulGenerator());
		}

		public static String GenerateFullCode(GenerateLanguages language, IDocumentInfo doc)
		{
			try
			{
				BaseCodeGenerator code;
				var itbelongs = _codeGenerators.TryGetValue(language, out code);
				if (!itbelongs)
				{
					// An unsupported language yields a message string instead of an exception, so
					// a non-empty result is not always code.
					return "The Language " + language + " could not be found";
				}
				return code.GenerateCode(doc);
			}
			catch (Exception e)
			{
				return e.Message;
			}
		}

		public static String GenerateRestFulCode(GenerateLanguages language, IDocumentInfo doc)
		{
			try
			{
				BaseCodeGenerator code;
				var itbelongs = _restCodeGenerators.TryGetValue(language, out code);
				if (!itbelongs)
				{
					return "The Language " + language + " could not be found";
				}
				return code.GenerateCode(doc);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public String GenerateDatasource(GenerateLanguages language, DataSourceProfile datasource)
		{
			try
			{
				BaseCodeGenerator code;
				var itbelongs = _codeGenerators.TryGetValue(language, out code);
				if (!itbelongs)
				{
					return "The Language " + language + " Could not be found";
				}
				return code.GenerateDatasource(datasource);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public GenerateLanguages[] LaunguageList()
		{
			return _codeGenerators.Keys.ToArray();
		}
	}
}
