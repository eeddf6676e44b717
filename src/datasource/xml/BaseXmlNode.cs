using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenReportsDrivers.net.obteren.datasource.xml;
using ObterenInterfaces.net.obteren.datasource;
using net.obteren.tags;
using net.obteren.datasource;

using Kailua.net.obteren.utils;
using Kailua.net.obteren.utils.xml;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
	/// <summary>
	/// A node of any kind in an XML datasource.
	/// </summary>
	public abstract class BaseXmlNode : BaseNode
	{
		/// <summary>
		/// The text of the node. Can be used for the preferred name of list items.
		/// </summary>
		protected string text;

		///<summary>
		///The xml namespace. This is used when multiple XML documents have been joined under "MultiXmlFile".  Note: only one namespace per document is supported.
		///</summary>
		protected XPathNamespace nodeNamespace;

		/// <summary>
		/// Human-readable description of this element (will appear as hover text).
		/// </summary>
		protected string description;

		///<summary>
		///Creates a copy of this node under the given parent.
		///</summary>
		///<param name="parent">The parent of the copy.</param>
		///<param name="rootIsDot">If true the root is referenced as ".".</param>
		///<returns>The copy.</returns>
		public abstract BaseXmlNode Duplicate(BaseXmlNode parent, bool rootIsDot);

		/// <summary>
		/// Allocates this node.
		/// </summary>
		/// <param name="parent">optional, The parent, may be null if no parent exists.</param>
		/// <param name="datasource">required, The datasource that contains this MetaDataElement.</param>
		protected BaseXmlNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseXmlNode"/> class. Constructor for factory. Use this rather than allocate directly.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="datasource">The datasource.</param>
		/// <param name="tag">The tag.</param>
		/// <param name="metaData">The meta data.</param>
		protected BaseXmlNode(ElraNo.net.obteren.arrow.datasource.nodes.BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
			: base(parent, datasource, tag, metaData)
		{
			if (metaData != null)
			{
				text = metaData.Name;
				description = metaData.Description;
			}
		}

		/// <summary>
		/// Clone/copy constructor.
		/// </summary>
		/// <param name="src"></param>
		protected BaseXmlNode(BaseXmlNode src)
            : base(src)
		{
		    this.text = src.text;
		    this.description = src.description;
		    this.nodeNamespace = src.nodeNamespace;
		}

		/// <summary>
		/// Clone/copy constructor.
		/// </summary>
		/// <param name="parent">The parent of this node, which may not be the same as parent of src.</param>
		/// <param name="src">The source.</param>
		protected BaseXmlNode(BaseNode parent, BaseXmlNode src)
            : base(parent, src)
		{
		    this.text = src.text;
		    this.description = src.description;
		    this.nodeNamespace = src.nodeNamespace;
		}
	}
}
