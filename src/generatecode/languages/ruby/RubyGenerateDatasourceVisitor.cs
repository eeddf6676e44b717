/*
 * Builds Ruby statements that store each data source in a dataSources hash for the Ruby RESTful
 * template. Visit stores each profile's name in a field, then lets the profile's info object call
 * back the matching Visit method. That method reads the name and appends one statement to the
 * shared generatedCode. Statements have no trailing semicolon. ADO arguments go through
 * MakeStringLiteral. XML and Saxon paths go straight into a single-quoted Ruby literal passed to
 * File.open in binary mode.
 */
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using System.Collections.Generic;
using System;

namespace ElraNo.net.obteren.arrow.generatecode.languages.ruby
{
    public class RubyGenerateDatasourceVisitor : BaseDataSourceVisitor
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
            arrayIndexDatasource += "= AdoDataSource.new(" + MakeStringLiteral(dataSource.FactoryClass);
            arrayIndexDatasource += ",";
            arrayIndexDatasource += MakeStringLiteral(dataSource.ConnectionString);
            arrayIndexDatasource += ")";

            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        public override void VisitXPath10DataSource(DotNetXmlDataSourceInfo dataSource)
        {
            string arrayIndexDatasource = MakeArrayIndexDatasource();
            // Only single quotes are escaped here, so a Url O'Brien.xml is written as
            // 'O\'Brien.xml'.
            arrayIndexDatasource += "= XmlDataSource.new(File.open('" + dataSource.Url.Replace("'", "\\'") + "', 'rb'))";

            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        public override void VisitSaxonDataSource(ElraNo.net.obteren.arrow.datasource.xml.saxon.SaxonDataSourceInfo saxonDataSourceInfo)
        {
            string arrayIndexDatasource = MakeArrayIndexDatasource();
            arrayIndexDatasource += "= SaxonDataSource.new(File.open('" + saxonDataSourceInfo.Url.Replace("'", "\\'") + "', 'rb'))";

            this.generatedCode.InitalizeCode += arrayIndexDatasource;
        }

        /// <summary>
        /// Sets the comment marker for generated Ruby code to #.
        /// </summary>
        protected override string CommentMark => "#";

        private string MakeArrayIndexDatasource()
        {
            // The leading newline starts each statement on its own line, and the trailing space
            // separates the key from the "= ..." that follows.
            string str = Environment.NewLine +"dataSources[" + MakeStringLiteral(datasourceName) + "] ";
            return str;
        }

    }
}
