/*
 * Turns each ADO, XPath 1.0 or Saxon data source into one dataSources.Add line, appended to the
 * initialization fragment, that names the source and constructs it inline. XML sources open their
 * Url with File.OpenRead. Visit records the current name before the data source dispatches back
 * here. The methods in this class write only InitalizeCode.
 */
using System;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.xml.saxon;
using ElraNo.net.obteren.arrow.generatecode.datasource;

namespace ElraNo.net.obteren.arrow.generatecode.languages.vb
{
    public class VBGenerateDatasourceVisitor : BaseDataSourceVisitor
    {
        /// <summary>
        /// Name of the profile being visited, read by GenerateAddDatasourceToMap.
        /// </summary>
        string datasourceName;

        public override DatasourceGeneratedCode Visit(List<DataSourceProfile> profiles)
        {
            foreach (var datasource in profiles)
            {
                datasourceName = GetName(datasource);
                datasource.DataSourceInfo.AcceptCodeGenerateVisitor(this);
            }
            return generatedCode;
        }

        public override void VisitAdoDataSource(AdoDataSourceInfo dataSource)
        {
            String datasource = string.Format("New AdoDataSource({0},{1})", MakeStringLiteral(dataSource.FactoryClass), MakeStringLiteral(dataSource.ConnectionString));

            string addDataSourceToMap = GenerateAddDatasourceToMap(datasource);

            generatedCode.InitalizeCode += addDataSourceToMap;
        }

        public override void VisitXPath10DataSource(DotNetXmlDataSourceInfo dataSource)
        {
            String datasource = string.Format("New XmlDataSource(File.OpenRead({0}))", MakeStringLiteral(dataSource.Url));

            string addDataSourceToMap = GenerateAddDatasourceToMap(datasource);

            generatedCode.InitalizeCode += addDataSourceToMap;
        }

        public override void VisitSaxonDataSource(SaxonDataSourceInfo saxonDataSourceInfo)
        {
            String datasource = string.Format("New SaxonDataSource(File.OpenRead({0}))", MakeStringLiteral(saxonDataSourceInfo.Url));

            string addDataSourceToMap = GenerateAddDatasourceToMap(datasource);

            generatedCode.InitalizeCode += addDataSourceToMap;
        }

        /// <summary>
        /// VB comments start with an apostrophe.
        /// </summary>
        protected override string CommentMark => "'";

        /// <summary>
        /// Doubles each quote for VB, so a"b becomes "a""b". A null literal yields "" because the
        /// null-conditional result concatenates as empty text.
        /// </summary>
        protected override string MakeStringLiteral(string literal)
        {
            return "\"" + literal?.Replace("\"", "\"\"") + "\"";
        }

        private string GenerateAddDatasourceToMap(string datasource)
        {
            // Example: a newline followed by dataSources.Add("sales",New AdoDataSource("f","c")).
            return Environment.NewLine + string.Format("dataSources.Add({0},{1})", MakeStringLiteral(datasourceName), datasource);
        }
    }
}
