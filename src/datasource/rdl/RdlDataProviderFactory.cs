/*
 * Registers the report-definition data source type with the provider framework and builds its
 * objects. It creates the data source object and its nodes from saved XML by passing the work to
 * RdlDataSourceInfo and RdlNode. It supplies a single default profile, and reports no wizard and
 * no editing control.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.utils;
using Obteren.Core.Data.parser;
using Obteren.Core.Data.parser.languages.sql;
using ElraNo.net.obteren.arrow.datasource.udt;
using ElraNo.net.obteren.arrow.data_objects;
using java.util;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;
using DocumentFormat.OpenXml.Wordprocessing;

namespace ElraNo.net.obteren.arrow.datasource.rdl
{
    public class RdlDataProviderFactory : IDataProviderFactory
    {
        /// <summary>
        /// This string is the factory's registry key, exposed as UniqueName.
        /// </summary>
        internal const String FACTORY_NAME = "RdlDataSourceInfo";

        public string UniqueName { get { return FACTORY_NAME; } }

        public IDataSourceInfo CreateDatasourceFromXml(XmlElement node, string rootdirectory)
        {
            Trap.trap();
            return RdlDataSourceInfo.FromXml(node, rootdirectory);
        }

        public BaseNode CreateBaseNodeFromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            Trap.trap();
            return RdlNode.FromXml(elem, datasource);
        }

        public IDataSourceInfo CreateDatasource(XmlElement vendor)
        {
            Trap.trap();
            return new RdlDataSourceInfo();
        }

        /// <summary>
        /// Each read builds a new array holding one profile around a fresh, unconfigured data
        /// source info.
        /// </summary>
        public DataSourceProfile[] Profiles { get { return new DataSourceProfile[] 
                                            {new DataSourceProfile(new RdlDataSourceInfo(), "", "")};
                                        } }

        public virtual System.Type ControlType { get { return null; } }
        public virtual System.Type NTControlType { get { return null; } }

        /// <summary>
        /// With no wizard available, Wizard below simply hands back the select text it was given,
        /// unchanged.
        /// </summary>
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
