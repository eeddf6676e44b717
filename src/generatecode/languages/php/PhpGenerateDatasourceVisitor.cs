/*
 * Builds PHP statements that put each data source into a $dataSources array for the PHP RESTful
 * template. Visit stores each profile's name in a field, then lets the profile's info object call
 * back the matching Visit method. That method reads the name and appends one statement to the
 * shared generatedCode. ADO sources are created from the factory class and connection string. XML
 * and Saxon sources are created from the file at Url, read through readFromFile in the generated
 * code.
 */
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using System.Collections.Generic;
using System;
using ElraNo.net.obteren.arrow.utils;

namespace ElraNo.net.obteren.arrow.generatecode.languages.php
{
    public class PhpGenerateDatasourceVisitor : BaseDataSourceVisitor
    {
        private string datasourceName;
        public override DatasourceGeneratedCode Visit(List<DataSourceProfile> profiles)
        {
            foreach (DataSourceProfile profile in profiles)
            {
                // Set before dispatch, because MakeArrayIndexDatasource reads this field.
                datasourceName = GetName(profile);
                profile.DataSourceInfo.AcceptCodeGenerateVisitor(this);
            }
            return this.generatedCode;
        }
        

        public override void VisitAdoDataSource(AdoDataSourceInfo dataSource)
        {
            string arrayIndexDatasource = MakeArrayIndexDatasource();
            arrayIndexDatasource += "= AdoDataSource::newInstance(" + MakeStringLiteral(dataSource.FactoryClass);
            arrayIndexDatasource += ",";
            arrayIndexDatasource += MakeStringLiteral(dataSource.ConnectionString);
            arrayIndexDatasource += ");";

            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        public override void VisitXPath10DataSource(DotNetXmlDataSourceInfo dataSource)
        {
            string arrayIndexDatasource = MakeArrayIndexDatasource();
            arrayIndexDatasource += "= XmlDataSource::newInstance(readFromFile(" + MakeStringLiteral(dataSource.Url) +"));";

            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        public override void VisitSaxonDataSource(ElraNo.net.obteren.arrow.datasource.xml.saxon.SaxonDataSourceInfo saxonDataSourceInfo)
        {
            string arrayIndexDatasource = MakeArrayIndexDatasource();
            arrayIndexDatasource += "= SaxonDataSource::newInstance(readFromFile(" + MakeStringLiteral(saxonDataSourceInfo.Url) + "));";

            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        /// <summary>
        /// Starts a new line and ends with a space, so appending "= ..." yields a statement such as
        /// $dataSources[&lt;name literal&gt;] = AdoDataSource::newInstance(...);.
        /// </summary>
        private string MakeArrayIndexDatasource()
        {
            string str = Environment.NewLine + "$dataSources[" + MakeStringLiteral(datasourceName) + "] ";
            return str;
        }

    }
}
