/*
 * Produces the engine-style C# program. The template is read from an embedded resource, and the
 * base class fills it with the data source and variable code built here. Data source code comes
 * from each profile's own code generator: the opening fragments are chained before a single
 * ProcessData call and the closing fragments follow it. Variable code turns each template variable
 * into a mapVariables.Add line, using the variable's first default value or a placeholder chosen
 * by its type.
 */
using ikvm.extensions;
using System;
using System.IO;
using System.Reflection;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.old;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule;

namespace ElraNo.net.obteren.arrow.generatecode.languages.csharp
{
    class CSharpCodeGenerator : BaseCodeGenerator
    {
        public CSharpCodeGenerator(IGeneratorLanguage language) : base(language)
        {
        }

        /// <summary>
        /// Reads the template text embedded in this assembly under its full resource name. If that
        /// resource is absent, GetManifestResourceStream returns null and the StreamReader
        /// constructor throws.
        /// </summary>
        override
        internal String GetTemplate()
        {
            Assembly assem = Assembly.GetExecutingAssembly();
            using (Stream stream = assem.GetManifestResourceStream("ElraNo.net.obteren.arrow.generatecode.languages.csharp.CSharpEngineTemplate.txt"))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// All opening fragments go before ProcessData and all closing fragments after it, so the
        /// using blocks nest and every source stays open while the report processes. Example with
        /// two profiles: using (A) { ... using (B) { ... myReport.ProcessData(dataSources); } }.
        /// </summary>
        override
        internal String GenerateDatasources(DataSourceProfileCollection datasources)
        {
            // With no profiles, a hint comment is returned in place of any data source code.
            if (datasources.Count <= 0)
            {
                Kailua.net.obteren.utils.Trap.trap();
                return "// process datasources here using: myReport.ProcessData(dataSources);";
            }

            String ret = "IDictionary<string, IReportDataSource> dataSources = new Dictionary<string, IReportDataSource>();\n";
            String close = "";

            foreach (DataSourceProfile profile in datasources)
            {
                // GetName supplies the variable name in the generated code. Element 0 is the
                // opening code and element 1 the close, which is skipped when empty.
                string[] dsCode = profile.DataSourceInfo.GetCodeGenerator().CSharpGenerate(profile, GetName(profile));
                ret += dsCode[0] + "\n";
                if (!String.IsNullOrEmpty(dsCode[1]))
                    close += dsCode[1] + "\n";
            }
            ret += "// Insert all data into the report.\nmyReport.ProcessData(dataSources);\n" + close;

            return ret;
        }


        override
        internal String GenerateVarCode(IDocumentInfo doc)
        {
            // With no template variables, a hint comment is returned instead of code.
            if (doc.DocData.TemplateVars.Length == 0)
            {
                Kailua.net.obteren.utils.Trap.trap();
                return "// add variables here using: mapVariables.Add(\"key\", value);";
            }

            String ret = "// Replace the specified values with the values you want each time you run the report.\n";
            foreach (TemplateVar var in doc.DocData.TemplateVars)
                ret += GenerateVariable(var);
            return ret;
        }


        /// <summary>
        /// Writes a usable default as a C# expression chosen by type. Dates are wrapped in
        /// Convert.ToDateTime, image, text and string values become quoted literals, and any other
        /// type is inserted as its raw text.
        /// </summary>
        internal String GenerateVariable(TemplateVar var)
        {
            String strDefValue = "";
            if (IsValidDefaultValue(var))
            {
                strDefValue = var.DefaultValues[0].Value.toString();
                switch (var.VarType)
                {
                    case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_DATE:
                        strDefValue = String.Format("Convert.ToDateTime(\"{0}\")", strDefValue);
                        break;
                    case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_IMAGE:
                    case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_TEXT:
                    case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_STRING:
                        // Backslashes are doubled before quotes are escaped; the reverse order
                        // would double the backslashes just added for the quotes.
                        strDefValue = "\"" + strDefValue.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                        break;
                }
            }
            else
                strDefValue = FillerVariableDefaultValue(var, strDefValue);

            return "mapVariables.Add(\"" + var.Name + "\", " + strDefValue + ");\n";
        }

        /// <summary>
        /// A default counts as usable only if at least one exists, the first is non-null and its
        /// text is non-empty. Later defaults are never looked at.
        /// </summary>
        private static bool IsValidDefaultValue(TemplateVar var)
        {
            return var.DefaultValues.Count > 0 &&
                var.DefaultValues[0].Value != null &&
                !string.IsNullOrEmpty(var.DefaultValues[0].Value.toString());
        }

        /// <summary>
        /// Supplies placeholder expressions for variables without a usable default. Types not
        /// listed return defaultValue unchanged.
        /// </summary>
        private static string FillerVariableDefaultValue(TemplateVar var, string defaultValue)
        {
           switch (var.VarType)
            {
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_SELECT:
                    defaultValue = "true";
                    break;
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_DATE:
                    defaultValue = "DateTime.Now";
                    break;
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_PERCENT:
                    defaultValue = "1.1";
                    break;
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_NUMBER:
                    defaultValue = "2";
                    break;
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_TEXT:
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_IMAGE:
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_CURRENCY:
                case global::net.obteren.api.csharp.TemplateVariable.VAR_TYPE.VAR_STRING:
                    defaultValue = "\"put your value here\"";
                    break;
            }

            return defaultValue;
        }
    }
}
