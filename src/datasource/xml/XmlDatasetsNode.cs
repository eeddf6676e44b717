/*
 * Groups XmlDatasetNode objects under a single Datasets node in the tree; Add appends to a private
 * list and Children hands out a fresh array copy of it. The node has no description and no select
 * expression.
 */
using System;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
/**
 * A list of parent datasets (really used for generating XML).
 */
internal class XmlDatasetsNode : BaseNode
{
        
	public XmlDatasetsNode(BaseNode parent, XmlDataSourceInfo datasource) 
        : base(parent, datasource)
	{
	}

    public void Add(XmlDatasetNode dataset)
    {
        this.datasets.Add(dataset);
    }

    public override System.Collections.Generic.IEnumerable<BaseNode> Children
    {
        // ToArray copies the list, so an Add made while a caller walks the children does not
        // disturb that walk.
        get { return datasets.ToArray(); }
    }

    
    public override PROPS Props
    {
        get { return PROPS.DATASETS; }
    }


    private readonly List<XmlDatasetNode> datasets = new List<XmlDatasetNode>();


    public override String Text
    {
        get { return "Datasets"; }
    }


    public override string Description
    {
        get { return null; }
    }


    public override string Select
    {
        get { return null; }
    }


    public override int ImageIndex
    {
        get { return 9; }
    }


    // the datasets are saved with their data source (XmlDataSourceInfo.ToXml), not in the node tree.
    public override void ToXml(System.Xml.XmlWriter xmlWriter)
    {
    }
}
}
