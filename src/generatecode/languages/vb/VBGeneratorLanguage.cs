/*
 * Describes VB.NET as a target language: its display name, the vb extension and a VBScript lexer.
 * Its factories create a new VBCodeGenerator or VBRestFulGenerator bound to this instance on each
 * call.
 */
using Obteren.Core.Data.parser.languages.programminglangs.vbscript;
using ElraNo.net.obteren.arrow.generatecode.languages;
using ElraNo.net.obteren.arrow.generatecode.languages.csharp;
using ElraNo.net.obteren.arrow.generatecode.old;

namespace ElraNo.net.obteren.arrow.generatecode.languages.vb
{
    public class VBGeneratorLanguage : IGeneratorLanguage
    {
        public string Name()
        {
            return "VB.NET";
        }

        public string FileExtension()
        {
            return "vb";
        }

        public ICodeGenerator EngineCodeGenerator()
        {
            return new VBCodeGenerator(this);
        }

        public ICodeGenerator RestFulEngineCodeGenerator()
        {
            return new VBRestFulGenerator(this);
        }

        public Obteren.Core.Data.parser.IQueryLanguage GetLanguageLexer()
        {
            return new VbScriptLanguage();
        }
    }
}
