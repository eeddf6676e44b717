/*
 * Represents one database in the tree. The three-argument constructor takes its label from the
 * database name and lists the collections straight away. It creates a collection node for each
 * name except those ending in "system.indexes" or "system.users". ToXml wraps the children in a
 * "Collections" element holding one "Collection" element per child. FromXml always throws, because
 * the database handle has to come from the connection node.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using ElraNo.net.obteren.arrow.datasource.nodes;
namespace ElraNo.net.obteren.arrow.datasource.mongodb
{
    public class MongoDBDatabaseNode : MongoDBBaseNode
    {
        private MongoDatabase db;
        private List<BaseNode> children;

        private string text;

        public MongoDBDatabaseNode(BaseNode parent, IDataSourceInfo datasource, MongoDatabase db)
            : base(parent,datasource)
        {
            this.db = db;

            // The label starts as the driver's database name; SetText can replace it later.
            this.text = db.Name;
            buildChildren();
        }

        public MongoDBDatabaseNode(BaseNode parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
            // This form has no database handle or label, and its children start as an empty list.
            children = new List<BaseNode>();
        }

        private void buildChildren()
        {
            List<String> stringchildren = db.GetCollectionNames() as List<String>;

            List<BaseNode> children = new List<BaseNode>();
            foreach (String s in stringchildren)
            {
                // Example: "mydb.system.users" and "system.indexes" are skipped, while "users" is
                // kept because it does not end with either suffix.
                if (!s.EndsWith("system.indexes"))
                    if (!s.EndsWith("system.users"))
                        children.Add(new MongoDBCollectionNode(this, dataSourceInfo, db,db.GetCollection<global::MongoDB.Bson.BsonDocument>(s)));
            }
            this.children = children;
        }


        public override IEnumerable<BaseNode> Children
        {
	        get 
	        { 
                // Unlike the connection node, no lazy build happens here; the list is whatever the
                // constructor set.
                return children;
	        }
        }

        public override int ImageIndex
        {
	        get { return 1; }
        }

        public override string Text
        {
            get
            {
                return text;
            }
        }

        public void SetText(string text)
        {
            this.text = text;
        }

        public override string Description
        {
            get
            {
                return "A database";
            }
        }

        public override string Select
        {
            get { return "";}
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
            //write out the collections
            xmlWriter.WriteStartElement("Collections");
            // Each child is cast to MongoDBCollectionNode and writes its own content inside its
            // "Collection" element.
            foreach (MongoDBCollectionNode ourChild in Children)
            {
                xmlWriter.WriteStartElement("Collection");
                xmlWriter.WriteAttributeString("CollectionName", ourChild.Text);
                ourChild.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        public static new BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource, BaseNode parent)
        {
        //The database needs to be pulled out from the ConnectionNode. Calling this function is a bug.
            throw new InvalidOperationException("MongoDBDatabaseNode cannot be created from xml!");
        }
    }
}
