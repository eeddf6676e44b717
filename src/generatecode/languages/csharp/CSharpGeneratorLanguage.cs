/*
 * Describes C# as a target language: its display name, the cs extension, a new engine or RESTful
 * generator on each call, and a C# lexer object.
 */
using System;
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.languages.programminglangs.csharp;
using ElraNo.net.obteren.arrow.generatecode.datasource;

namespace ElraNo.net.obteren.arrow.generatecode.languages.csharp
{
    public class CSharpGeneratorLanguage : IGeneratorLanguage
    {
        public String Name()
        {
            return "C#";
        }

        public String FileExtension()
        {
            return "cs";
        }

        public ICodeGenerator EngineCodeGenerator()
        {
            return new CSharpCodeGenerator(this);
        }

        /// <summary>
        /// Each call returns a fresh generator bound to this language object.
        /// </summary>
        public ICodeGenerator RestFulEngineCodeGenerator()
        {
            return new CSharpRestGenerator(this);
        }

        public IQueryLanguage GetLanguageLexer()
        {
            return new CSharpLanguage();
        }
    }
}
