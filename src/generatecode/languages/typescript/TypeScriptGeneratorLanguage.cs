/*
 * Registers TypeScript as a target language that supports only RESTful generation, and throws
 * NotSupportedException for the engine generator. The RESTful generator pairs the TypeScript
 * template with the TypeScript data source visitor. It overrides variable code to emit a single
 * array literal of TemplateVariable objects. That array is attached to the first data source named
 * in the document's AllDataSources list.
 */
using System.Collections.Generic;
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.languages.programminglangs.typescript;
using ElraNo.net.obteren.arrow.generatecode.datasource;

namespace ElraNo.net.obteren.arrow.generatecode.languages.typescript
{
    public class TypeScriptGeneratorLanguage : IGeneratorLanguage
    {
        public string Name()
        {
            return "TypeScript";
        }

        public string FileExtension()
        {
            return "ts";
        }

        public ICodeGenerator EngineCodeGenerator()
        {
            throw new System.NotSupportedException();
        }

        public ICodeGenerator RestFulEngineCodeGenerator()
        {
            return new TypeScriptRestFulGenerator(this);
        }

        public IQueryLanguage GetLanguageLexer()
        {
            return new TypeScriptLanguage();
        }
    }

    class  TypeScriptRestFulGenerator :  TemplatedCodeGenerator
    {
        public TypeScriptRestFulGenerator(IGeneratorLanguage language) : base(language)
        {
        }

        protected override string GetTemplateCode()
        {
            return CodeTemplates.TypeScriptRestFulTemplate;
        }

        protected override IGenerateDataSourceVisitor GetCodeGeneratorVisitor()
        {
            return new TypeScriptGenerateDatasourceVisitor();
        }


        /// <summary>
        /// Every element is followed by a comma, the last one included, which TypeScript array
        /// literals accept. Example with variables a and b: Variables = [ new
        /// Variable.TemplateVariable("a", ...), new Variable.TemplateVariable("b", ...), ];.
        /// </summary>
        public override string GenerateVariableCode(List<ElraNo.net.obteren.arrow.schedule.TemplateVar> variable)
        {

            // Only the first data source receives the variables, addressed by the name it has in
            // the document.
            string variables = string.Format("report.Datasources[\"{0}\"].Variables = [", this.docInfo.DocData.AllDataSources[0].Name);
            foreach (var variableI in this.docInfo.DocData.TemplateVars)
            {
                variables += "\n" + GenerateVariable(variableI) + ",";
            }
            variables = variables + "\n];";
            return variables;
        }

        /// <summary>
        /// Every usable default, dates included, becomes a quoted string with backslashes doubled
        /// before quotes are escaped. Without a usable default, the placeholder from
        /// FillerVariableDefaultValue is used.
        /// </summary>
        private string GenerateVariable(ElraNo.net.obteren.arrow.schedule.TemplateVar variable)
        {
            string value = "";
            if (IsValidDefaultValue(variable))
                value = "\"" + variable.DefaultValues[0].Value.ToString().Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            else
                value = FillerVariableDefaultValue(variable, value);

            string line = string.Format("new Variable.TemplateVariable(\"{0}\", {1})", variable.Name, value);
            return line;
        }

    }
}
