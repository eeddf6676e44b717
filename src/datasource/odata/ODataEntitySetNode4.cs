/*
 * Builds the tree node for one entity set of an OData 4 model, naming it after the set and adding
 * one child node per structural or navigation property of its entity type.
 */
using Microsoft.OData.Edm;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
	/// <summary>
	/// Data entity set node.
	/// </summary>
	public class ODataEntitySetNode4 : ODataEntitySetNodeBase
	{
		public ODataEntitySetNode4(ODataEntityContainerNodeBase parent, IDataSourceInfo datasource, IEdmEntitySet entitySet)
			: base(parent, datasource)
		{
			text = entitySet.Name;
			EntitySet = entitySet;
			// OData 4 reaches the element type through the EntityType() extension method;
			// properties of any other kind fall through the switch and are skipped.
			foreach (var p in entitySet.EntityType().Properties())
				switch (p.PropertyKind)
				{
					case EdmPropertyKind.Structural:
						properties.Add(ODataPropertyNodeBase.ODataPropertyNodeFactory(this, datasource, (IEdmStructuralProperty)p));
						break;
					case EdmPropertyKind.Navigation:
						properties.Add(new ODataNavigationNode4(this, datasource, (IEdmNavigationProperty)p));
						break;
				}
		}
	}
}
