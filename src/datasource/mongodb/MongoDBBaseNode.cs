/*
 * Supplies the shared base for MongoDB tree entries. The display text is read from displayText and the
 * tooltip from description, neither of which is set here. SelectBase defaults to the full Select
 * and SelectProperty defaults to an empty string. AncestorCollectionNode climbs the parent chain
 * and returns the nearest MongoDBCollectionNode above this node, or null if there is none.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using ElraNo.net.obteren.arrow.datasource.nodes;

namespace ElraNo.net.obteren.arrow.datasource.mongodb
{
    public abstract class MongoDBBaseNode : BaseNode
    {
        protected string displayText;

        protected string description;


        protected MongoDBBaseNode(BaseNode parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
        }

        /// <summary>
        /// Copies only the BaseNode state, so displayText and description start null in the copy.
        /// </summary>
        protected MongoDBBaseNode(MongoDBBaseNode toCopy) : base(toCopy)
        {
        }

        public virtual string SelectProperty
        {
            get { return ""; }
        }

        public virtual string SelectBase
        {
            get { return this.Select; }
        }

        public override string Text
        {
            get { return this.displayText; }
        }

        public override string Description
        {
            get { return this.description; }
        }

        public MongoDBCollectionNode AncestorCollectionNode
        {
            get
            {
                // search ancestors to see if there is a MongoDBCollectionNode parent
                for (var parent = Parent; parent != null; parent = parent.Parent)
                {
                    // Only ancestors are tested, never the node itself, so a collection node gets
                    // the next collection above it, or null.
                    var cnParent = parent as MongoDBCollectionNode;
                    if (cnParent != null)
                        return cnParent;
                }
                return null;
            }
        }

    }
}
