/*
 * Connects ADO data sources to the provider-factory interface. Saved data sources are rebuilt from
 * XML by AdoDataSourceInfo.FromXml, and their metadata trees by DatabaseNode.FromXml. New data
 * sources are built either from a vendor element or, for Profiles, from the full list of providers
 * that WrProviderFactories reports. No control type or wizard is offered, and Wizard returns the
 * select text it was given unchanged.
 */
using System.Windows.Forms;
using System.Xml;
using net.obteren.utils.ado;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.interfaces;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    public class AdoDataProviderFactory : IDataProviderFactory
    {
        /// <summary>
        /// Value returned by UniqueName, which identifies this factory.
        /// </summary>
        internal const string FACTORY_NAME = "AdoDataSourceInfo";

        public string UniqueName
        {
            get { return FACTORY_NAME; }
        }

        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory)
        {
            return AdoDataSourceInfo.FromXml(node, rootdirectory);
        }

        public BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            return DatabaseNode.FromXml(elem, datasource);
        }

        public IDataSourceInfo CreateDatasource(XmlElement vendor)
        {
            // The vendor is chosen by the element's provider-class attribute;
            // XmlElement.GetAttribute returns an empty string when that attribute is absent.
            string ks = vendor.GetAttribute("provider-class");
            WrVendor vndr = WrProviderFactories.CreateProvider("", "", ks);
            return new AdoDataSourceInfo(vndr, "");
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
                // Builds one profile per vendor in the provider list, each wrapping a new data
                // source built for that vendor.
                WrProviderFactories.ProviderInfo vendors = WrProviderFactories.GetAllProviders();
                return
                    (from vndrOn in vendors.Vendors select new DataSourceProfile(new AdoDataSourceInfo(vndrOn, ""), "", "")).ToArray();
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
