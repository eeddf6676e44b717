/*
 * Tree node that wraps one XPathDataset and is named after it. It exposes the dataset's select in
 * two forms: Select gives a ${Name} reference and RawSelect gives the dataset's own select text.
 * The other constructors only forward to DomNode.
 */
using System;
using net.obteren.tags;
using net.obteren.utils.ado;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenInterfaces.net.obteren.datasource;
using ObterenReportsDrivers.net.obteren.datasource.xml;

namespace ElraNo.net.obteren.arrow.datasource.xml
{
/**
 * A node to hold a datasource's dataset node.
 */
public class XmlDatasetNode : DomNode, IDatasetNode
{
    /** the dataset to load data from. */
    private readonly XPathDataset dataset;


    /// <summary>
    /// Only this constructor assigns dataset; every other constructor leaves it null, and Name,
    /// Dataset and RawSelect all read it.
    /// </summary>
    public XmlDatasetNode(BaseNode parent, IDataSourceInfo datasource, MetaDataElement metaData, XPathDataset dataset)
        : base(parent, datasource, (BaseTag)null, metaData)
    {
        this.dataset = dataset;
    }

    public DatasetBase Dataset
    {
        get { return this.dataset; }
    }

    public String Name
    {
        get
        {
            // Falls back to base.Text when the dataset has no name; calling Text here would loop,
            // since Text is overridden to return Name.
            return dataset != null && !string.IsNullOrEmpty(dataset.Name) ? dataset.Name : base.Text;
        }
    }

    public override String Text
    {
        get { return Name; }
    }


    public override string Select
    {
        // A dataset named orders gives ${orders}.
        get { return "${"+ Name +"}"; }
    }

    /** Just the dataset select property. */
    public string RawSelect
    {
        get
        {
            return dataset.Select;
        }
    }

    public XmlDatasetNode(net.obteren.arrow.datasource.xml.saxon.SaxonDataSourceInfo datasource, String filename, WrDatabase.LoadStatus buildStatus) 
        : base((XmlDataSourceInfo)datasource, filename, buildStatus)
    {
    }
    
    public XmlDatasetNode(DomNode src) 
        : base(src)
    {
    }

    public XmlDatasetNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData) 
        : base(parent, datasource, tag, metaData)
    {
    }
	
	 public XmlDatasetNode(net.obteren.arrow.datasource.xml.saxon.SaxonDataSourceInfo datasource) 
         : base((XmlDataSourceInfo)datasource)
    {
    }
}
}
