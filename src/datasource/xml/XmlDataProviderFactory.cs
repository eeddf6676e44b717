/*
 * Connects XML data sources to the data source framework. It names the factory, rebuilds an
 * XmlDataSourceInfo or an XmlDatabase node from stored XML, creates a blank XmlDataSourceInfo on
 * request and offers one profile for it. It offers no control types and no wizard.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule;
using ElraNo.Properties;
using net.obteren.tags;

namespace ElraNo.net.obteren.arrow.datasource.xml {
    public class XmlDataProviderFactory : IDataProviderFactory {
        internal const String FACTORY_NAME = "XmlDataSourceInfo";

        public String UniqueName { get { return FACTORY_NAME; } }

        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, String rootdirectory) {
            return XmlDataSourceInfo.FromXml(node, rootdirectory);
        }

        public BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource) {
            return XmlDatabase.FromXml(elem, datasource, 10);
        }

        /// <summary>
        /// The vendor element is not read; each call returns a new default XmlDataSourceInfo.
        /// </summary>
        public IDataSourceInfo CreateDatasource(XmlElement vendor) {
            return new XmlDataSourceInfo();
        }

        public DataSourceProfile[] Profiles {
            get {
                // Each read builds a new array holding one profile, with both string arguments
                // empty.
                return new DataSourceProfile[] {
                    new DataSourceProfile(new XmlDataSourceInfo(), "", "")
                };
            }
        }

        public virtual Type ControlType { get { return null; } }

        public virtual Type NTControlType { get { return null; } } // NT admins don't want any control on these.

        public virtual bool HasWizard(IDataSourceInfo datasource) { return false; }

        /// <summary>
        /// HasWizard is false, so nothing is edited and the select passed in comes back unchanged.
        /// </summary>
        public String Wizard(IWin32Window hwnd, IDocumentInfo docInfo, DataSourceProfile profile, BaseTag[] tagStack, ChartTag tag, int graph, DataSourceHandlerBase.ChartVarsEnabledFlag chartSels, String select) {
            return select;
        }
    }
}
