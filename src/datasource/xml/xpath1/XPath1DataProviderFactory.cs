using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.interfaces;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource;

namespace ElraNo.net.obteren.arrow.datasource.xml.xpath1
{
    /// <summary>
    /// support for XML (XPath 1.0) data source
    /// </summary>
    public class XPath1DataProviderFactory : IDataProviderFactory
    {
        /// <summary>
        /// unique name of this factory - specifically for schema files - the BaseNode must have this unique name.
        /// </summary>
        internal const string FACTORY_NAME = "XmlDataSourceInfo";

        /// <summary>
        /// gets the unique name of this factory.
        /// </summary>
        /// <returns>The unique name of this factory.</returns>
        public string UniqueName { get { return FACTORY_NAME; } }

        /// <summary>
        ///  creates the datasource info from the XML, only used on files where this factory created the datasource info.
        /// </summary>
        /// <param name="node">The XML node.</param>
        /// <param name="rootdirectory">The root directory.</param>
        /// <returns>The datasource info object.</returns>
        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory)
        {
        	// Only called for nodes written by this factory; the node's name must equal
        	// FACTORY_NAME.
        	return XPath1DataSourceInfo.FromXml(node, rootdirectory);
        }

	    /// <summary>
	    /// Create a base node from XML.
	    /// </summary>
	    /// <param name="elem">The xml element from which to create the node.</param>
        /// <param name="datasource">The datasource that was created with this node.</param>
	    /// <returns>The created node.</returns>
	    public BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource)
	    {
		    // The 10 is passed straight through to XmlDatabase.FromXml.
		    return XmlDatabase.FromXml(elem, datasource, 10);
	    }

        /// <summary>
        /// creates a datasource info object.
        /// </summary>
        /// <param name="vendor">If not null, will set the type as defined by the XML.<BR/>
        /// Optional and only needed if our factory supports more than one type (like the ADO data source factory).</param>
        /// <returns>The datasource info object.</returns>
        public IDataSourceInfo CreateDatasource(XmlElement vendor)
        {
            // The vendor element is ignored because this factory supports only one type of data
            // source.
            return new XPath1DataSourceInfo();
        }

        /// <summary>
        /// Gets the profils we support.
        /// </summary>
        /// <value>The profiles.</value>
        public DataSourceProfile[] Profiles { get { return new DataSourceProfile[] { new DataSourceProfile(new XPath1DataSourceInfo(), "", "") }; } }

        /// <summary>
        /// Special for XML, if we support any datasources with AdCode.
        /// </summary>
        /// <value>The control type.</value>
        public virtual Type ControlType { get { return null; } }

        /// <summary>
        /// If we support any datasources with a Control but not running on the CLR.
        /// </summary>
        /// <value>The control type.</value>
        public virtual Type NTControlType { get { return null; } }

        /// <summary>
        /// true if this factory has a wizard
        /// </summary>
        public virtual bool HasWizard(IDataSourceInfo datasource)
        {
            // This factory has no wizard, so Wizard hands back the select statement unchanged.
            return false;
        }

        /// <summary>
        /// runs the configuration wizard for this factory (if it has one)
        /// </summary>
        /// <param name="hwnd">The main form we are running ons.</param>
        /// <param name="docInfo">The report document info object.</param>
        /// <param name="profile">The data source info provider, with the info for this factory.</param>
        /// <param name="tagStack">RepeatedSectionTag we are in (if any).</param>
        /// <param name="tag">Tag we are changing.</param>
        /// <param name="graph">Tag index to be passed to engine (and rightHandSide chart datasets).</param>
        /// <param name="chartSels">rightHandSides chart sets to enable/disable.</param>
        /// <param name="select">The currents select statement.</param>
        /// <returns>
        /// updates select.
        /// </returns>
        public string Wizard(IWin32Window hwnd, IDocumentInfo docInfo, DataSourceProfile profile, BaseTag[] tagStack, ChartTag tag, int graph, DataSourceHandlerBase.ChartVarsEnabledFlag chartSels, string select)
        {
            return select;
        }
    }
}
