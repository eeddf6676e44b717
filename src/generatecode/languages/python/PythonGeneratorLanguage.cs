using System;
using Windward.Core.Data.parser;
using Windward.Core.Data.parser.languages;
using Windward.Core.Data.parser.languages.programminglangs.python;
using ElraNo.net.obteren.arrow.generatecode.old;
using ElraNo.properties;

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
            return new PythonRestFulGenerator(this);
        }

        public IQueryLanguage GetLanguageLexer()
        {
            return new PythonLanguage();
        }
    }
}
