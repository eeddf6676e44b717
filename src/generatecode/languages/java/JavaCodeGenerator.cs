/*
 * Produces a Java program from an embedded template through BaseCodeGenerator.GenerateCode. That
 * method fills the template's format slots with the escaped .docx and .pdf paths and with the
 * variable and data source code built here. Data source code is a HashMap populated by each
 * profile's own code generator, then the processData call, then any per-source closing lines.
 * Variable code is one mapVariables.put line per template variable, using its first default value
 * or a typed placeholder.
 */
using System;
using System.IO;
using System.Linq;
using ikvm.extensions;
using org.apache.commons.lang;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.generatecode.languages;
using ElraNo.net.obteren.arrow.generatecode.old;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.Properties;
using Kailua.net.obteren.utils;

namespace ElraNo.net.obteren.arrow.generatecode.languages.java
{
    class JavaCodeGenerator : BaseCodeGenerator
    {
        public JavaCodeGenerator(IGeneratorLanguage language) : base(language)
        {
        }

        /// <summary>
        /// The text is passed to String.Format, so slots {0} to {3} receive the template path, the
        /// PDF path, the variable code and the data source code, and literal Java braces must be
        /// doubled in the resource. A wrong resource name makes GetManifestResourceStream return
        /// null, and the StreamReader constructor then throws.
        /// </summary>
        internal override String GetTemplate()
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            using (var resourceStream = assembly.GetManifestResourceStream("ElraNo.net.obteren.arrow.generatecode.languages.java.JavaEngineTemplate.txt"))
            {
                using (var reader = new StreamReader(resourceStream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        internal override String EscapeFilename(String filename)
        {
            // Makes the path fit inside a Java string literal; for example, C:\docs\r.docx becomes
            // C:\\docs\\r.docx.
            return StringEscapeUtils.escapeJava(filename);
        }

        internal override String GenerateDatasources(DataSourceProfileCollection datasources)
        {
            // With no data sources, only a hint comment is emitted in place of the map code.
            if (datasources.Count <= 0)
            {
                Trap.trap();
                return "// process datasources here using: myReport.processData(dataSources);";
            }
            String retv = "Map<String, DataSourceProvider> dataSources = new HashMap<String, DataSourceProvider>();\n";
            String closeStr = "";
            foreach (DataSourceProfile profile in datasources)
            {
                // Each profile's generator returns setup code first and closing code second; the
                // closing code is empty when nothing needs closing. GetName keeps the profile name
                // if it has only letters, digits, $ and _. Otherwise it uses MyDatasource_0,
                // MyDatasource_1 and so on, from this generator's counter.
                String[] strs = profile.DataSourceInfo.GetCodeGenerator().JavaGenerate(profile, GetName(profile));
                retv += strs[0] + "\n";
                if (!string.IsNullOrEmpty(strs[1]))
                    closeStr += strs[1] + "\n";
            }
            // Closing lines are collected separately and emitted after the processData call, in
            // the order the sources were listed.
            return retv + "// Insert all data into the report.\nmyReport.processData(dataSources);\n\n// You should place the following in a finally block (we did not to keep this clear).\n" + closeStr;
        }

        internal override String GenerateVarCode(IDocumentInfo doc)
        {
            // With no template variables, a hint showing the put call is returned instead.
            if (doc.DocData.TemplateVars.Length == 0)
            {
                Trap.trap();
                return "// add variables here using: mapVariables.put(\"key\", value);";
            }
            String retv = "// Replace the specified values with the values you want each time you run the report.\n";
            // Variables are emitted in document order, one statement per variable.
            foreach (var templateVar in doc.DocData.TemplateVars)
                retv += GenerateVariable(templateVar);
            return retv;
        }

        internal String GenerateVariable(TemplateVar var)
        {
            string value = "";
            if (IsValidDefaultValue(var))
            {
                // Dates become a SimpleDateFormat parse call on the stored text. String, text and
                // image values become Java string literals. Other types, including number and
                // currency, are inserted as raw text.
                value = ((object)var.DefaultValues[0].Value).toString();
                switch (var.VarType)
                {
                    case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_DATE:
                        value = String.Format("new SimpleDateFormat().parse(\"{0}\")", value);
                        break;
                    case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_STRING:
                    case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_TEXT:
                    case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_IMAGE:
                        // Backslashes are escaped before quotes; in the other order, the backslash
                        // added before each quote would be doubled too. For example, say "hi"
                        // becomes "say \"hi\"".
                        value = "\"" + (value.Replace("\\", "\\\\").Replace("\"", "\\\"")) + "\"";
                        break;
                }
            }
            else value = FillerVariableDefaultValue(var, value);

            // Example: a number variable Qty with default 5 yields mapVariables.put("Qty", 5);
            return "mapVariables.put(\"" + var.Name + "\", " + value + ");\n";
        }

        private static bool IsValidDefaultValue(TemplateVar var)
        {
            return var.DefaultValues.Count > 0 && var.DefaultValues[0].Value != null &&
                !String.IsNullOrEmpty(((object)var.DefaultValues[0].Value).toString());
        }

        private static string FillerVariableDefaultValue(TemplateVar var, string value)
        {
            // Java placeholder per type when no usable default exists. A type not listed returns
            // the passed-in value, which is empty when called from GenerateVariable.
            switch (var.VarType)
            {
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_SELECT:
                    value = "true";
                    break;
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_DATE:
                    value = "new Date()";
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
                    value = "\"put your value here\"";
                    break;
            }
            return value;
        }
    }
}
