using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using net.obteren.utils.ado;
using Obteren.Core.Data.parser;
using ElraNo.net.obteren.arrow;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.udt;
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.generatecode.datasource;
using ElraNo.net.obteren.arrow.schedule;
using ObterenInterfaces.net.obteren.api.csharp;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsDrivers.net.obteren.AccessProviders;

namespace ElraNo.net.obteren.arrow.datasource
{
	/// <summary>
	/// Common interface for our vendor datasources.
	/// </summary>
	public interface IDataSourceInfo : ICodeGenerateElement
	{
		IDataSourceInfo Duplicate();

		/// <summary>
		/// get/set the connection information for the vendor.
		/// </summary>
		WrCredentials Credentials { get; set; }

		/// <summary>
		/// The raw connection string, as returned. Some vendors, like "chrnoicle" have a empty string.
		/// </summary>
		string ConnectionString { get; set; }

        /// <summary>
        /// Return the properties that are part of the connection arguments. Options are in the
        /// "ExtraInformation" dictionary. Mostly used for code-gen (though drivers can be more flexible and
        /// allow new options to be displayed in the connection dialog), but can be used by wizards. The
        /// meaning of each property is found in its driver. See BaseFullAccessProvider.PropertyInfo.
        /// </summary>
        IEnumerable<BaseFullAccessProvider.PropertyInfo> ConnectionProperties { get; }
		
		/// <summary>
		/// Returns true it connection requires user and password; otherwise false.
		/// </summary>
		bool NeedCredentials { get; }
		/// <summary>
		/// Within the credentials, there may be more info needed. Do not remove this (it is in Kailua); some
        /// of the data sources use Kailua before it was deprecated.
		/// </summary>
		string[] OtherCredentials { get; set; }
		
		/// <summary>
		/// The data source that the engine will receive.
		/// </summary>
		IReportDataSource EngineDataSource { get; }
		
		/// <summary>
		/// The name of the vendor.
		/// </summary>
		string VendorName { get; }
		
		/// <summary>
		/// A (brief) readonly string we display to the user identifying this data source; often the name of the
		/// database or xml file.
		/// </summary>
		string ConnectionInfo { get; }
		
		/// <summary>
		/// Name of the factory that created this datasource.
		/// </summary>
		string FactoryClass { get; }
		
		/// <summary>
		/// Which way to get connection information.
		/// </summary>
		IDataProviderFactory Factory { get; }
		
		/// <summary>
		/// The GUID for datasource.
		/// </summary>
		string GUID { get; }

		event WrDatabase.LoadStatus loadStatus;
		void ResetConnection();
        void ReloadMetadata();

		/// <summary>
		/// Read a file and get the nodes to work with them
		/// </summary>
		/// <param name="filename">the filename (or id) for this data</param>
		BaseNode BuildNodes(string filename);

		/// <summary>
		/// The Datasets that have been loaded by the user.
		/// </summary>
		DatasetBase[] Datasets { get; }
		/// <summary>
		/// Add a specific dataset to those managed
		/// </summary>
		/// <param name="dataset"></param>
		void AddDataset(DatasetBase dataset);
		/// <summary>
		/// Delete a specific dataset
		/// </summary>
		/// <param name="datasetName"></param>
		void RemoveDataset(string datasetName);
		/// <summary>
		/// Update a specific dataset
		/// </summary>
		/// <param name="datasetName">name of dataset to update</param>
		/// <param name="dataset">new dataset to put in</param>
		void UpdateDataset(string datasetName, DatasetBase dataset);

		/// <summary>
		/// false if setProfile or setCredentials have been called since the last successful click of the connect button
		/// </summary>
		bool HasBaseNode { get; }
		/// <summary>
		/// And load the given node with a tree structure
		/// </summary>
		void LoadBaseNode(BaseNode node);
        /// <summary>
        /// Gets the error thrown while doing a query on the data source connection.
        /// </summary>
		Exception Error { get; }

        bool CanConnect(IOpenDatasourceStatus status);
		/// <summary>
		/// false if setProfile or setCredentials have been called since the last successful click of the connect button
		/// </summary>
		bool HasConnectionInfo { get; }

		/// <summary>
		/// A (long - couple of paragraphs) name we display to the user identifying this data source.
		/// </summary>
		string FullName { get; }

		/// <summary>
		/// The GUID for the UdtFile that currently describes this datasource - the GUID of the data map.
		/// </summary>
		string UdtGuid { get; }

        /// <summary>
        /// Returns the select statement to get a single field.
        /// </summary>
        string SelectItem(TemplateVar var);
        /// <summary>
        /// Returns the select statement to get the number of rows in the select.
        /// </summary>
        string SelectCount(TemplateVar var);
        /// <summary>
        /// Returns a query that will return the first maxRows for the select.
        /// </summary>
        string SelectTopN(string select, int maxRows);

        void ToXml(XmlWriter xmlWriter, string rootdirectory, bool saveOtherCred);
        /// <summary>
		/// Returns the mode this datasource uses for the given command.
		/// </summary>
		/// <param name="query">Query string</param>
		/// <param name="tag"></param>
		/// <returns></returns>
		DataSourceUtils.QUERY_MODE GetQueryMode(string query, BaseTag tag);

		IDatasourceCodeGenerator GetCodeGenerator();

		IQueryLanguage QueryLanguage();

		void Close();

        VendorMetaData VendorMetaData();
	}
}
