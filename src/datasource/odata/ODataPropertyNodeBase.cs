/*
 * Base class for OData property nodes. It holds the child list that InstantiateComplexType fills,
 * and it carries the IComplexTypeNode members. Both static factories check whether the engine
 * driver is the odatav123 ODataDataSource. If it is, they create ODataPropertyNode123, and
 * otherwise ODataPropertyNode4. The overload that takes an object casts the property to the
 * structural-property interface of the matching Edm library.
 */
using System.Collections.Generic;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
    public abstract class ODataPropertyNodeBase : ODataBaseNode, IComplexTypeNode
    {
        public abstract string TypeName { get; }

        public abstract BaseNode InstantiateComplexType(BaseNode placeholderNode);

        /// <summary>
        /// The list is typed to this base class, and navigation nodes can be stored in it because
        /// they derive from the property node classes.
        /// </summary>
        protected readonly List<ODataPropertyNodeBase> children = new List<ODataPropertyNodeBase>();

        protected ODataPropertyNodeBase(BaseNode parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
        }

        protected ODataPropertyNodeBase(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
            : base(parent, datasource, tag, metaData)
        {
            Trap.trap();
        }

        /// <summary>
        /// A property from the wrong library for the current driver throws InvalidCastException at
        /// the cast.
        /// </summary>
        public static ODataPropertyNodeBase ODataPropertyNodeFactory(BaseNode parent, IDataSourceInfo datasource, object property)
        {
            if (datasource.EngineDataSource.Datasource is ObterenReportsDrivers.net.obteren.datasource.odata.odatav123.ODataDataSource)
                return new ODataPropertyNode123(parent, datasource, (Microsoft.Data.Edm.IEdmStructuralProperty)property);
            return new ODataPropertyNode4(parent, datasource, (Microsoft.OData.Edm.IEdmStructuralProperty)property);
        }

        public static ODataPropertyNodeBase ODataPropertyNodeFactory(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
        {
            if (datasource.EngineDataSource.Datasource is ObterenReportsDrivers.net.obteren.datasource.odata.odatav123.ODataDataSource)
                return new ODataPropertyNode123(parent, datasource, tag, metaData);
            return new ODataPropertyNode4(parent, datasource, tag, metaData);
        }
    }
}
