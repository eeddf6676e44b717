using Microsoft.Data.Edm;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
	/// <summary>
	/// A node for odata 1-3. This will contain a number of data entity sets.
	/// </summary>
	public class ODataEntityContainerNode123 : ODataEntityContainerNodeBase
	{
		public ODataEntityContainerNode123(BaseNode parent, IDataSourceInfo datasource, IEdmEntityContainer container)
			: base(parent, datasource)
		{
			Container = container;
			foreach (var es in container.EntitySets())
				entitySets.Add(new ODataEntitySetNode123(this, datasource, es));
		}

		public override string Text
		{
			get { return ((IEdmEntityContainer)Container).Name; }
		}
	}
}
