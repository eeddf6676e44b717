/*
 * Models the root connection node of the MongoDB data source tree. It holds a driver database
 * handle and, on the first read of Children, builds exactly one MongoDBDatabaseNode from it.
 * FromXml reads the connection string from the "vendor" child element and replaces the HAS_CREDS
 * placeholder with the escaped username and password stored beside it. It then opens the database
 * through the driver and returns a parentless root. ToXml writes one "Connection" element per
 * database child and lets that child write its collections inside it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MongoDB.Driver;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.mongodb.utils;

namespace ElraNo.net.obteren.arrow.datasource.mongodb
{
    public class MongoDBConnectionNode : MongoDBBaseNode
    {
        /// <summary>
        /// Stays null when the two-argument constructor is used, so that form of the node cannot
        /// build a database child.
        /// </summary>
        private MongoDatabase db;
        private List<BaseNode> children;

        public MongoDBConnectionNode(BaseNode parent, IDataSourceInfo datasource, MongoDatabase db)
            : base(parent,datasource)
        {
            this.db = db;
            // A null list marks the children as not yet built; the Children getter builds them on
            // first access. The two-argument constructor starts with an empty list instead, so it
            // never builds any.
            children = null;
        }

        public MongoDBConnectionNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
        {
            children = new List<BaseNode>();
        }

        private void buildChildren()
        {
            var children = new List<BaseNode>();
            // The MongoDBDatabaseNode constructor reads db.Name and lists its collections at once,
            // so db must be set before this runs.
            children.Add(new MongoDBDatabaseNode(this, dataSourceInfo, db));
            this.children = children;
        }


        public override IEnumerable<BaseNode> Children
        {
            get
            {
                if (children == null)
                    buildChildren();
                return children;
            }
        }

        public override int ImageIndex
        {
            get { return 81; }
        }

        public override string Text
        {
            get { return "MongoDB : "; }
        }

        public override string Description
        {
            get
            {
                return "A connection to a MongoDB database.";
            }
        }

        public override string Select
        {
            get { return ""; }
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
            // Enumerating Children triggers the lazy build, and each child is cast to
            // MongoDBDatabaseNode.
            foreach (MongoDBDatabaseNode ourChild in Children)
            {
                xmlWriter.WriteStartElement("Connection");
                xmlWriter.WriteAttributeString("DatabaseName", ourChild.Text);
                ourChild.ToXml(xmlWriter);
                xmlWriter.WriteEndElement();
            }
        }

        public static BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource)
        {
        
            String xml = elem.OuterXml;

            // The element must have a "vendor" child carrying a connectionString attribute; the
            // username and password attributes are read only when the placeholder is present.
            string connectionString = elem["vendor"].Attributes["connectionString"].Value;
            if (connectionString.Contains(ConnectionStringHelper.HAS_CREDS))
            {
                string hack = Uri.EscapeDataString(elem["vendor"].Attributes["username"].Value);
                hack += ":" + Uri.EscapeDataString(elem["vendor"].Attributes["password"].Value);
                

                connectionString = connectionString.Replace(ConnectionStringHelper.HAS_CREDS,hack);
            }

            ConnectionStringHelper csh = new ConnectionStringHelper(connectionString);

            // Connects with the full string, credentials included, then picks the database whose
            // name the helper parsed from the path.
            var server = new MongoClient(csh.FullDangerous);

            var mongoserver = server.GetServer();
            var mongodatabase = mongoserver.GetDatabase(csh.Database);
            MongoDBConnectionNode retVal = new MongoDBConnectionNode(null, datasource,mongodatabase);

            return retVal;
        }
    }
}
