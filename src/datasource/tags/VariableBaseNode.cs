/*
 * Presents a template variable in the data tree as a placeholder expression. The label and the
 * inserted text are both the stored name wrapped in ${ }, while the description and children come
 * straight from protected fields that subclasses fill. The node is display-only, because asking it
 * to write itself to XML always throws.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using net.obteren.tags;
using net.obteren.xmlreport;
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.tags;

/// <summary>Represents a tag that displays the contents of the variable it is set to.
/// </summary>
public class VariableBaseNode : BaseNode
{
    /// <summary>Basic name/description of node.
    /// </summary>
    protected string text;
    /// <summary>Description (shows in left side description pane when node is selected.
    /// </summary>
    protected string description;
    /// <summary>Describes children of node (ie: a column hold fields).
    /// </summary>
    protected BaseNode[] children;

    public VariableBaseNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData) : base(parent, datasource, tag, metaData)
    {
    }

    /// <summary>The label test that identifies the node in the tree.</summary>
    public override string Text
    {
        get
        {
            // A name of total yields ${total}; a null name gives ${} because string concatenation
            // treats null as empty.
            return "${" + text + "}";
        }
    }

    /// <summary>What gets tabbed into the text when it is selected.</summary>
    public override string Select
    {
        get
        {
            // Same form as Text, so the inserted expression always matches the label shown.
            return "${" + text + "}";
        }
    }

    /// <summary>A description of what this node does.</summary>
    public override string Description
    {
        get
        {
            return description;
        }
    }

    /// <summary>Array of children for this node.</summary>
    public override IEnumerable<BaseNode> Children
    {
        get
        {
            // Returns the array itself, not a copy, and null while no children have been assigned.
            return children;
        }
    }

    public override int ImageIndex
    {
        get
        {
            return 23;
        }
    }

    public override void ToXml(XmlWriter xmlWriter)
    {
        throw new NotImplementedException("Should not store this node type");
    }
}
