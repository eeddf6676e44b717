/*
 * Assembles the source text of a report program as one string. GenerateCode calls the abstract
 * parts in a fixed order: imports, class start, one block per data source, template variable code,
 * then class end. FinalCheck then breaks the text into lines and indents it. Subclasses supply the
 * text, while GetName gives each data source an identifier and the static defaultNum counts the
 * names it had to invent. Both entry points reset that counter to zero. Braces and semicolons that
 * must stay inline are written as %LEFT%, %RIGHT% and %SC%.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.utils;
using ElraNo.Properties;
using net.obteren.api.csharp;
using net.obteren.tags;
using BaseTag = net.obteren.tags.BaseTag;

namespace ElraNo.net.obteren.arrow.utils.generatecode {
    internal abstract class BaseCodeGenerator {
        /// <summary>
        /// Static, so every generator instance shares it. GetName uses its current value in
        /// placeholder names.
        /// </summary>
        internal static int defaultNum = 0;

        internal string GenerateCode(IDocumentInfo doc) {
            defaultNum = 0;
            string code = GenerateImports();

            // The template path is the open document's full name, else the template file name,
            // else this default.
            var templateLocation = "MyReport.docx";
            if(doc.Document != null)
                templateLocation = doc.Document.FullName;
            else if(doc.TemplateFileName != null)
                templateLocation = doc.TemplateFileName;
            code += GenerateClassStart("MyReport", templateLocation);
            foreach(var datasource in doc.DocData.AllDataSources) {
                code += GenerateDatasource(datasource);
                // When GetName had to invent a name, a comment is emitted and the counter goes up.
                // For sources named "Orders", "" and "my db", the names are Orders,
                // NAME_DATASOURCES_0 and NAME_DATASOURCES_1.
                if (GetName(datasource) != datasource.Name) {
                    code += MakeComment("Don't name any datasources ''");
                    defaultNum++;
                }
            }
            if(doc.DocData.TemplateVars.Length > 0)
            {
                code += MakeComment("This is where we pass in the parameters");
                code += GenerateVarCode(doc);
            }
            code += GenerateClassEnd(doc);
            code = FinalCheck(code);
            return code;
        }
        /// <summary>
        /// The same sequence as GenerateCode with two differences. Only the open document's name
        /// replaces the default path, and the data source blocks are wrapped in an extra pair of
        /// braces.
        /// </summary>
        internal string GenerateRestFulCode(IDocumentInfo doc)
        {
            defaultNum = 0;
            string code = GenerateImports();
            var templateLocation = "MyReport.docx";
            if (doc.Document != null)
                templateLocation = doc.Document.FullName;
            code += GenerateClassStart("MyReport", templateLocation);
            code += "{";
            foreach (var datasource in doc.DocData.AllDataSources)
            {
                code += GenerateDatasource(datasource);
                if (GetName(datasource) != datasource.Name)
                {
                    code += MakeComment("Don't name any datasources ''");
                    defaultNum++;
                }
            }
            code += "}";
            if (doc.DocData.TemplateVars.Length > 0)
            {
                code += MakeComment("This is where we pass in the parameters");
                code += GenerateVarCode(doc);
            }
            code += GenerateClassEnd(doc);
            code = FinalCheck(code);
            return code;
        }

        internal abstract String GenerateClassStart(String className, String templateLocation);
        internal abstract String GenerateClassEnd(IDocumentInfo doc);
        internal abstract String GenerateDatasource(DataSourceProfile datasource);
        internal abstract string GenerateVarCode(IDocumentInfo doc);
        internal abstract string GenerateVariable(TemplateVar var);
        internal abstract string GenerateImports();
        internal abstract string MakeImport(String importNamespace);

        public string FinalCheck(string code)
        {
            // Line breaks come first. Then every backslash in the text is doubled, so a\b becomes
            // a\\b. Indentation comes last, once the lines exist.
            code = setLineEndings(Environment.NewLine, code);
            code = code.Replace("\\", "\\\\");
            return IndentCode(code);
        }

        /// <summary>
        /// Prefixes each line with four spaces per open level. The level rises after a line ending
        /// in "{" and falls after one ending in "}", never below zero, and changes only after the
        /// line is written.
        /// </summary>
        private static string IndentCode(string code)
        {
            var result = new StringBuilder();
            using(var reader = new StringReader(code))
            {
                var indentLevel = 0;
                string line;
                while((line = reader.ReadLine()) != null)
                {
                    result.AppendLine(new string(' ', 4 * indentLevel) + line);

                    if(line.TrimEnd(' ').EndsWith("{"))
                        indentLevel++;
                    else if(line.TrimEnd(' ').EndsWith("}"))
                        indentLevel = Math.Max(0, indentLevel - 1);
                }
            }
            return result.ToString();
        }
        private string setLineEndings(String lineEnding, String code)
        {
            // A line break follows every ';', '{' and '}'. The placeholders become real characters
            // only afterwards, so %LEFT%, %RIGHT% and %SC% give braces and semicolons that stay on
            // the same line.
            code = code.Replace(";", ";" + lineEnding);
            code = code.Replace("}", "}" + lineEnding);
            code = code.Replace("{", "{" + lineEnding);
            code = code.Replace("%LEFT%", "{");
            code = code.Replace("%RIGHT%", "}");
            return code.Replace("%SC%", ";");

        }

        /// <summary>
        /// Newlines on both sides keep the // comment on its own line, apart from the code after
        /// it.
        /// </summary>
        public static string MakeComment(string comment)
        {
            return Environment.NewLine + "//" + comment + Environment.NewLine;
        }

        public static string MakeStringVar(string varName, string aString)
        {
            return "String " + varName + " = \"" + aString + "\";";
        }
        /// <summary>
        /// Allows only letters, digits, '$' and '_', so "my db" fails because of its space.
        /// </summary>
        private static bool isLegal(String name) {
            char[] chars = name.ToCharArray();
            foreach(char @char in chars) {
                if(!Char.IsLetterOrDigit(@char) && @char != '$' && @char != '_')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the data source's own name if it is non-empty and legal. Otherwise it returns
        /// NAME_DATASOURCES_ followed by the current defaultNum.
        /// </summary>
        public static String GetName(DataSourceProfile x) {
            String name = x.Name;
            if(String.IsNullOrEmpty(name) || !isLegal(name))
                name = "NAME_DATASOURCES_" + defaultNum;

            return name;
        }
    }
}
