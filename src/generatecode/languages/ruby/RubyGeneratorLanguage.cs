/*
 * Registers Ruby as a target language that supports only RESTful generation. Asking for the engine
 * generator throws NotSupportedException. The RESTful generator pairs the Ruby template with the
 * Ruby data source visitor.
 */
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.languages.programminglangs.ruby;
using ElraNo.net.obteren.arrow.generatecode.datasource;

namespace ElraNo.net.obteren.arrow.generatecode.languages.ruby
{
    public class RubyGeneratorLanguage : IGeneratorLanguage
    {
        public string Name()
        {
            return "Ruby";
        }

        public string FileExtension()
        {
            return "rb";
        }

        public ICodeGenerator EngineCodeGenerator()
        {
            throw new System.NotSupportedException();
        }

        public ICodeGenerator RestFulEngineCodeGenerator()
        {
            return new RubyRestFulGenerator(this);
        }

        public IQueryLanguage GetLanguageLexer()
        {
            return new RubyLanguage();
        }
    }

    /// <summary>
    /// Does not override variable code generation, so that comes from TemplatedCodeGenerator.
    /// </summary>
    class RubyRestFulGenerator :  TemplatedCodeGenerator
    {
        public RubyRestFulGenerator(IGeneratorLanguage language) : base(language)
        {
        }

        protected override string GetTemplateCode()
        {
           return CodeTemplates.RubyRestFulTemplate;
        }

        protected override IGenerateDataSourceVisitor GetCodeGeneratorVisitor()
        {
            return new RubyGenerateDatasourceVisitor();
        }
    }
}
