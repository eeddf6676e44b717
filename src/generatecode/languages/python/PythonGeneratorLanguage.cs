/*
 * Describes Python as a target language: its display name, the py extension and the Python lexer.
 * Its REST generator fills the Python REST template through PythonGenerateDatasourceVisitor.
 */
using System;
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.languages.programminglangs.python;
using ElraNo.net.obteren.arrow.generatecode.old;
using ElraNo.Properties;

namespace ElraNo.net.obteren.arrow.generatecode.languages.python
{
    public class PythonGeneratorLanguage : IGeneratorLanguage
    {
        public string Name()
        {
            return "Python";
        }

        public string FileExtension()
        {
            return "py";
        }

        public ICodeGenerator EngineCodeGenerator()
        {
            throw new NotImplementedException();
        }

        public ICodeGenerator RestFulEngineCodeGenerator()
        {
            // A new generator is made on each call, so the per-generation fields of
            // TemplatedCodeGenerator aren't shared between callers.
            return new PythonRestFulGenerator(this);
        }

        public IQueryLanguage GetLanguageLexer()
        {
            return new PythonLanguage();
        }
    }
}
