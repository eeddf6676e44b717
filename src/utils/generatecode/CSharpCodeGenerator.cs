/*
 * Produces a console program that renders a template to MyReport.pdf with the report engine. Main
 * initializes the engine, opens the template and output streams and calls ProcessSetup, and each
 * data source's own generator emits code for a variable named after GetName plus "Data". The class
 * end puts those variables in a dictionary keyed by the data source names, runs ProcessData and
 * ProcessComplete, and closes both streams. It then appends each source's closing code and closes
 * Main, the class and the namespace. Template variables go into a map set on the first data source
 * only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule;
using net.obteren.api.csharp;
using ikvm.extensions;

namespace ElraNo.net.obteren.arrow.utils.generatecode
{
    class CSharpCodeGenerator : BaseCodeGenerator
    {
        /// <summary>
        /// A null or empty location gets placeholder text for the user to replace. Backslashes in
        /// the path are doubled as it goes into a string literal.
        /// </summary>
        internal override string GenerateClassStart(string className, string templateLocation)
        {
            if (templateLocation == null || String.IsNullOrEmpty(templateLocation))
                templateLocation = "INSERT TEMPLATE FILE LOCATION HERE";

            templateLocation.replaceFirst("\\..*", ".pdf");
            // The braces of the namespace, the class and Main stay open here; GenerateClassEnd
            // closes all three.
            var mystr = "namespace " + className + "{" + "class " + className + "{" + "static void Main(string[] args){" +
                MakeComment("Initialize the engine") +
                "Report.Init();" +
                "FileStream template = File.OpenRead(\"" + templateLocation.Replace("\\", "\\\\") + "\");" +
                "FileStream output = File.Create(\"MyReport.pdf\");" +
                "Report myReport = new ReportPdf(template, output);" +
                MakeComment("run the report process") +
                "myReport.ProcessSetup();";
            return mystr;
        }

        internal override string GenerateClassEnd(IDocumentInfo doc)
        {
            string str = "";
            bool first = true;

            // The initializer's opening "{" is a real brace, so FinalCheck starts a new line and
            // indents after it. Each entry is wrapped in %LEFT%/%RIGHT% so it stays on one line,
            // such as {"Orders", OrdersData}. The final %RIGHT%; closes the initializer.
            str += "var dataSources = new Dictionary<string, IReportDataSource>() {";
            foreach (var datasource in doc.DocData.AllDataSources)
            {
                // Every entry after the first is preceded by a comma and a newline.
                if (!first)
                    str += ",\n";
                else
                    first = false;
                str += "%LEFT%";
                str += "\"" + datasource.Name + "\", ";
                str += GetName(datasource) + "Data";
                str += "%RIGHT%";
            }
            str += "\n";
            str += "%RIGHT%;";
            str += "myReport.ProcessData(dataSources);";
            str += "myReport.ProcessComplete();";
            str += MakeComment("close out of our template file and output");
            str += "output.Close();";
            str += "template.Close();";
            foreach (var datasource in doc.DocData.AllDataSources)
            {
                // Each data source's closing code comes after both streams are closed.
                str += datasource.DataSourceInfo.GetCodeGenerator().CSharpGenerateEnd(GetName(datasource));
            }
            str += "}" + "}" + "}";
            return str;
        }

        /// <summary>
        /// Delegates to the data source's own generator and passes the identifier GetName gives it.
        /// </summary>
        internal override string GenerateDatasource(DataSourceProfile datasource)
        {
            var generator = datasource.DataSourceInfo.GetCodeGenerator();
            return generator.CSharpGenerate(GetName(datasource));
        }

        internal override string GenerateVarCode(IDocumentInfo doc)
        {
            // Each template variable adds one map.Add line.
            var mystr = "Dictionary<string, object> map = new Dictionary<string, object>();";
            mystr += MakeComment("These are report template Paremeters/Variables, insert the values you want to use");

            foreach (TemplateVar var in doc.DocData.TemplateVars)
            {
                mystr += GenerateVariable(var);
            }
            mystr += MakeComment("This is the hashmap where we pass in report Parameters/variables");
            // The map is set only on the first data source's variable, and only when there is one.
            if (doc.DocData.AllDataSources.Any())
                mystr += GetName(doc.DocData.AllDataSources.First()) + "Data.Map = map;";
            return mystr;
        }

        internal override string GenerateVariable(TemplateVar var)
        {
            string value = "";
            // Sample values by type, for the user to replace: BOOLEAN true, DATE DateTime.Now,
            // NUMBER 1.1 and INT 2. TEXT and any other type get the quoted string testText, so a
            // TEXT variable named Region gives map.Add("Region" ,"testText");.
            switch (var.VarType)
            {
                case TemplateVariable.VAR_TYPE.BOOLEAN:
                    value = "true";
                    break;
                case TemplateVariable.VAR_TYPE.DATE:
                    value = "DateTime.Now";
                    break;
                case TemplateVariable.VAR_TYPE.NUMBER:
                    value = "1.1";
                    break;
                case TemplateVariable.VAR_TYPE.INT:
                    value = "2";
                    break;
                case TemplateVariable.VAR_TYPE.TEXT:
                default:
                    value = "\"testText\"";
                    break;
            }
            var mystr = "map.Add(\"" + var.Name + "\" ," + value + ");";
            return mystr;
        }

        internal override string GenerateImports()
        {
            // Fixed system namespaces come first. Then come the namespaces of three referenced API
            // types, read through typeof so they follow those types, and finally one namespace
            // named directly.
            var code = "using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.IO;";
            code += MakeImport(typeof(ObterenInterfaces.net.obteren.api.csharp.IReportDataSource).Namespace);
            code += MakeImport(typeof(ObterenReportsDrivers.net.obteren.datasource.DatasetFactory).Namespace);
            code += MakeImport(typeof(ObterenReportsAPI.net.obteren.api.csharp.JsonDataSourceImpl).Namespace);
            code += MakeImport("net.obteren.api.csharp");
            return code;
        }

        internal override string MakeImport(string importNamespace)
        {
            return "using " + importNamespace + ";";
        }

    }
}
