/*
 * Models one field of a BSON document as a tree node and recursively builds child nodes from its
 * value. An embedded document gives one child per field. An array whose first element is a
 * document gives one child per field of that first element. The image index doubles as a type
 * marker: 80 flags an array and IsArray tests for it. Select and SelectProperty produce projection
 * text and dotted field paths by climbing through parents that are also property nodes. ToXml and
 * FromXml round-trip only the field names and their nesting, not the BSON values.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Driver;
using ElraNo.net.obteren.arrow.datasource.nodes;
namespace ElraNo.net.obteren.arrow.datasource.mongodb
{
    public class MongoDBPropertyNode : MongoDBBaseNode
    {
        private MongoDatabase db;
        private BsonElement property;
        private List<BaseNode> children;
        private string text;
        /// <summary>
        /// Starts at 11 and is switched to 80 by buildChildren for array values; IsArray compares
        /// against 80.
        /// </summary>
        private int imgIndex;
        /// <summary>
        /// Reset to 0 by every constructor; Select uses it as the $slice argument for array fields.
        /// </summary>
        private int arrayIndex;

        public MongoDBPropertyNode(BaseNode parent, IDataSourceInfo datasource, MongoDatabase db, BsonElement property)
            : base(parent,datasource)
        {
            this.db = db;
            this.property = property;

            this.text = property.Name;
            imgIndex = 11;
            arrayIndex = 0;
            buildChildren();
        }


        /// <summary>
        /// Reuses the source's handle, field and label, but rebuilds children from the field, so
        /// the copy gets new child nodes whose parent is the copy.
        /// </summary>
        public MongoDBPropertyNode(MongoDBPropertyNode toCopy)
            : base(toCopy)
        {
            db = toCopy.db;
            property = toCopy.property;
            text = toCopy.text;
            imgIndex = toCopy.ImageIndex;
            arrayIndex = 0;
            buildChildren();
        }

        /// <summary>
        /// Used by FromXml, which fills the empty children list from XML. No BSON field is stored,
        /// so the type checks below have no value to inspect.
        /// </summary>
        public MongoDBPropertyNode(BaseNode parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
            imgIndex = 11;
            children = new List<BaseNode>();
            arrayIndex = 0;

        }

        private void buildChildren()
        {
            // Three cases: an embedded document, an array, or a scalar leaf.
            if (property.Value is BsonDocument)
            {
                var children = new List<BaseNode>();
                foreach (var element in property.Value.AsBsonDocument)
                {
                    children.Add(new MongoDBPropertyNode(this, dataSourceInfo, db, element));
                }
                this.children = children;
            }
            else if (property.Value.IsBsonArray)
            {
                imgIndex = 80;
                var children = new List<BaseNode>();
                // An empty array, or one whose first value is null, gets no children but keeps the
                // array marker.
                if (property.Value.AsBsonArray.Values.Count() == 0 || property.Value.AsBsonArray.Values.First()  == null)
                {
                    this.children = children;
                    return;
                }
                // Arrays of scalars, such as [1, 2, 3], give no children.
                if (!property.Value.AsBsonArray.Values.First().IsBsonDocument)
                {
                    this.children = children;
                    return;
                }
                // Only the first element shapes the children; for example, [{a:1}, {a:2, b:3}]
                // yields a child for "a" only.
                var firstDocInArr = property.Value.AsBsonArray.Values.First().AsBsonDocument;
                foreach (var element in firstDocInArr)
                {
                    children.Add(new MongoDBPropertyNode(this, dataSourceInfo, db, element));
                }
                this.children = children;
            }
            else
            {
                // Scalar fields get an empty list, so a node built from a field has a non-null
                // Children.
                children = new List<BaseNode>();
            }
        }

        public virtual bool PropertyNotNull
        {
            get
            {
                return property != null;
            }
        }

        public virtual bool IsNumeric
        {
            get
            {
                // Binary data and ObjectId count as numeric here.
                bool retVal = (property.Value is BsonInt32) ||  (property.Value is BsonInt64) || (property.Value is BsonBinaryData) ||
                    (property.Value is BsonDouble) || (property.Value is BsonObjectId);
                return retVal;
            }
        }

        public virtual bool IsDateTime
        {
            get 
            {
                bool retVal = property.Value is BsonDateTime;
                return retVal;
            }
        }

        public virtual bool IsString
        {
            get
            {
                // Any value that is neither numeric nor a date counts as a string, booleans
                // included.
                bool retVal = !IsNumeric && !IsDateTime;
                return retVal;
            }
        }

        public bool IsArray
        {
            get
            {
                return imgIndex == 80;
            }
        }

        public int ArrayInd
        {
            get
            {
                return arrayIndex;
            }
            set
            {
                arrayIndex = value;
            }
        }

        public bool CanBeDropped
        {
            get
            {
                // Only fields directly under a non-property node, typically top-level fields,
                // report true.
                if (parent is MongoDBPropertyNode)
                    return false;
                return true;
            }
        }

        public override IEnumerable<BaseNode> Children
        {
	        get 
	        { 
                return children;
	        }
        }

        public override int ImageIndex
        {
	        get { return imgIndex; }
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
                return "A field of a document";
            }
        }

        public override string Select
        {
            get
            {
                // Example: array field "tags" with ArrayInd 2 gives "tags : { $slice : 2 }", and
                // field "name" gives "name : 1". Only the node's own label is used, not its dotted
                // path.
                return IsArray ? Text + " : { $slice : " + ArrayInd.ToString() + " }" : Text + " : 1";
            }
        }

        public virtual string SelectProperty
        {
            get
            {
                if (!(parent is MongoDBPropertyNode))
                    return Text;

                // Example: for field c inside b inside a, this yields "a.b.c".
                return buildEmbeddedDocsSelect(parent) + "." + Text;
            }
        }

        private string buildEmbeddedDocsSelect(BaseNode ancestor)
        {
            // The recursion stops at the first ancestor that is not a property node and returns
            // "", so a top-level path gets no leading dot.
            if (!(ancestor is MongoDBPropertyNode))
                return "";
            string parentEmbedding = buildEmbeddedDocsSelect(ancestor.Parent);
            if (parentEmbedding == "")
                return ancestor.Text;
            return parentEmbedding + "." + ancestor.Text;
        }

        public MongoDBCollectionNode AncestorCollection
        {
            get
            {
                // Climbs from the parent and returns null if no ancestor is a collection node.
                BaseNode mynode = Parent;
                while(mynode != null)
                {
                    if (mynode is MongoDBCollectionNode)
                        return (MongoDBCollectionNode)mynode;
                    mynode = mynode.Parent;
                }
                return null;
            }
        }
        public override void ToXml(XmlWriter xmlWriter)
        {
            // A node with at least one child becomes a ComplexProperty wrapping its children.
            // Otherwise it becomes a Property element containing only its label.
            if (Children != null && Children.Any())
            {

                xmlWriter.WriteStartElement("ComplexProperty");
                xmlWriter.WriteAttributeString("PropertyName", Text);
                foreach (MongoDBPropertyNode ourChild in Children)
                {
                    ourChild.ToXml(xmlWriter);
                }
                xmlWriter.WriteEndElement();
            }
            else
            {
                xmlWriter.WriteElementString("Property", Text);
            }
        }
        public static new BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource, BaseNode parent)
        {
            

            String xml = elem.OuterXml;
            MongoDBPropertyNode retVal = new MongoDBPropertyNode(parent, datasource);

            // Recurses for nested ComplexProperty elements; any other element is read as a leaf
            // whose inner text is the label.
            if (elem.Name == "ComplexProperty")
            {
                retVal.SetText(elem.Attributes["PropertyName"].Value);
                foreach (XmlElement childEl in elem)
                    retVal.children.Add(FromXml(childEl, datasource, retVal));
            }
            else
            {
                String text = elem.InnerText;
                retVal.SetText(text);
            }
            return retVal;
        }
    }
}
