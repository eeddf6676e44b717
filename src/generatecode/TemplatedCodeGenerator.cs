/*
 * Fills a language-specific code template by plain text substitution. GenerateCode stores the
 * document and asks the subclass for the template text. It then replaces the template-path label,
 * the three data source labels and the variables label, in that order. Data source code comes from
 * a visitor supplied by the subclass, which returns separate initialization, list and closing
 * fragments. Each fragment is re-indented to match the line its label sits on. The text being
 * edited lives in the templateCode field while this runs, so one instance handles one GenerateCode
 * call at a time.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ikvm.extensions;
using Obteren.Core.Data.parser;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.generatecode.languages;
using ElraNo.net.obteren.arrow.generatecode.old;
using ElraNo.net.obteren.arrow.generatecode.languages.java;
using ElraNo.net.obteren.arrow.generatecode.languages.vb;
using ElraNo.net.obteren.arrow.generatecode.languages.csharp;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.Properties;
using ElraNo.net.obteren.arrow.generatecode.languages.python;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.generatecode.languages.typescript;

namespace ElraNo.net.obteren.arrow.generatecode
{
    public abstract class TemplatedCodeGenerator : ICodeGenerator
    {
        /// <summary>
        /// These markers are replaced by plain string replacement, so every occurrence of a label
        /// is replaced. No label may be a substring of another: %DATASOURCES% is not part of
        /// %DATASOURCES_INIT% because the closing percent sign differs.
        /// </summary>
        private const string TEMPLATE_LABEL = "%TEMPLATE%";
        private const string DATASOURCE_LABEL = "%DATASOURCES%";
        private const string DATASOURCE_INIT_LABEL = "%DATASOURCES_INIT%";
        private const string DATASOURCE_CLOSE_LABEL = "%DATASOURCES_CLOSE%";
        private const string VARIABLE_LABEL = "%VARIABLES%";
        /// <summary>
        /// Set at the start of GenerateCode and read by the replacement steps and by subclasses; it
        /// holds the last document generated.
        /// </summary>
        protected IDocumentInfo docInfo;
        private IGeneratorLanguage Language;
        protected abstract string GetTemplateCode();
        protected abstract IGenerateDataSourceVisitor GetCodeGeneratorVisitor();
        /// <summary>
        /// Working copy of the template. Each replacement step reads and overwrites it, and
        /// GenerateCode returns its final state.
        /// </summary>
        private string templateCode = "";

        public TemplatedCodeGenerator(IGeneratorLanguage language)
        {
            Language = language;
        }

        /// <summary>
        /// Create the entire generated code for our given language.
        /// </summary>
        /// <param name="doc">the document to generate the code for.</param>
        /// <returns>the full generated code.</returns>
        public string GenerateCode(IDocumentInfo doc)
        {
            docInfo = doc;
            // The template must be loaded before replaceTemplateCodes runs, because every step
            // edits this field rather than taking the text as an argument.
            templateCode = GetTemplateCode();
            replaceTemplateCodes();
            return templateCode;
        }
        /// <summary>
        /// Supplies the text for %VARIABLES%. The base returns an empty string, so a generator that
        /// doesn't override this leaves the label blank. It is only called when the document has at
        /// least one template variable.
        /// </summary>
        public virtual string GenerateVariableCode(List<TemplateVar> variable)
        {
            return "";
        }

        public IGeneratorLanguage GetLanguage()
        {
            return Language;
        }


        private void replaceTemplateCodes()
        {
            // Indentation for each later label is measured on the text as it stands after the
            // earlier replacements.
            replaceInTemplateFilePath();
            replaceInDatasources();
            replaceInVariables();
        }

        private void replaceInTemplateFilePath()
        {
            // The file name goes in verbatim; if TemplateFileName is null, String.Replace removes
            // the label instead.
            templateCode = templateCode.Replace(TEMPLATE_LABEL, docInfo.TemplateFileName);
        }

        private void replaceInDatasources()
        {
            var codeGenerator = GetCodeGeneratorVisitor();
            // The visitor turns every data source into three fragments (initialization, list-item
            // and closing code), and each fragment goes to its own label.
            var datasources = codeGenerator.Visit(docInfo.DocData.AllDataSources.ToList());
            // Example: the label line "\n    %DATASOURCES_INIT%" with code "\nxDataSource = ..."
            // yields "\n    \n    xDataSource = ...", so the first generated line starts on the
            // line after the label.
            replaceAndFormatCode(datasources.InitalizeCode, DATASOURCE_INIT_LABEL);
            replaceAndFormatCode(datasources.ListItemsCode, DATASOURCE_LABEL);
            replaceAndFormatCode(datasources.ClosingCode, DATASOURCE_CLOSE_LABEL);

        }

        private void replaceInVariables()
        {
            string vars = "";
            // With no variables, the label is replaced by an empty string and GenerateVariableCode
            // is not called.
            if (docInfo.DocData.TemplateVars.Length > 0)
                vars = GenerateVariableCode(docInfo.DocData.TemplateVars.ToList());
            templateCode = templateCode.Replace(VARIABLE_LABEL, vars);

        }

        private void replaceAndFormatCode(string code, string replaceLabel)
        {
            var indentation = IndentationForReplaceLabel(replaceLabel);
            // Every newline in the fragment is followed by the label's indentation, including the
            // \n inside Environment.NewLine. Relative indentation inside the fragment, such as a
            // Python with-block body, is therefore kept.
            string datasources = code.Replace("\n", "\n" + indentation);
            templateCode = templateCode.Replace(replaceLabel, datasources);
        }

        private string IndentationForReplaceLabel(string replaceCode)
        {
            string lineOn = LineOnForReplaceLabel(replaceCode);
            // Removes the label and the leading newline from the matched text, leaving what
            // precedes the label; "\n        %VARIABLES%" gives eight spaces. Any other text
            // before the label on that line would be copied as well, so labels must stand alone
            // after whitespace.
            string indentation = lineOn.Replace(replaceCode, "").Replace("\n", "");

            return indentation;
        }

        private string LineOnForReplaceLabel(string replaceCode)
        {
            // Matches from the newline before the first line that holds the label, up to the
            // label. If the label is absent, or sits on the first line with no newline before it,
            // Value is empty and no indentation is added. The percent signs have no regex meaning,
            // so the label acts as a literal pattern.
            var matches = Regex.Match(templateCode, "\n[^\n]*" + replaceCode);
            return matches.Value;
        }

        protected bool IsValidDefaultValue(TemplateVar var)
        {
            // True only when a first default value exists, is non-null and converts to non-empty
            // text; later defaults are never examined.
            return var.DefaultValues.Count > 0 && var.DefaultValues[0].Value != null &&
                !String.IsNullOrEmpty(((object)var.DefaultValues[0].Value).toString());
        }

        protected string FillerVariableDefaultValue(TemplateVar var, string value)
        {
            // Gives a C#-style placeholder expression per variable type when no usable default
            // exists; a type not listed returns the passed-in value unchanged.
            switch (var.VarType)
            {
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_SELECT:
                    value = "true";
                    break;
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_DATE:
                    value = "DateTime.Now";
                    break;
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_PERCENT:
                    value = "1.1";
                    break;
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_NUMBER:
                    value = "2";
                    break;
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_IMAGE:
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_STRING:
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_TEXT:
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_CURRENCY:
                    value = "\"testText\"";
                    break;
            }
            return value;
        }
    }
}
