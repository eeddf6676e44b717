/*
 * Builds the tree node for an OData entity container, whose children are entity-set nodes held in
 * entitySets. The static factory looks at the engine's driver. It creates the Microsoft.Data.Edm
 * variant for the odatav123 ODataDataSource and the Microsoft.OData.Edm variant for every other
 * driver. Query text is not built here: Select is passed up from the parent. ToXml nests one
 * entity-container element around one entity-sets element, and each set writes itself inside.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
    public abstract class ODataEntityContainerNodeBase : ODataBaseNode
    {
        /// <summary>
        /// Children returns a copy of this list, so a caller that enumerates the children keeps a
        /// fixed snapshot even if sets are added later.
        /// </summary>
        protected readonly IList<ODataEntitySetNodeBase> entitySets = new List<ODataEntitySetNodeBase>();

        protected ODataEntityContainerNodeBase(BaseNode parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
        }

        protected ODataEntityContainerNodeBase(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
            : base(parent, datasource, tag, metaData)
        {
        }

        protected ODataEntityContainerNodeBase(BaseNode src)
            : base(src)
        {
        }

        protected ODataEntityContainerNodeBase(BaseNode parent, BaseNode src)
            : base(parent, src)
        {
        }

        /// <summary>
        /// The object passed in must match the driver. A Microsoft.OData.Edm container paired with
        /// the odatav123 driver, or the reverse, throws InvalidCastException at the cast.
        /// </summary>
        public static ODataEntityContainerNodeBase ODataEntitySetNodeFactory(ODataServiceNode parent, ODataSourceInfo dsInfo, object entityContainer)
        {
            if (dsInfo.EngineDataSource.Datasource is ObterenReportsDrivers.net.obteren.datasource.odata.odatav123.ODataDataSource)
                return new ODataEntityContainerNode123(parent, dsInfo, (Microsoft.Data.Edm.IEdmEntityContainer)entityContainer);
            return new ODataEntityContainerNode4(parent, dsInfo, (Microsoft.OData.Edm.IEdmEntityContainer)entityContainer);
        }

        public object Container { get; protected set; }

        public abstract override string Text { get; }

        public override string Select
        {
            get
            {
                // A container adds nothing to the query, so its Select is exactly the parent's.
                return Parent.Select;
            }
        }

        public override int ImageIndex
        {
            get { return 74; }
        }

        public override IEnumerable<BaseNode> Children
        {
            get { return entitySets.ToArray(); }
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
            Trap.trap();
            // The two elements are closed in reverse order further down, so the sets end up inside
            // entity-sets, which sits inside entity-container.
            xmlWriter.WriteStartElement("entity-container");
            xmlWriter.WriteStartElement("entity-sets");

            foreach (var eset in entitySets)
                eset.ToXml(xmlWriter);

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }
    }
}
