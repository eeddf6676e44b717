using System; 
using System.Xml; 
using System.Windows.Forms;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.salesforce;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet; 
using ElraNo.net.obteren.arrow.generatecode;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.odata;
using ElraNo.net.obteren.arrow.datasource.mongodb;
using ElraNo.net.obteren.arrow.interfaces;
using net.obteren.tags;

namespace ElraNo.net.obteren.arrow.datasource
{
    /// <summary>
    /// Our common interface across all adapters; a minimum of methods are guaranteed to be used by the C# framework.
    /// If you add routines, remember to add calls to nothing-data adapter as well.
    /// </summary>
    public interface IDataProviderFactory
    {
        /// <summary>
        /// A name that is common for all datasource providers that carry the provider.
        /// </summary>
		string UniqueName { get; }
        /// <summary>
        /// Read a ".adapter" XML file that is contained in the given node.
        /// </summary>
        /// <param name="node">the node to read. will be empty if it is a brand new data source</param>
        /// <param name="rootdirectory">the root directory to allow for file locations to be returned as relatives.</param>
        /// <returns>a ddtasource if the file is recognized as our own; otherwise null</returns>
        IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory);
        /// <summary>
        /// converts a node read from ElementReader", found in dmo.Reader to a BaseNode for display in the tree.
        /// </summary>
        /// <param name="elem">the node as read from ElementReader</param>
        /// <param name="datasource">the resulting data source</param>
        BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource);
		IDataSourceInfo CreateDatasource(XmlElement vendor);
		/// <summary>
		/// all of the profiles this vendor handles.
		/// </summary>
        DataSourceProfile[] Profiles { get; }
		/// <summary>
		/// The type of the dialog box for collecting datasource connection info.
		/// </summary>
		Type ControlType { get; }
		/// <summary>
		/// The datasource will (generally) allow us to do a wizard to configure a vendor tag.
		/// </summary>
		/// <param name="datasource"></param>
		/// <returns></returns>
		bool HasWizard( IDataSourceInfo datasource );
		/// <summary>
		/// The datasource will (generally) allow us to do a wizard to configure a vendor tag.
		/// the result string is specific for each vendor and not touched by this code.
		/// </summary>
		/// <param name="hwnd">display wizard relative to this application (if relevant)</param>
		/// <param name="docInfo"></param>
		/// <param name="profile"></param>
		/// <param name="tagStack"></param>
		/// <param name="tag"></param>
		/// <param name="graph">the current graph for this chart tag.</param>
		/// <param name="chartSels">which of the chart fields are enabled (if used only for a chart tag)</param>
		/// <param name="select">if not null, what to initally show as the query</param>
		/// <returns></returns>
		string Wizard( IWin32Window hwnd, IDocumentInfo docInfo, DataSourceProfile profile, BaseTag[] tagStack, 
			ChartTag tag, int graph, DataSourceHandlerBase.ChartVarsEnabledFlag chartSels, string select );
    }
}
