/*
 * Builds a service node from a parsed model by creating one entity-container child per container,
 * with the driver-specific container class chosen by the factory. The Microsoft.Data.Edm model is
 * walked for all of its containers, while the Microsoft.OData.Edm model exposes a single
 * EntityContainer. The constructors that take an XmlElement only pass their arguments to the base.
 */
using Microsoft.OData.Edm;
using System.Xml;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
    class ODataServiceNod123 : ODataServiceNode
    {
        internal ODataServiceNod123(ODataSourceInfo datasource, Microsoft.Data.Edm.IEdmModel model)
            : base(datasource, model)
        {
            // Only Microsoft.OData.Edm is imported here, so the older library's EntityContainers
            // extension is called as a plain static method on its fully qualified class.
            foreach (var econt in Microsoft.Data.Edm.ExtensionMethods.EntityContainers(model))
                entityContainers.Add(ODataEntityContainerNodeBase.ODataEntitySetNodeFactory(this, datasource, econt));
        }

        internal ODataServiceNod123(ODataSourceInfo datasource, XmlElement elem, int ver)
            : base(datasource, elem, ver)
        { }

    }

    class ODataServiceNode4 : ODataServiceNode
    {
        internal ODataServiceNode4(ODataSourceInfo datasource, IEdmModel model)
            : base(datasource, model)
        {
            var econt = model.EntityContainer;
            entityContainers.Add(ODataEntityContainerNodeBase.ODataEntitySetNodeFactory(this, datasource, econt));
        }

        internal ODataServiceNode4(ODataSourceInfo datasource, XmlElement elem, int ver)
            : base(datasource, elem, ver) { }
    }
}
