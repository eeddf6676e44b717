/*
 * A variant of the C# generator whose program sends the report to a service at a URL, not to an
 * in-process engine. The generated Main declares the URL, the template path and the output path as
 * string variables. The class end opens the template and creates the output in using blocks, then
 * calls Process on a ReportPdf built from the Uri and both streams. Data source code comes from
 * each source's generator with IsRestFul set. Template variables become a List<TemplateVariable>
 * assigned to the first data source's Variables.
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
    class CSharpRestfulGenerator : CSharpCodeGenerator
    {

        internal override string GenerateClassStart(string className, string templateLocation)
        {
            // The same placeholder rule for a missing location as the base C# generator. Here the
            // path, with doubled backslashes, goes into the templateFilePath variable.
            if (templateLocation == null || String.IsNullOrEmpty(templateLocation))
                templateLocation = "INSERT TEMPLATE FILE LOCATION HERE";

            templateLocation.replaceFirst("\\..*", ".pdf");
            // The service address is written into URL_PATH as a fixed default for the user to
            // change.
            var mystr = "namespace " + className + "{" + "class " + className + "{" + "static void Main(string[] args){" +
                        MakeComment("Set connection string props") +
                        MakeStringVar("URL_PATH", "http://localhost:8080") +
                        MakeStringVar("templateFilePath", templateLocation.Replace("\\", "\\\\")) +
                        "Uri uri = new Uri(URL_PATH);" +
                        MakeStringVar("outputFilePath", "MyReport") + "\n";
            return mystr;
        }

        internal override string GenerateClassEnd(IDocumentInfo doc)
        {
            string str = "";
            bool first = true;

            // Built as in the base generator but with DataSource values, and %LEFT%/%RIGHT% keep
            // each entry on one line.
            str += "var dataSources = new Dictionary<string, DataSource>() {";
            foreach (var datasource in doc.DocData.AllDataSources)
            {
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
            str += MakeComment("use RESTFul to run it");
            // The two using blocks end with "}}", which FinalCheck splits onto two lines. The
            // streams are disposed when the blocks end, so no Close calls are generated.
            str += "using (var templateFile = File.OpenRead(templateFilePath)){" +
                   "using (var outputFile = File.Create(outputFilePath)){" +
                   "var report = new ReportPdf(uri, templateFile, outputFile);" + 
                   "report.Process(dataSources);" + "}}";
            foreach (var datasource in doc.DocData.AllDataSources)
            {
                str += datasource.DataSourceInfo.GetCodeGenerator().CSharpGenerateEnd(GetName(datasource));
            }
            str += "}" + "}" + "}";
            return str;
        }

        internal override string GenerateDatasource(DataSourceProfile datasource)
        {
            var generator = datasource.DataSourceInfo.GetCodeGenerator();
            // The flag has to be set before CSharpGenerate is called, because that call produces
            // the text.
            generator.IsRestFul = true;
            return generator.CSharpGenerate(GetName(datasource));
        }

        internal override string GenerateImports()
        {
            var code = "using System;using System.Collections.Generic;using System.Linq;using System.Text;using System.IO;";
            code += MakeImport(typeof(ObterenInterfaces.net.obteren.api.csharp.IReportDataSource).Namespace);
            code += MakeImport(typeof(ObterenReportsDrivers.net.obteren.datasource.DatasetFactory).Namespace);
            code += MakeImport(typeof(ObterenReportsAPI.net.obteren.api.csharp.JsonDataSourceImpl).Namespace);
            // The same namespaces as the base generator except the last, which is the client
            // library's namespace.
            code += MakeImport("RESTfulEngine.CSharpClient");
            return code;
        }

        internal override string GenerateVarCode(IDocumentInfo doc)
        {
            // Each template variable adds one TemplateVariable to the list, and the list is set on
            // the first data source's Variables.
            var mystr = "List<TemplateVariable> variableList = new List<TemplateVariable>();";
            mystr += MakeComment("These are report template Paremeters/Variables, insert the values you want to use");

            foreach (var var in doc.DocData.TemplateVars)
            {
                mystr += GenerateVariable(var);
            }
            mystr += MakeComment("This is the hashmap where we pass in report Parameters/variables");
            mystr += GetName(doc.DocData.AllDataSources.First()) + "Data.Variables = variableList;";
            return mystr;
        }

        internal override string GenerateVariable(TemplateVar var)
        {
            string value = "";
            // The same sample values as the base generator, chosen by the VAR_ names, but every
            // value is written inside quotes. An INT variable gives Value = "2", and text or any
            // other type gives Value = "testText".
            switch (var.VarType)
            {
                case TemplateVariable.VAR_TYPE.VAR_BOOL:
                    value = "true";
                    break;
                case TemplateVariable.VAR_TYPE.VAR_DATE:
                    value = "DateTime.Now";
                    break;
                case TemplateVariable.VAR_TYPE.VAR_DOUBLE:
                    value = "1.1";
                    break;
                case TemplateVariable.VAR_TYPE.VAR_INT:
                    value = "2";
                    break;
                default:
                    value = "testText";
                    break;
            }
            // %LEFT% and %RIGHT% stop FinalCheck from breaking the object initializer's braces
            // onto their own lines.
            var mystr = "variableList.Add(new TemplateVariable() %LEFT% Name = \"" + var.Name + "\", Value = \"" + value + "\" %RIGHT%);";
            return mystr;
        }
    }
}
