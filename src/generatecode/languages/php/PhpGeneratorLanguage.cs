/*
 * Registers PHP as a target language that supports only RESTful generation. Asking for the engine
 * generator throws NotSupportedException. The RESTful generator pairs the PHP template with the
 * PHP data source visitor.
 */
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.languages.programminglangs.php;
using ElraNo.net.obteren.arrow.generatecode.datasource;

namespace ElraNo.net.obteren.arrow.generatecode.languages.php
{
    public class PhpGeneratorLanguage : IGeneratorLanguage
    {
        public string Name()
        {
            return "PHP";
        }

        public string FileExtension()
        {
            return "php";
        }

        public ICodeGenerator EngineCodeGenerator()
        {
            throw new System.NotSupportedException();
        }

        public ICodeGenerator RestFulEngineCodeGenerator()
        {
            return new PhpRestFulGenerator(this);
        }

        public IQueryLanguage GetLanguageLexer()
        {
            return new PhpLanguage();
        }
    }

    /// <summary>
    /// Does not override variable code generation, so that comes from TemplatedCodeGenerator.
    /// </summary>
    class PhpRestFulGenerator :  TemplatedCodeGenerator
    {
        protected override string GetTemplateCode()
        {
           return CodeTemplates.PhpRestFulTemplate;
        }

        protected override IGenerateDataSourceVisitor GetCodeGeneratorVisitor()
        {
            return new PhpGenerateDatasourceVisitor();
        }

        public PhpRestFulGenerator(IGeneratorLanguage language) : base(language)
        {
        }
    }
}
