/*
 * Visitor contract for generating data source code: Visit takes a list of profiles and returns the
 * generated code, and each concrete data source type has its own method.
 */
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.datasource.salesforce;
using ElraNo.net.obteren.arrow.datasource.xml.saxon;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.odata;
using ElraNo.net.obteren.arrow.datasource.mongodb;

namespace ElraNo.net.obteren.arrow.generatecode
{
    /// <summary>
    /// Iterface to be implemented by each datasource visitor.
    /// </summary>
	public interface IGenerateDataSourceVisitor
	{
		/// <summary>
		/// Only this method returns a result; the per-type methods return void.
		/// </summary>
		DatasourceGeneratedCode Visit(List<DataSourceProfile> profiles);

		/// <summary>
		/// A new data source type needs its own method here, which every implementing visitor must
		/// then supply.
		/// </summary>
		void VisitAdoDataSource(AdoDataSourceInfo dataSource);
		void VisitSalesForceDataSource(SFDataSourceInfo dataSource);
		void VisitXPath10DataSource(DotNetXmlDataSourceInfo dataSource);
		void VisitJsonDataSource(JsonDataSourceInfo dataSource);
		void VisitODataDataSource(ODataSourceInfo dataSource);
		void VisitMongoDataSource(MongoDBSourceInfo dataSource);
		void VisitSaxonDataSource(SaxonDataSourceInfo saxonDataSourceInfo);
	}
}
