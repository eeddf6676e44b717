using ElraNo.net.obteren.arrow.datasource.udt;
using ObterenInterfaces.net.obteren.api.csharp;
using ElraNo.net.obteren.arrow.datasource.xml;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.nodes
{
	/// <summary>
	/// Nodes that are complex types inside complex types. They can be recursively required.
	/// </summary>
	public interface IComplexTypeNode
	{
		string TypeName { get; }
		BaseNode InstantiateComplexType( BaseNode placeholderNode );
	}

	/// <summary>
	/// A dataset used in the datasource using the standard wizard.
	/// </summary>
	public interface IDatasetNode
	{
		string RawSelect { get; }
		DatasetBase Dataset { get; }
	}

    /// <summary>
	/// A field in a data set used in the datasource using the standard wizard.
    /// </summary>
    public interface IDatasetFieldNode
    {
        DatasetField Field { get; }
    }
}
