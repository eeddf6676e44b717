/*
 * Connects ADO schema data sources to the provider-factory interface. Saved data sources are
 * rebuilt by AdoSchemaDataSourceInfo.FromXml, and their metadata trees by DatabaseNode.FromXml.
 * New data sources are always a default AdoSchemaDataSourceInfo, whatever vendor element is passed
 * in. No control type or wizard is offered, and Wizard returns the select text it was given
 * unchanged.
 */
using System.Windows.Forms;
using System.Xml;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.interfaces;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    public class AdoSchemaDataProviderFactory: IDataProviderFactory
    {
        internal const string FACTORY_NAME = "AdoSchemaDataSourceInfo";

        public string UniqueName
        {
            get { return FACTORY_NAME; }
        }

        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory)
        {
            return AdoSchemaDataSourceInfo.FromXml(node, rootdirectory);
        }

        public BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            return DatabaseNode.FromXml(elem, datasource);
        }

        public IDataSourceInfo CreateDatasource(XmlElement vendor)
        {
            // The vendor element is ignored.
            return new AdoSchemaDataSourceInfo();
        }

        public virtual System.Type ControlType
        {
            get { return null; }
        }

        public virtual System.Type NTControlType
        {
            get { return null; }
        }

        public DataSourceProfile[] Profiles
        {
            get
            {
                // Returns exactly one profile, unlike the ADO factory, which returns one profile
                // per installed provider.
                return new[] {new DataSourceProfile(new AdoSchemaDataSourceInfo(), "", "")};
            }
        }

        public virtual bool HasWizard(IDataSourceInfo datasource)
        {
            return false;
        }

        public string Wizard(IWin32Window hwnd, IDocumentInfo docInfo, DataSourceProfile profile, BaseTag[] tagStack, ChartTag tag, int graph, DataSourceHandlerBase.ChartVarsEnabledFlag chartSels, string select)
        {
            return select;
        }
    }
}
