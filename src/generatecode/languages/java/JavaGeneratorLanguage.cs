/*
 * Describes Java as a target language: its display name, the java extension, a Java lexer, and
 * factories that build a new generator bound to this instance on every call.
 */
using Obteren.Core.Data.parser.languages.programminglangs.java;
using ElraNo.net.obteren.arrow.generatecode.languages;
using ElraNo.net.obteren.arrow.generatecode.old;

namespace ElraNo.net.obteren.arrow.generatecode.languages.java
{
    public class JavaGeneratorLanguage : IGeneratorLanguage
    {
        public string Name()
        {
            return "Java";
        }

        public string FileExtension()
        {
            return "java";
        }

        public ICodeGenerator EngineCodeGenerator()
        {
            return new JavaCodeGenerator(this);
        }

        /// <summary>
        /// JavaRestfulGenerator only forwards to JavaCodeGenerator, so this yields the same code as
        /// EngineCodeGenerator.
        /// </summary>
        public ICodeGenerator RestFulEngineCodeGenerator()
        {
            return new JavaRestfulGenerator(this);
        }

        public Obteren.Core.Data.parser.IQueryLanguage GetLanguageLexer()
        {
            return new JavaLanguage();
        }
    }
}
