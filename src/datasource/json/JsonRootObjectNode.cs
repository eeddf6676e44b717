/*
 * Parses the data source's JSON text and builds the tree's root node for path $, filling its
 * children with array, object and value nodes when it is constructed. Parsing expects a JSON
 * object. Text that fails to parse but starts with [ is wrapped into an object under the
 * placeholder key and parsed again. The data source must be a JsonDataSourceInfo, since the
 * constructor casts it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using net.obteren.datasource;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.json;
using ElraNo.net.obteren.arrow.datasource.nodes;

using Newtonsoft.Json;
using net.obteren.datasource.json;
using Newtonsoft.Json.Linq;

namespace ElraNo.net.obteren.arrow.datasource.json
{
    public class JsonRootObjectNode : JsonBaseNode
    {

        protected string text;
        protected string description;

        public string jsonText;
        /// <summary>
        /// Key used when wrapping a top-level array, so it shows as the name of that array's node
        /// and in its path.
        /// </summary>
        public static readonly string ANONYMOUS_ARRAY_DISPLAY_TEXT = "[Unnamed Array]";
        /// <summary>
        /// create a root (parent) node in the tree, representing jpath = $, which is the root json object 
        /// </summary>
        public JsonRootObjectNode(BaseNode parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
            jsonText =(( JsonDataSourceInfo) datasource).JsonText;
            children = new List<BaseNode>();   
            buildChildren();
        }

        public JsonRootObjectNode(JsonBaseNode toCopy)
            : base(toCopy)
        {

        }

         private void buildChildren()
        {
            // Null or empty text leaves the root with no children instead of failing to parse.
            if (String.IsNullOrEmpty(jsonText))
                return;
           
            JObject obj = this.parseJobject(jsonText);

            foreach (var element in obj)
            {
               if (element.Value.Type == JTokenType.Array)
                {
                    children.Add(new JsonArrayNode(this, this.dataSourceInfo, element));
                }
                else if (element.Value.Type == JTokenType.Object || element.Value.Type == JTokenType.Property)
                {
                    children.Add(new JsonObjectNode(this, this.dataSourceInfo, element));
                }
                else if (element.Value.Type == JTokenType.Comment)
                {
                    continue;
                }
                else
                {
                    children.Add(new JsonValueNode(this, this.dataSourceInfo, element));
                }
            }
        }

        private JObject parseJobject(string fileString)
        {
            try
            {
                return JObject.Parse(fileString);
            }
            catch (JsonReaderException jre)
            {
                // For [1,2] the retry parses {"[Unnamed Array]":[1,2]}, giving one array child.
                // The wrapped text starts with a brace, so a second failure skips this branch and
                // rethrows, which limits the recursion to one retry.
                if (fileString.Trim().StartsWith("["))
                {
                    fileString = "{\"" + ANONYMOUS_ARRAY_DISPLAY_TEXT + "\":" + fileString + "}";
                    return parseJobject(fileString);
                }
                // Any other parse error propagates out of the constructor.
                throw jre;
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
            get { return "$"; }
        }

        public virtual string SelectBase
        {
            get { return Select; }
        }

        public override String Text
        {
            get { return "Root Node ($)"; }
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

        /// <summary>
        /// the select path starts with $ which denotes the root node for jpath
        /// </summary>
        public override String Select
        {
            // Children append a dot and their key to this, so a top-level key a yields $.a.
            get { return "$"; }
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
           
        }

        /// <value>create from saved xml</value>
        public static BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            // Always returns null; elem and datasource are not read.
            return null;
        }

    }
}
