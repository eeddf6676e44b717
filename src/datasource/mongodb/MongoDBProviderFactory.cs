/*
 * Registers the MongoDB data source under the name "MongoDBSourceInfo". MongoDBSourceInfo.Factory
 * looks the factory up by that same string. Loading from XML is passed on to
 * MongoDBSourceInfo.FromXml and MongoDBConnectionNode.FromXml. The factory offers one profile with
 * an empty connection string, and its wizard hands back the select text unchanged.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using MongoDB.Driver;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.interfaces;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.mongodb
{
    public class MongoDBProviderFactory : IDataProviderFactory
    {

        /// <summary>
        /// Must match the string MongoDBSourceInfo passes to DataProviderFactory.GetFactory, or
        /// that lookup cannot return this factory.
        /// </summary>
        internal const String FACTORY_NAME = "MongoDBSourceInfo";

        public string UniqueName
        {
            get { return FACTORY_NAME; }
        }

        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory)
        {
            return MongoDBSourceInfo.FromXml(node,rootdirectory);
        }

        public ElraNo.net.obteren.arrow.datasource.nodes.BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            return MongoDBConnectionNode.FromXml(elem,datasource);
        }

        public IDataSourceInfo CreateDatasource(XmlElement vendor)
        {

            throw new NotSupportedException("cannot create an ODataSourceInfo with no parameters");
        }

        public DataSourceProfile[] Profiles
        {
            get {
                return new[] {new DataSourceProfile(new MongoDBSourceInfo(""), "", "")};
            }
        }

        public virtual Type ControlType
        {
            get { return null; }
        }

        public virtual Type NTControlType
        {
            get { return null; }
        }

        public virtual bool HasWizard(IDataSourceInfo datasource)
        {
            return true;
        }
     
        /// <summary>
        /// All arguments other than select are ignored.
        /// </summary>
        public String Wizard(IWin32Window hwnd, IDocumentInfo docInfo,DataSourceProfile profile, BaseTag[] tagStack, ChartTag tag, int graph, DataSourceHandlerBase.ChartVarsEnabledFlag chartSels, string select)
        {
            return select;
        }

    }

}
