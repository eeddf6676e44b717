/*
 * Gives the templated generator the C# RESTful template and the C# data source visitor. It also
 * writes variable code that builds a List<TemplateVariable> and assigns it to the first data
 * source in the generated dataSources dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.generatecode.languages.csharp
{
    public class CSharpRestGenerator : TemplatedCodeGenerator
    {
        public CSharpRestGenerator(IGeneratorLanguage language) : base(language)
        {
        }

        protected override string GetTemplateCode()
        {
            return CodeTemplates.CSharpRestFulTemplate;
        }

        protected override IGenerateDataSourceVisitor GetCodeGeneratorVisitor()
        {
            return new CSharpDatasourceVisitor();
        }

        /// <summary>
        /// Variables are read from docInfo's template variables, and each becomes one
        /// variableList.Add line after the list declaration.
        /// </summary>
        public override string GenerateVariableCode(List<TemplateVar> variable)
        {
            string variables = "List<TemplateVariable> variableList = new List<TemplateVariable>();";
            foreach (TemplateVar variableI in this.docInfo.DocData.TemplateVars)
            {
                variables += "\n" + GenerateVariable(variableI);
            }

            variables += "\ndataSources.Values.FirstOrDefault().Variables = variableList;";
            return variables;
        }


        /// <summary>
        /// Unlike the engine generator, this quotes every non-date default as a string, so a number
        /// default 5 is emitted as "5".
        /// </summary>
        private string GenerateVariable(TemplateVar variable)
        {
            string value = "";
            if (IsValidDefaultValue(variable))
            {
                value = variable.DefaultValues[0].Value.ToString();
                if (variable.VarType == global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_DATE)
                    value = string.Format("Convert.ToDateTime(\"{0}\")", value);
                else
                    value = "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
            else
                value = FillerVariableDefaultValue(variable, value);

            var line = string.Format("variableList.Add(new TemplateVariable() {{Name = \"{0}\", Value = {1}}});",
                variable.Name,
                value);
            return line;
        }
    }
}
