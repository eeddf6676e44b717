/*
 * Builds the tree node for one entity set of an OData 1-3 model: the node's text is the set's
 * name, and it gets one child node for each structural or navigation property of the set's element
 * type.
 */
using Microsoft.Data.Edm;
using Microsoft.Data.Edm.Library;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
	/// <summary>
	/// Data entity set node.
	/// </summary>
	public class ODataEntitySetNode123 : ODataEntitySetNodeBase
	{
		public ODataEntitySetNode123(ODataEntityContainerNodeBase parent, IDataSourceInfo datasource, IEdmEntitySet entitySet)
			: base(parent, datasource)
		{
			text = entitySet.Name;
			EntitySet = entitySet;
			// Property kinds other than structural and navigation are skipped, so they get no
			// child node; children keep the order the model lists them in.
			foreach (var p in entitySet.ElementType.Properties())
				switch (p.PropertyKind)
				{
					case EdmPropertyKind.Structural:
						// Structural properties go through the shared factory, while navigation
						// properties get a version-specific node.
						properties.Add(ODataPropertyNodeBase.ODataPropertyNodeFactory(this, datasource, (IEdmStructuralProperty)p));
						break;
					case EdmPropertyKind.Navigation:
						properties.Add(new ODataNavigationNode123(this, datasource, (IEdmNavigationProperty)p));
						break;
				}
		}
	}
}
