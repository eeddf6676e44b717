/*
 * Plugs the Python REST template and a new PythonGenerateDatasourceVisitor into
 * TemplatedCodeGenerator, which does all the label replacement. GenerateVariableCode isn't
 * overridden, so %VARIABLES% becomes empty.
 */
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.generatecode.languages.python;
using ElraNo.net.obteren.arrow.generatecode.old;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.Properties;
using ElraNo.net.obteren.arrow.generatecode.languages.csharp;
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.generatecode.languages.python
{
    class PythonRestFulGenerator : TemplatedCodeGenerator
    {
        public PythonRestFulGenerator(IGeneratorLanguage language) : base(language)
        {
        }

        protected override string GetTemplateCode()
        {
            return CodeTemplates.PythonRestFulTemplate;
        }

        /// <summary>
        /// A new visitor per call matters because the visitor accumulates code in its own field.
        /// </summary>
        protected override IGenerateDataSourceVisitor GetCodeGeneratorVisitor()
        {
            return new PythonGenerateDatasourceVisitor();
        }
    }
}
