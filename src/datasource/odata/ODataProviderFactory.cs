/*
 * Registers the OData data source with the generic provider mechanism under the name in
 * FACTORY_NAME. Loading a data source or node from XML is delegated to ODataSourceInfo.FromXml and
 * ODataServiceNode.FromXml. Creating a data source without parameters throws.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.interfaces;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
    public class ODataProviderFactory : IDataProviderFactory
    {
        /// <summary>
        /// UniqueName returns this constant, so it is the key this factory is known by; changing it
        /// changes that key.
        /// </summary>
        internal const string FACTORY_NAME = "ODataSourceInfo";

        public string UniqueName { get { return FACTORY_NAME; } }

        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory)
        {
            return ODataSourceInfo.FromXml(node, rootdirectory);
        }

        public BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            return ODataServiceNode.FromXml(elem, datasource);
        }

        public IDataSourceInfo CreateDatasource(XmlElement vendor)
        {
            throw new NotSupportedException("cannot create an ODataSourceInfo with no parameters");
        }

        public DataSourceProfile[] Profiles
        {
            // Each read builds a new array holding one profile, over an ODataSourceInfo made from
            // an empty string.
            get { return new DataSourceProfile[] { new DataSourceProfile(new ODataSourceInfo(""), "", "") }; }
        }

        public virtual Type ControlType { get { return null; } }
        public virtual bool HasWizard(IDataSourceInfo datasource) { return true; }
        public string Wizard(IWin32Window hwnd, IDocumentInfo docInfo, DataSourceProfile profile, BaseTag[] tagStack, ChartTag tag, int graph, DataSourceHandlerBase.ChartVarsEnabledFlag chartSels, string select)
        {
            // No dialog is shown; the select string passed in is returned unchanged.
            return select;
        }
        public virtual Type NTControlType { get { return null; } }
    }
}
