/*
 * Builds TypeScript statements that assign each data source into report.Datasources for the
 * TypeScript RESTful template. Visit stores each profile's name in a field, then lets the
 * profile's info object call back the matching Visit method. That method reads the name and
 * appends one assignment on a new line to the shared generatedCode. Constructors are qualified by
 * module prefixes (ado, xml, json). File-based sources read their content through readFile in the
 * generated code.
 */
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using System.Collections.Generic;
using System;

namespace ElraNo.net.obteren.arrow.generatecode.languages.typescript
{
    public class TypeScriptGenerateDatasourceVisitor : BaseDataSourceVisitor
    {
        private string datasourceName;
        public override DatasourceGeneratedCode Visit(List<DataSourceProfile> profiles)
        {
            foreach (DataSourceProfile profile in profiles)
            {
                // Set before dispatch, because GenerateAddDatasourceToMap reads this field.
                datasourceName = GetName(profile);
                profile.DataSourceInfo.AcceptCodeGenerateVisitor(this);
            }
            return this.generatedCode;
        }

        public override void VisitAdoDataSource(AdoDataSourceInfo dataSource)
        {
            String datasource = String.Format("new ado.AdoDataSource({0},{1})", MakeStringLiteral(dataSource.FactoryClass), MakeStringLiteral(dataSource.ConnectionString));
            string arrayIndexDatasource = GenerateAddDatasourceToMap(datasource);
            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        public override void VisitXPath10DataSource(DotNetXmlDataSourceInfo dataSource)
        {
            String datasource = String.Format("new xml.XmlDataSource(readFile({0}))", MakeStringLiteral(dataSource.Url));
            string arrayIndexDatasource = GenerateAddDatasourceToMap(datasource);
            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        public override void VisitJsonDataSource(JsonDataSourceInfo dataSource)
        {
            // JSON sources here are created from Url, where the C# visitor uses the connection
            // string.
            String datasource = String.Format("new json.JsonDataSource({0})", MakeStringLiteral(dataSource.Url));
            string arrayIndexDatasource = GenerateAddDatasourceToMap(datasource);
            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        public override void VisitSaxonDataSource(ElraNo.net.obteren.arrow.datasource.xml.saxon.SaxonDataSourceInfo saxonDataSourceInfo)
        {
            String datasource = String.Format("new xml.SaxonDataSource(readFile({0}))", MakeStringLiteral(saxonDataSourceInfo.Url));
            string arrayIndexDatasource = GenerateAddDatasourceToMap(datasource);
            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        /// <summary>
        /// Produces a line such as report.Datasources[&lt;name literal&gt;] = new
        /// ado.AdoDataSource(...); prefixed with a newline.
        /// </summary>
        private string GenerateAddDatasourceToMap(String datasource)
        {
            string str = Environment.NewLine + String.Format("report.Datasources[{0}] = {1};", MakeStringLiteral(datasourceName), datasource);
            return str;
        }

    }
}
