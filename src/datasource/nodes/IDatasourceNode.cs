using System.Collections.Generic;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.udt;
using ObterenInterfaces.net.obteren.api.csharp;

namespace ElraNo.net.obteren.arrow.datasource.nodes
{
	/// <summary>
	/// A node for the complex types within complextypes.
	/// </summary>
	internal interface IDatasourceNode<T> where T : BaseNode, IComplexTypeNode
	{
		IList<T> ComplexTypes { get; }
	}
}
