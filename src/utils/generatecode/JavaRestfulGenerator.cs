/*
 * Produces a Java client program that asks a report server over HTTP to run the report, instead of
 * running the engine in-process. It keeps the base generator's piece structure but replaces the
 * class start, class end, imports and variable code. The start declares the server URL, and the
 * end builds a ReportPdf on that URL and runs it with the collected data sources. Variables are
 * gathered into a list of TemplateVariable objects, and data source snippets are produced with the
 * RESTful flag set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ikvm.extensions;
using net.obteren.api.csharp;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.net.obteren.arrow.utils;

namespace ElraNo.net.obteren.arrow.utils.generatecode
{
	class JavaRestfulGenerator : JavaCodeGenerator
	{
		internal override string GenerateClassStart(String className, String templateLocation)
		{
			if (string.IsNullOrEmpty(templateLocation))
				templateLocation = "INSERT TEMPLATE FILE LOCATION HERE";
			//set our output report document name
			String outputReport = templateLocation.replaceFirst("\\..*", ".pdf");

			//this is all the generatecode before we add the datasource and Variables
			String retval = "public class " + className +
				"{public static void main(String[] args) throws Exception {" +
				"File fileReport = new File(\"MyReport.pdf\");" +
				"FileInputStream template = new FileInputStream(\"" + templateLocation.Replace("\\", "\\\\") + "\");" +
				"FileOutputStream reportStream = new FileOutputStream(fileReport);" +
				MakeComment("Set connection string props") +
				MakeStringVar("URL_PATH", "http://localhost:8080") +
				"URL uri = new URL(URL_PATH);";
			// URL_PATH is emitted as a string variable with a local default the user can edit, and
			// the uri built from it is what GenerateClassEnd passes to ReportPdf.
			return retval;
		}

		//generate the code for the end of the main, and closes files accordingly
		internal override string GenerateClassEnd(IDocumentInfo doc)
		{
			//declaration statement so that you can make your own use of the datasources
			String setDataSources = "";
			// The map uses the DataSource type here, where the base generator uses
			// DataSourceProvider.
			setDataSources += "HashMap<String, DataSource> dataSources = new HashMap<String, DataSource>();";
			foreach (DataSourceProfile datasource in doc.DocData.AllDataSources)
			{
				setDataSources += "dataSources.put(";
				setDataSources += "\"" + datasource.Name + "\", ";
				setDataSources += GetName(datasource) + "Data";
				setDataSources += ");";
			}
			setDataSources += "\n";
			setDataSources += MakeComment("run it with RESTFul to run it");
			setDataSources += "ReportPdf report = new ReportPdf(uri, template, reportStream);";
			setDataSources += "report.process(dataSources);";

			String retval = setDataSources;
			// After the report has been processed, each data source emits its end code, which for
			// XML closes the input stream.
			foreach (DataSourceProfile datasource in doc.DocData.AllDataSources)
			{
				retval += datasource.DataSourceInfo.GetCodeGenerator().JavaGenerateEnd(GetName(datasource));
			}
			retval += "}}";
			return retval;
		}

		internal override string GenerateDatasource(DataSourceProfile datasource)
		{
			DatasourceCodeGenerator generator = datasource.DataSourceInfo.GetCodeGenerator();
			// Must be set before JavaGenerate, so that generators that check it, such as the XML
			// and ADO ones, emit their RESTful data source types.
			generator.IsRestFul = true;
			return generator.JavaGenerate(GetName(datasource));
		}

		internal override string GenerateImports()
		{
			// Puts the generated file in package test, followed by imports for the client library
			// and the standard collections.
			String retval = "package test;";
			retval += MakeImport("client.*");
			retval += MakeImport("org.junit.Test");
			retval += MakeImport("java.io.*");
			retval += MakeImport("java.net.URL");
			retval += MakeImport("java.util.Arrays");
			retval += MakeImport("java.util.HashMap");
			retval += MakeImport("java.util.LinkedList");
			retval += MakeImport("java.util.List");
			return retval;
		}

		internal override string GenerateVarCode(IDocumentInfo doc)
		{
			String retval = "List<TemplateVariable> variableList = new LinkedList<TemplateVariable>();";
			retval += MakeComment("These are report template Paremeters/Variables, insert the values you want to use");
			foreach (TemplateVar var in doc.DocData.TemplateVars)
				{
					retval += GenerateVariable(var);
				}
			retval += MakeComment("This is the hashmap where we pass in report Parameters/variables");
			// The variable list is attached only to the first data source, and First() throws when
			// there are none.
			retval += GetName(doc.DocData.AllDataSources.First()) + "Data.setVariables(variableList);";
			return retval;
		}

		internal override string GenerateVariable(TemplateVar var)
		{
			String value = "";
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
						value = "testText";
						break;
					}
			}
			// Every value is quoted, so all variables reach the server as strings, e.g. an int
			// variable count yields variableList.add(new TemplateVariable("count","2"));.
			String retval = "variableList.add(new TemplateVariable(\"" + var.Name + "\",\"" + value + "\"));";
			return retval;
		}
	}
}
