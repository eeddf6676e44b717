/*
 * Builds a tree node for a JSON object, named after its property key. Its constructor walks the
 * object's properties at once and adds an array, object or value node for each. The whole subtree
 * below it is therefore built recursively when it is created. Its path is the parent's path plus a
 * dot and the key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.nodes;
using Newtonsoft.Json;
using net.obteren.datasource.json;
using System.Xml;
using net.obteren.datasource;
using ElraNo.net.obteren.arrow.datasource.json;

using Newtonsoft.Json.Linq;


namespace ElraNo.net.obteren.arrow.datasource.json
{
    public class JsonObjectNode : JsonBaseNode
    {
        protected string text;
        protected string description;

         /// <summary>
         /// Used for a name and value pair taken from a parent object. The key becomes the text,
         /// and the value's properties become the children.
         /// </summary>
         public JsonObjectNode(BaseNode parent, IDataSourceInfo datasource, KeyValuePair<string, JToken> token)
            : base(parent, datasource)
        {
            this.text = token.Key;
            children = new List<BaseNode>();
            buildChildren(token.Value as JObject);
        }

        public JsonObjectNode(BaseNode parent, IDataSourceInfo datasource, JToken token)
            : base(parent, datasource)
        {
            children = new List<BaseNode>();
            // Takes the name from the token if it is a property, otherwise from its parent
            // property. With neither, Trap.trap is called and no text is set.
            JToken parentToken = token.Parent;
            if (token is JProperty)
                text = ((JProperty)token).Name;
            else if (parentToken is JProperty)
                text = ((JProperty)parentToken).Name;
            else
                Kailua.net.obteren.utils.Trap.trap();

            buildChildren(token is JProperty ? ((JProperty)token).Value as JObject : token as JObject);
            
        }
        public JsonObjectNode(JsonBaseNode toCopy)
            : base(toCopy)
        {

        }

        private void buildChildren(JObject obj)
        {
            // Each element is a name and value pair. Comments are dropped, and anything that is
            // not an array or object, including JSON null, becomes a value node.
            foreach (var element in obj)
            {
                if (element.Value.Type == JTokenType.Array)
                {
                    children.Add(new JsonArrayNode(this, dataSourceInfo, element));
                }
                else if (element.Value.Type == JTokenType.Object || element.Value.Type == JTokenType.Property)
                {
                    children.Add(new JsonObjectNode(this, dataSourceInfo, element));
                }
                else if (element.Value.Type == JTokenType.Comment)
                {
                    continue;
                }
                else
                {
                    children.Add(new JsonValueNode(this, dataSourceInfo, element));
                }
            }
        }
        

        public override IEnumerable<BaseNode> Children
        {
            get
            {
                return children;
            }
        }



        /// <summary>
        /// the Select passed in here should not have quotes or anything, just the path to the property
        /// </summary>
        public virtual string SelectProperty
        {
            get { return "." + this.text;}
        }

        public virtual string SelectBase
        {
            get { return Select; }
        }

        public override String Text
        {
            get { return text; }
        }

        public override String Description
        {
            get { return description; }
        }

        /// <summary>
        /// node image type
        /// </summary>
        public override int ImageIndex
        {
            get { return 10; }
        }

        public override String Select
        {
            // For {"a":{"b":1}} under the root, this node gives $.a. The key is put in unquoted,
            // so a key with a dot or space is written as it is.
            get { return parent.Select + "." + text; }
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
        }

    }
}
