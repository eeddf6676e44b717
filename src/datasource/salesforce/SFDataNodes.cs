/*
 * Nodes of a cloud CRM data source's tree: the connection at its top, which SFBlankNode stands for
 * as signed in, before any object is listed under it, and the collection (an object's records)
 * that the nodes below it look up to.
 */
using System.Xml;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenReportsDrivers.SalesForce;

namespace ElraNo.net.obteren.arrow.datasource.salesforce;

/// <summary>Top of the tree: the signed-in connection.
/// </summary>
public abstract class SFDataConnectionNode : SFDataBaseNode
{
    protected SFDataConnectionNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
    {
    }

    public override string Select => "";

    public override int ImageIndex => 81;

    /// <summary>Nothing is saved; the tree is read again from the service.
    /// </summary>
    public override void ToXml(XmlWriter xmlWriter)
    {
    }
}

/// <summary>The connection as signed in, with no children.
/// </summary>
public class SFBlankNode : SFDataConnectionNode
{
    public SFBlankNode(BaseNode parent, IDataSourceInfo datasource, SforceService binding, LoginResult lr) : base(parent, datasource)
    {
        text = "Salesforce : " + binding.Url;
        description = "Signed in at " + lr.serverUrl;
    }
}

/// <summary>An object whose records the nodes below it read.
/// </summary>
public abstract class SFDataCollectionNode : SFDataBaseNode
{
    protected SFDataCollectionNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
    {
    }
}
