using net.obteren.tags;
using net.obteren.utils.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;
using Kailua.net.obteren.utils;
using ElraNo.Resources;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.ado
{
    /// <summary>
    /// base node for any node that poinst to something in a ado table
    /// </summary>
    public abstract class BaseDbNode : BaseNode
    {
        /// <summary>
        /// The element this refers to.
        /// </summary>
        protected WrDbElement element;

        /// <summary>
        /// ctor with all properties
        /// </summary>
        /// <param name="parent">The parent of this element.</param>
        /// <param name="datasource">The datasource this node is from.</param>
        /// <param name="tag">The tag associated with this element.</param>
        /// <param name="metaData">The datasource information for this node.</param>
        /// <param name="element">The element in the datasource this node refers to.</param>
        protected BaseDbNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData, WrDbElement element)
            : base(parent, datasource, tag, metaData)
        {
            this.element = element;
        }

        /// <summary>
        ///     ctor with most properties - a root node.
        /// </summary>
        /// <param name="parent">The parent of this element.</param>
        /// <param name="datasource">The datasource this node is from.</param>
        /// <param name="element">The element in the datasource this node refers to.</param>
        protected BaseDbNode(BaseNode parent, IDataSourceInfo datasource, WrDbElement element)
            : base(parent, datasource)
        {
            this.element = element;
        }

        /// <summary>
        ///     Copy constructor.
        /// </summary>
        /// <param name="src">The source.</param>
        protected BaseDbNode(BaseDbNode src)
            : base(src)
        {
            element = src.element;
        }

        /// <summary>
        /// Gets the element in this column's table this node refers to.
        /// </summary>
        public WrDbElement Element
        {
            get { return element; }
        }

        /// <summary>
        /// Gets the name of this node.
        /// </summary>
        public override string Text
        {
            get
            {
                if (element == null)
                {
                    if (metaData != null)
                        return metaData.Name;
                    return null;
                }
                return element.FullName;
            }
        }

        /// <summary>
        /// Gets the description of the element represented by this node null if none exists.
        /// </summary>
        public override string Description
        {
            get
            {
                if (element == null)
                {
                    if (metaData != null)
                        return metaData.Description;
                    return null;
                }
                return element.Description;
            }
        }
    }

}
