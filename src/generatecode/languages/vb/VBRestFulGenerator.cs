/*
 * Plugs the Visual Basic REST template and a new VBGenerateDatasourceVisitor into
 * TemplatedCodeGenerator. GenerateVariableCode isn't overridden, so %VARIABLES% becomes empty.
 */
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.generatecode.languages.python;
using ElraNo.net.obteren.arrow.generatecode.old;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.Properties;

namespace ElraNo.net.obteren.arrow.generatecode.languages.vb
{
    class VBRestFulGenerator : TemplatedCodeGenerator
    {
        public VBRestFulGenerator(IGeneratorLanguage language) : base(language)
        {
        }

        protected override string GetTemplateCode()
        {
            return CodeTemplates.VisualBasicRestFulTemplate;
        }

        protected override IGenerateDataSourceVisitor GetCodeGeneratorVisitor()
        {
            return new VBGenerateDatasourceVisitor();
        }
    }
}
