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
        DatasourceGeneratedCode code = new DatasourceGeneratedCode();
        string datasourceName;

        public override DatasourceGeneratedCode Visit(List<DataSourceProfile> profiles)
        {
            foreach (var datasource in profiles)
            {
                datasourceName = GetName(datasource);
                code.ListItemsCode += datasourceName + "DataSource, ";
                datasource.DataSourceInfo.AcceptCodeGenerateVisitor(this);
            }
            return code;
        }

        public override void VisitAdoDataSource(AdoDataSourceInfo dataSource)
        {
            string adoDatasourceInititialization = "\n" + datasourceName + "DataSource = AdoDataSource(";
            adoDatasourceInititialization += Environment.NewLine + MakeStringLiteral(datasourceName) + ",";
            adoDatasourceInititialization += Environment.NewLine + MakeStringLiteral(dataSource.FactoryClass) + ",";
            adoDatasourceInititialization += Environment.NewLine + MakeStringLiteral(dataSource.ConnectionString);
            adoDatasourceInititialization += Environment.NewLine + ")";
            code.InitalizeCode += adoDatasourceInititialization;
        }

        public override void VisitXPath10DataSource(DotNetXmlDataSourceInfo dataSource)
        {
            string xPath10Datasource = "\nwith open(" + MakeStringLiteral(dataSource.Url) + ", 'rb') as xml_file" + datasourceName +
                ":\nxml_data" + datasourceName + " = xml_file" + datasourceName + ".read()";
            xPath10Datasource += "\nXmlDataSource(\"" + datasourceName + "\", xml_data" + datasourceName + ")";

            code.InitalizeCode += xPath10Datasource;
        }

        public override void VisitJsonDataSource(JsonDataSourceInfo dataSource)
        {
            string jsonDatasource = Environment.NewLine + "JsonDataSource(";
            jsonDatasource += Environment.NewLine + MakeStringLiteral(datasourceName) +",";
            jsonDatasource += Environment.NewLine + MakeStringLiteral(dataSource.Url) + ",";
            jsonDatasource += MakeCredentialsBlock(dataSource.Credentials);
            jsonDatasource += Environment.NewLine + ")";
            code.InitalizeCode += jsonDatasource;
        }

        public override void VisitODataDataSource(ODataSourceInfo dataSource)
        {
            string oDataDatasource = "\nODataDataSource(";
            oDataDatasource += Environment.NewLine + MakeStringLiteral(datasourceName) + ",";
            oDataDatasource += Environment.NewLine + MakeStringLiteral(dataSource.Url) + ",";
            if(!string.IsNullOrEmpty(dataSource.Version.ToString()))
                oDataDatasource += Environment.NewLine + MakeStringLiteral(dataSource.Version.ToString()) + ",";
            oDataDatasource += MakeCredentialsBlock(dataSource.Credentials);
            oDataDatasource += Environment.NewLine + ")";

            code.InitalizeCode += oDataDatasource;
        }

        public override void VisitSalesForceDataSource(SFDataSourceInfo dataSource)
        {
            code.InitalizeCode += "\n# Sales Force is not support by the Python Rest Client";
        }

        public override void VisitMongoDataSource(MongoDBSourceInfo dataSource)
        {
            code.InitalizeCode += "\n# MongoDB is not support by the Python Rest Client";
        }

        public override void VisitSaxonDataSource(SaxonDataSourceInfo saxonDataSourceInfo)
        {
            string saxonDatasource = "\nwith open(" + MakeStringLiteral(saxonDataSourceInfo.Url) + ", 'rb') as xml_file" + datasourceName +
                ":\nxml_data" + datasourceName + " = xml_file" + datasourceName + ".read()";
            saxonDatasource += "\nSaxonDataSource(\"" + datasourceName + "\", xml_data" + datasourceName + ")";
            
            code.InitalizeCode += saxonDatasource;
        }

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
