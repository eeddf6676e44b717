/*
 * Registers OLAP data sources with the provider framework under the fixed name in FACTORY_NAME.
 * XML data-source elements become OLAPSourceInfo objects, XML tree elements become DatabaseNode
 * objects, and no setup wizard is offered.
 */
using System;
using System.Xml;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;
using net.obteren.tags;
using net.obteren.utils.ado;

namespace ElraNo.net.obteren.arrow.datasource.OLAP
{
    class OLAPDataSourceFactory : IDataProviderFactory
    {
        internal const string FACTORY_NAME = "OLAPDataSourceInfo";
        #region Implementation of IDataProviderFactory

        public string UniqueName
        {
            get { return FACTORY_NAME; }
        }

        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory)
        {
            return OLAPSourceInfo.FromXml(node, rootdirectory);
        }

        public BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            return DatabaseNode.FromXml(elem, datasource);
        }

        /// <summary>
        /// The vendor element is not read, so the returned source starts with no connection details
        /// set.
        /// </summary>
        public IDataSourceInfo CreateDatasource(XmlElement vendor)
        {
            Trap.trap();
            return new OLAPSourceInfo();
        }

        public DataSourceProfile[] Profiles { get; private set; }
        #endregion Implementation of IDataProviderFactory

        public Type ControlType { get; private set; }

        public Type NTControlType { get; private set; }

        /// <summary>
        /// Returns false whatever source is passed in.
        /// </summary>
        public bool HasWizard(IDataSourceInfo datasource)
        {
            return false;
        }
    }
}
