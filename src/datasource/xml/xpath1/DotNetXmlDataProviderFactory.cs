using System.Xml;
using System.Windows.Forms;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.xml.dotnet;
using ElraNo.net.obteren.arrow.interfaces;
using net.obteren.tags;

namespace ElraNo.net.obteren.arrow.datasource.xml.xpath1
{
    public class DotNetXmlDataProviderFactory : IDataProviderFactory
    {
        internal const string FACTORY_NAME = "XmlDataSourceInfo";
        /// <summary>
        /// Gets a nonlocalized name of this factory.
        /// </summary>
        public string UniqueName
        {
            get { return FACTORY_NAME; }
        }

        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory)
        {
            return DotNetXmlDataSourceInfo.FromXml(node, rootdirectory);
        }

        public BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            return XmlDatabase.FromXml(elem, datasource, 10);
        }

        public IDataSourceInfo CreateDatasource(XmlElement vendor)
        {
            return new DotNetXmlDataSourceInfo();
        }

        /// <summary>
        /// Gets the profiles we support for this datasource.
        /// </summary>
        public DataSourceProfile[] Profiles
        {
            get { return new[] { new DataSourceProfile(new DotNetXmlDataSourceInfo(), "", "") }; }
        }

        /// <summary>
        /// Gets the type of control to use for editing this source. If this is 
        /// null, it is treated as no edit UI is available.
        /// </summary>
        public virtual System.Type ControlType
        {
            get { return null; }
        }

        public virtual System.Type NTControlType
        {
            get { return null; }
        }

        /// <summary>
        /// Returns if this provider is resposible for this datasource.
        /// </summary>
        /// <param name="datasource">The datasource to check.</param>
        /// <returns>True if this provider can edit/create this datasource.</returns>
        public virtual bool HasWizard(IDataSourceInfo datasource)
        {
            return false;
        }

        /// <summary>
        /// Allows a provider to create a datasource and/or ask for select.
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="docInfo"></param>
        /// <param name="profile"></param>
        /// <param name="tagStack"></param>
        /// <param name="tag">If non-null, tag we are going to set. This will be passed to ChartWizard.</param>
        /// <param name="graph">If tag is non-null and a chart tag, this is the graph we are doing select on.</param>
        /// <param name="chartSels">Object allowing programs to turn on or off chart vars/select.</param>
        /// <param name="select">Original select.</param>
        /// <returns>New select (or same as passed in if the wizard cancelled).</returns>
        public string Wizard(IWin32Window hwnd, IDocumentInfo docInfo, DataSourceProfile profile, BaseTag[] tagStack,
                             ChartTag tag, int graph, DataSourceHandlerBase.ChartVarsEnabledFlag chartSels, string select)
        {
            return select;
        }
    }
}
