/*
 * Represents one MongoDB collection in the data-source tree, with one child node per top-level
 * field. A node built from a live collection works out its fields from the first document the
 * collection returns. A node read back from XML takes its name from the CollectionName attribute
 * and its children from the nested Properties element. ToXml writes only that Properties element
 * and lets each child serialise itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MongoDB.Bson;
using MongoDB.Driver;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.mongodb
{
    public class MongoDBCollectionNode:MongoDBBaseNode
    {
        private MongoDatabase db;
        private MongoCollection<BsonDocument> collection;
        private List<BaseNode> children;
        private string text;

        public MongoDBCollectionNode(BaseNode parent, IDataSourceInfo datasource, MongoDatabase db
            ,MongoCollection<BsonDocument> collection):base(parent,datasource)
        {
            this.db = db;
            this.collection = collection;
            this.text = collection.Name;
            // Children are built once here and are not refreshed if the collection changes later.
            buildChildren();
        }

        /// <summary>
        /// Used by FromXml, which fills in the name and children after construction.
        /// </summary>
        public MongoDBCollectionNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
        {
            children = new List<BaseNode>();
        }

        private void buildChildren()
        {
            // An empty collection gives an empty document and so no children. Fields found only in
            // later documents never become nodes.
            var firstDoc = collection.FindAll().FirstOrDefault() ?? new BsonDocument();
            var childList = new List<BaseNode>();
            foreach (var element in firstDoc)
            {
                //include only simple cases like {a: 1, key2: "hello"}
                var fieldNode = new MongoDBPropertyNode(this, dataSourceInfo, db, element);
                childList.Add(fieldNode);
            }
            children = childList;
        }

        public override IEnumerable<BaseNode> Children
        {
            get { return children; }
        }

        public override int ImageIndex
        {
            get { return 3; }
        }

        public override string Text
        {
            get { return text; }
        }

        public void SetText(string text)
        {
            this.text = text;
        }

        public override string Description
        {
            get { return "A collection of documents"; }
        }

        public override string Select
        {
            // For a collection named orders this gives db.orders.find().
            get { return "db."+text+".find()"; }
        }

        #region Overrides of BaseNode

        

        public override void ToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("Properties");
            // Each child is cast to MongoDBPropertyNode. Both construction paths add only that
            // type.
            foreach (var node in Children)
            {
                ((MongoDBPropertyNode) node).ToXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }

        #endregion


        public static BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource, BaseNode parent)
        {
            var retNode = new MongoDBCollectionNode(parent, datasource);
            retNode.SetText(elem.Attributes["CollectionName"].Value);
            // Takes the first child element named Properties and turns each element inside it into
            // a property node, keeping their order.
            var propList = elem["Properties"];
            foreach (XmlElement prop in propList)
            {
                retNode.children.Add(MongoDBPropertyNode.FromXml(prop, datasource, retNode));
            }
            return retNode;
        }
    }
}
