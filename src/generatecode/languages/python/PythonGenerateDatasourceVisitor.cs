/*
 * Builds Python code for the REST template. Visit walks the profiles, records each one's name and
 * lets the data source dispatch back to the Visit method for its type. Each such method appends
 * constructor code to InitalizeCode and "<name>DataSource, " to ListItemsCode.
 * TemplatedCodeGenerator places these at %DATASOURCES_INIT% and %DATASOURCES%. ClosingCode is
 * never written here. Salesforce and MongoDB sources add only a comment line.
 */
using System;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.xml.saxon;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.odata;
using ElraNo.net.obteren.arrow.datasource.mongodb;
using ElraNo.net.obteren.arrow.datasource.salesforce;
using ElraNo.net.obteren.arrow.generatecode.datasource;

namespace ElraNo.net.obteren.arrow.generatecode.languages.python
{
    public class PythonGenerateDatasourceVisitor : BaseDataSourceVisitor
    {
        /// <summary>
        /// Accumulates code across every Visit call on this instance. PythonRestFulGenerator
        /// creates a new visitor for each generation, so results don't carry over there.
        /// </summary>
        DatasourceGeneratedCode code = new DatasourceGeneratedCode();
        /// <summary>
        /// Set for each profile just before dispatch. The Visit methods read it to name variables,
        /// so they produce correct names only when reached through Visit.
        /// </summary>
        string datasourceName;

        public override DatasourceGeneratedCode Visit(List<DataSourceProfile> profiles)
        {
            foreach (var datasource in profiles)
            {
                datasourceName = GetName(datasource);
                // AcceptCodeGenerateVisitor calls back the Visit method that matches the data
                // source's type, and that method appends to code.
                datasource.DataSourceInfo.AcceptCodeGenerateVisitor(this);
            }
            return code;
        }

        public override void VisitAdoDataSource(AdoDataSourceInfo dataSource)
        {
            // The constructor call is spread over lines: the name, factory class and connection
            // string literals, then the closing parenthesis.
            string adoDatasourceInititialization = "\n" + datasourceName + "DataSource = AdoDataSource(";
            adoDatasourceInititialization += Environment.NewLine + MakeStringLiteral(datasourceName) + ",";
            adoDatasourceInititialization += Environment.NewLine + MakeStringLiteral(dataSource.FactoryClass) + ",";
            adoDatasourceInititialization += Environment.NewLine + MakeStringLiteral(dataSource.ConnectionString);
            adoDatasourceInititialization += Environment.NewLine + ")";
            code.InitalizeCode += adoDatasourceInititialization;
            // Entries end in a comma and space, giving e.g. "salesDataSource, hrDataSource, ";
            // Python accepts a trailing comma in a list or call.
            code.ListItemsCode += datasourceName + "DataSource, ";
        }

        public override void VisitXPath10DataSource(DotNetXmlDataSourceInfo dataSource)
        {
            // Reads the file at Url as bytes inside a with-block. The source name is appended to
            // xml_file and xml_data so several XML sources don't clash. The body's four-space
            // indent survives because the same prefix is added to every line.
            string xPath10Datasource = "\nwith open(" + MakeStringLiteral(dataSource.Url) + ", 'rb') as xml_file" + datasourceName +
                ":\n    xml_data" + datasourceName + " = xml_file" + datasourceName + ".read()";
            xPath10Datasource += "\n" + datasourceName + "DataSource = XmlDataSource(\"" + datasourceName + "\", xml_data" + datasourceName + ")";

            code.InitalizeCode += xPath10Datasource;
            code.ListItemsCode += datasourceName + "DataSource, ";
        }

        public override void VisitJsonDataSource(JsonDataSourceInfo dataSource)
        {
            string jsonDatasource = Environment.NewLine + datasourceName + "DataSource = JsonDataSource(";
            jsonDatasource += Environment.NewLine + MakeStringLiteral(datasourceName) +",";
            jsonDatasource += Environment.NewLine + MakeStringLiteral(dataSource.Url) + ",";
            // Null credentials add nothing, so the call ends after the URL line's trailing comma,
            // which Python allows.
            jsonDatasource += MakeCredentialsBlock(dataSource.Credentials);
            jsonDatasource += Environment.NewLine + ")";
            code.InitalizeCode += jsonDatasource;
            code.ListItemsCode += datasourceName + "DataSource, ";
        }

        public override void VisitODataDataSource(ODataSourceInfo dataSource)
        {
            string oDataDatasource = "\n" + datasourceName + "DataSource = ODataDataSource(";
            oDataDatasource += Environment.NewLine + MakeStringLiteral(datasourceName) + ",";
            oDataDatasource += Environment.NewLine + MakeStringLiteral(dataSource.Url) + ",";
            // The version line appears only when its text is non-empty; otherwise the credentials
            // follow the URL directly.
            if(!string.IsNullOrEmpty(dataSource.Version.ToString()))
                oDataDatasource += Environment.NewLine + MakeStringLiteral(dataSource.Version.ToString()) + ",";
            oDataDatasource += MakeCredentialsBlock(dataSource.Credentials);
            oDataDatasource += Environment.NewLine + ")";

            code.InitalizeCode += oDataDatasource;
            code.ListItemsCode += datasourceName + "DataSource, ";
        }

        public override void VisitSalesForceDataSource(SFDataSourceInfo dataSource)
        {
            // Sources of this type get only a comment and are left out of ListItemsCode.
            code.InitalizeCode += "\n# Sales Force is not support by the Python Rest Client";
        }

        public override void VisitMongoDataSource(MongoDBSourceInfo dataSource)
        {
            code.InitalizeCode += "\n# MongoDB is not support by the Python Rest Client";
        }

        public override void VisitSaxonDataSource(SaxonDataSourceInfo saxonDataSourceInfo)
        {
            // Same shape as the XPath 1.0 case, but it constructs SaxonDataSource.
            string saxonDatasource = "\nwith open(" + MakeStringLiteral(saxonDataSourceInfo.Url) + ", 'rb') as xml_file" + datasourceName +
                ":\n    xml_data" + datasourceName + " = xml_file" + datasourceName + ".read()";
            saxonDatasource += "\n" + datasourceName + "DataSource = SaxonDataSource(\"" + datasourceName + "\", xml_data" + datasourceName + ")";
            
            code.InitalizeCode += saxonDatasource;
            code.ListItemsCode += datasourceName + "DataSource, ";
        }

        /// <summary>
        /// Domain, user name and password each become a list item on a new line, in that order;
        /// null credentials give an empty string.
        /// </summary>
        private string MakeCredentialsBlock(Kailua.net.obteren.utils.WrCredentials credentials)
        {
            var list = "";
            if (credentials != null)
            {
                list += MakeListItemNewLine(credentials.Domain);
                list += MakeListItemNewLine(credentials.Username);
                list += MakeListItemNewLine(credentials.Password);
            }
            return list;
        }
    }
}
