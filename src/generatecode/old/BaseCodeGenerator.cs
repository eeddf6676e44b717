using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using org.apache.commons.lang;
using Obteren.Core.Data.parser;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.generatecode.languages;
using ElraNo.net.obteren.arrow.generatecode.languages.java;
using ElraNo.net.obteren.arrow.generatecode.languages.vb;
using ElraNo.net.obteren.arrow.generatecode.languages.csharp;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.Properties;
using ElraNo.net.obteren.arrow.generatecode.languages.python;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.generatecode.languages.typescript;

namespace ElraNo.net.obteren.arrow.generatecode.old
{
    public abstract class BaseCodeGenerator : ICodeGenerator
    {
        private IGeneratorLanguage language;
        private int defaultNum;

        public BaseCodeGenerator(IGeneratorLanguage language)
        {
            this.language = language;
        }

        /// <summary>
        /// Create the entire generated code for our given language.
        /// </summary>
        /// <param name="doc">the document to generate the code for.</param>
        /// <returns>the full generated code.</returns>
        public virtual string GenerateCode(IDocumentInfo doc)
        {
            string doctlFn = "MyReport.docx";
            if (doc.Document != null)
            {
                doctlFn = doc.Document.FullName;
            }
            else if (doc.TemplateFileName != null)
            {
                doctlFn = doc.TemplateFileName;
            }

            string templateFn = EscapeFilename(Path.GetFullPath(doctlFn));
            var pdfFn = EscapeFilename(Path.ChangeExtension(Path.GetFullPath(doctlFn), ".pdf"));
            string str = GetTemplate();
            string varStr = GetIndent(str, "{2}");
            string dataStr = GenerateVarCode(doc);
            dataStr = dataStr.Replace("\n", "\n" + varStr);
            var datasourceStr = GenerateDatasources(doc.DocData.AllDataSources);
            datasourceStr = datasourceStr.Replace("\n", "\n" + varStr);
            return String.Format(str, templateFn, pdfFn, dataStr.Trim(), datasourceStr.Trim());
        }

        /// <summary>
        /// Get the indent on a line. It is the white space before the first non-white-space character.
        /// </summary>
        /// <param name="code">the code</param>
        /// <param name="marker">any legitimate marker within a line</param>
        /// <returns>the indent preceding the line the mark is on</returns>
        private static String GetIndent(string code, string marker)
        {
            int imark = code.IndexOf(marker);
            if (imark == -1)
                return "";
            int ileftmost = code.LastIndexOf("\n", imark);
            if (ileftmost == -1)
                return "";

            return code.Substring(ileftmost + 1, imark - ileftmost - 1);
        }

        /// <summary>
        /// generate a screen for each variable.
        /// </summary>
        /// <param name="variable">list of screens to make</param>
        /// <returns>nothing for compatibility with language like c#.</returns>
        public string GenerateVariableCode(List<TemplateVar> variable)
        {
            return "";
        }

        internal abstract String GetTemplate();

        internal abstract String GenerateDatasources(DataSourceProfileCollection datasources);
        internal abstract string GenerateVarCode(IDocumentInfo doc);

        public IGeneratorLanguage GetLanguage()
        {
            return language;
        }

        public static bool isAllLegalCharacters(string name)
        {
            char[] arr = name.ToCharArray();
            foreach (char c in arr)
            {
                if (!char.IsLetterOrDigit(c) && (c != '$') && (c != '_'))
                {
                    return false;
                }
            }
            return true;
        }

        public String GetName(DataSourceProfile profile)
        {
            String datasn = profile.Name;
            if (String.IsNullOrEmpty(datasn) || !isAllLegalCharacters(datasn))
                datasn = "MyDatasource_" + defaultNum++;
            return datasn;
        }

        internal virtual string EscapeFilename(string filename)
        {
            return filename;
        }
    }
}
