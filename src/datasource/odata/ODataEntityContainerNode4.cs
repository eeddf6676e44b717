using Microsoft.OData.Edm;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
	/// <summary>
	/// A node for odata4. This will contain a number of data entity sets.
	/// </summary>
	public class ODataEntityContainerNode4 : ODataEntityContainerNodeBase
	{
		public ODataEntityContainerNode4(BaseNode parent, IDataSourceInfo datasource, IEdmEntityContainer container)
			: base(parent, datasource)
		{
			Container = container;
			foreach (var es in container.EntitySets())
				entitySets.Add(new ODataEntitySetNode4(this, datasource, es));
		}

		public override string Text
		{
			get { return ((IEdmEntityContainer)Container).Name; }
		}
	}
}
