/*
 * Builds a standalone Java program that runs a report in-process. It is produced in pieces:
 * imports, the opening of the class and main, one data source per profile, template variable
 * values, and closing code that hands the data sources to the report and closes files. The pieces
 * share generated names: template, reportStream and myReport are declared in the class start and
 * used in the class end. Each data source variable is GetName plus Data, which matches what the
 * per-source generators emit.
 */
using System;
using System.Linq;
using ikvm.extensions;
using net.obteren.api.csharp;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.utils;

namespace ElraNo.net.obteren.arrow.utils.generatecode
{
	class JavaCodeGenerator : BaseCodeGenerator
	{
		//Generate the code for the class definition, and the start of the main method.  use the imports generatecode, as well as those two methods and the GenerateVarCode
		//to make the full class
		internal override string GenerateClassStart(String className, String templateLocation)
		{
			// A null or empty location still yields text, with a visible placeholder in the
			// FileInputStream path.
			if (string.IsNullOrEmpty(templateLocation))
				templateLocation = "INSERT TEMPLATE FILE LOCATION HERE";
			//set our output report document name
			String outputReport = templateLocation.replaceFirst("\\..*", ".pdf");

			//this is all the generatecode before we add the datasource and Variables
			String retval = "public class " + className + 
				"{public static void main(String[] args) throws Exception {" +
				"ProcessReport.init();" +
				"File fileReport = new File(\"MyReport.pdf\");" +
				"FileInputStream template = new FileInputStream(\"" + templateLocation.Replace("\\", "\\\\") + "\");" +
				"FileOutputStream reportStream = new FileOutputStream(fileReport);" +
				"ProcessReportAPI myReport = new ProcessPdf(template, reportStream);" +
				MakeComment("Preparation...") +
				"System.out.println(\"Generating report...\");" +
				"myReport.processSetup();";
			// Leaves both the class and main open, and GenerateClassEnd emits the closing }}.
			return retval;
		}

		//generate the code for the end of the main, and closes files accordingly
		internal override string GenerateClassEnd(IDocumentInfo doc)
		{
			//declaration statement so that you can make your own use of the datasources
			String setDataSources = "";
			// Collects every data source variable under its profile name, so processData receives
			// them all in one map.
			setDataSources += "HashMap<String, DataSourceProvider> dataSources = new HashMap<String, DataSourceProvider>();";
			foreach (DataSourceProfile datasource in doc.DocData.AllDataSources)
			{
				setDataSources += "dataSources.put(";
				setDataSources += "\"" + datasource.Name + "\", ";
				setDataSources += GetName(datasource) + "Data";
				setDataSources += ");";
			}
			setDataSources += "\n";
			setDataSources += "myReport.processData(dataSources);";

			String retval = setDataSources +
				"myReport.processComplete();" +
				MakeComment("ensure everything is written out to the stream") +
				"template.close();reportStream.close();";
			// Each data source's generator then emits its own cleanup, such as closing the XML
			// stream, after the report has completed and its streams are closed.
			foreach (DataSourceProfile datasource in doc.DocData.AllDataSources)
			{
				retval += datasource.DataSourceInfo.GetCodeGenerator().JavaGenerateEnd(GetName(datasource));
			}
			// Closes main and the class that GenerateClassStart opened.
			retval += "}}";
			return retval;
		}

		internal override string GenerateDatasource(DataSourceProfile datasource)
		{
			// Delegates to the data source's own generator, which names its variable
			// GetName(datasource) plus Data.
			return datasource.DataSourceInfo.GetCodeGenerator().JavaGenerate(GetName(datasource));
		}

		internal override string GenerateVarCode(IDocumentInfo doc)
		{
			String retval = "Map map = new HashMap();";
			retval += MakeComment("these are our template vars insert values you want to use");
				foreach (TemplateVar var in doc.DocData.TemplateVars)
				{
					retval += GenerateVariable(var);
				}
			retval += MakeComment("This is the function where we actually tell our report the parameter values");
			// Parameters are attached only to the first data source, and First() throws if the
			// document has no data sources.
			retval += GetName(doc.DocData.AllDataSources.First()) + "Data.setMap(map);";
			return retval;
		}

		internal override string GenerateVariable(TemplateVar var)
		{
			String value = "";
			// Each variable gets a sample value by type, e.g. an int variable count yields
			// map.put("count" ,2);. Text and URL types get a quoted testText.
			switch (var.VarType)
			{
				case TemplateVariable.VAR_TYPE.VAR_BOOL:
					{
						value = "true";
						break;
					}
				case TemplateVariable.VAR_TYPE.VAR_DATE:
					{
						value = "DateTime.Now()";
						break;
					}
				case TemplateVariable.VAR_TYPE.VAR_DOUBLE:
					{
						value = "1.1";
						break;
					}
				case TemplateVariable.VAR_TYPE.VAR_INT:
					{
						value = "2";
						break;
					}
				case TemplateVariable.VAR_TYPE.VAR_NONE:
				case TemplateVariable.VAR_TYPE.VAR_TEXT_SINGLE:
				case TemplateVariable.VAR_TYPE.VAR_TEXT_MULTI:
				case TemplateVariable.VAR_TYPE.VAR_URL:
					{
						value = "\"testText\"";
						break;
					}
			}
			String retval = "map.put(\"" + var.Name + "\" ," + value + ");";
			return retval;
		}

		internal override string GenerateImports()
		{
			String retval = "import java.io.*;";
			// MakeImport wraps each name as an import statement, and the first import is written
			// out directly.
			retval += MakeImport("java.util.HashMap");
			retval += MakeImport("java.util.Map");
			retval += MakeImport("net.windward.datasource.DataSourceProvider");
			retval += MakeImport("net.windward.datasource.jdbc.JdbcDataSource");
			retval += MakeImport("net.windward.env.SystemWrapper");
			retval += MakeImport("net.windward.xmlreport.ProcessPdf");
			retval += MakeImport("net.windward.xmlreport.ProcessReport");
			retval += MakeImport("net.windward.xmlreport.ProcessReportAPI");
			retval += MakeImport("net.windward.datasource.dom4j.Dom4jDataSource");
			retval += MakeImport("net.windward.datasource.mongodb.MongoDBDataSource");
			retval += MakeImport("net.windward.datasource.json.JsonDataSource");
			retval += MakeImport("net.windward.datasource.odata4j.OData4jDataSource");
			return retval;
		}
		internal override string MakeImport(string importNamespace)
		{
			String retval = "import " + importNamespace + ";";
			return retval;
		}
	}
}
