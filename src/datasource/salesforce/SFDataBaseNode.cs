/*
 * Base for nodes of a cloud CRM data source that forwards every constructor form to BaseNode and
 * keeps a label and description in protected fields that subclasses fill. Insert text is split
 * into SelectBase, which defaults to the whole Select value, and SelectProperty, a key property
 * name for subclasses to override. Walking the parent chain finds the nearest enclosing collection
 * node.
 */
using System;
using ElraNo.net.obteren.arrow.datasource.nodes;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.salesforce;

/// <summary>
/// Provides a base for implementing nodes that correspond to SFDataSources.
/// </summary>
public abstract class SFDataBaseNode : BaseNode
{
    /// <summary>Basic name/description of node.
    /// </summary>
    protected string text;
    /// <summary>Description (shows in left side description pane when node is selected.
    /// </summary>
    protected string description;

    protected SFDataBaseNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
    {
    }

    protected SFDataBaseNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData) : base(parent, datasource, tag, metaData)
    {
    }

    protected SFDataBaseNode(BaseNode src) : base(src)
    {
    }

    protected SFDataBaseNode(BaseNode parent, BaseNode src) : base(parent, src)
    {
    }

    /// <summary>Name of the property to lookup to get the key (or null if N/A).
    /// </summary>
    public virtual string SelectProperty
    {
        get
        {
            // Subclasses that have a key property override this; the base gives an empty string.
            return "";
        }
    }

    /// <summary>The the value to add to the tree when the node is selected (excluding the child
    /// properties if any).
    /// </summary>
    public virtual string SelectBase
    {
        get
        {
            // Defaults to the full Select text; subclasses override it to narrow it.
            return Select;
        }
    }

    /// <summary>Label shown in the tree.
    /// </summary>
    public override String Text
    {
        get
        {
            return text;
        }
    }

    /// <summary>Get the description of this node.
    /// </summary>
    /// <returns>The description.
    /// </returns>
    public override String Description
    {
        get
        {
            return description;
        }
    }

    /// <summary>Get the parent collection node (null if there is none).
    /// </summary>
    public SFDataCollectionNode AncestorCollectionNode
    {
        get
        {
            // Starts at the direct parent, never the node itself, and returns the first collection
            // found, so with nested collections the innermost one wins; a node with no collection
            // above it yields null.
            for (BaseNode p = Parent; p != null; p = p.Parent)
                if (p is SFDataCollectionNode node)
                    return node;

            return null;
        }
    }

    /// <summary>Get the parent collection node (null if there is none).
    /// </summary>
    public SFDataCollectionNode AncestorCellectionNode
    {
        get
        {
            // Runs the same walk as AncestorCollectionNode and returns the same node.
            for (BaseNode p = Parent; p != null; p = p.Parent)
                if (p is SFDataCollectionNode node)
                    return node;

            return null;
        }
    }
}
