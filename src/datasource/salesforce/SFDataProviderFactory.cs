using System;
using System.Windows.Forms;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.interfaces;
using net.obteren.tags;

namespace ElraNo.net.obteren.arrow.datasource.salesforce
{
    /// <summary>
    /// The provider factory of Salesforce sources: the one SFDataSourceInfo.Factory asks the registry for, under the name
    /// it saves as the profile's full-type.
    /// </summary>
    public class SFDataProviderFactory : IDataProviderFactory
    {
        internal const string FACTORY_NAME = "SFDataSourceInfo";

        public string UniqueName
        {
            get { return FACTORY_NAME; }
        }

        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory)
        {
            return SFDataSourceInfo.FromXml(node, rootdirectory);
        }

        /// <summary>
        /// The tree is not saved (SFDataConnectionNode.ToXml writes nothing): null, so that BuildNodes reads it again
        /// from the service after signing in.
        /// </summary>
        public BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            return null;
        }

        public IDataSourceInfo CreateDatasource(XmlElement vendor)
        {
            return new SFDataSourceInfo();
        }

        public DataSourceProfile[] Profiles
        {
            get { return new[] { new DataSourceProfile(new SFDataSourceInfo(), "", "") }; }
        }

        public virtual Type ControlType
        {
            get { return null; }
        }

        public virtual bool HasWizard(IDataSourceInfo datasource)
        {
            return true;
        }

        public string Wizard(IWin32Window hwnd, IDocumentInfo docInfo, DataSourceProfile profile, BaseTag[] tagStack, ChartTag tag, int graph, DataSourceHandlerBase.ChartVarsEnabledFlag chartSels, string select)
        {
            return select;
        }
    }
}
