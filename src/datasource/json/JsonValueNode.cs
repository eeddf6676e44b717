/*
 * Represents a leaf in the JSON tree for a single value such as a string, number, boolean or null,
 * and marks itself as a single-value field for reports. It keeps only the property name, not the
 * value. Its path is the parent's path plus a dot and that name.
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
    public class JsonValueNode : JsonBaseNode
    {
        protected string text;
        protected string description;

        /// <summary>
        /// Only the key is kept; token.Value is never stored or read.
        /// </summary>
        public JsonValueNode(BaseNode parent, IDataSourceInfo datasource, KeyValuePair<string, JToken> token)
            : base(parent, datasource)
        {
            this.text = token.Key;
          
        }

        public JsonValueNode(BaseNode parent, IDataSourceInfo datasource, JToken token)
            : base(parent, datasource)
        {
            // Takes the name from the token if it is a property, otherwise from its parent
            // property. With neither, Trap.trap is called and no text is set.
            var parentToken = token.Parent;
            if (token is JProperty)
                text = ((JProperty)token).Name;
            else if (parentToken is JProperty)
                text = ((JProperty)parentToken).Name;
            else
                Kailua.net.obteren.utils.Trap.trap();
        }


        public JsonValueNode(JsonBaseNode toCopy) : base(toCopy)
        {

        }

        /// <summary>
        /// next level children for tree
        /// </summary>
        public override IEnumerable<BaseNode> Children
        {
            // Returns a new empty list on every read, since a value has nothing below it.
            get { return new List<BaseNode>(); }
        }

        /// <summary>
        /// the Select passed in here should not have quotes or anything, just the path to the property
        /// </summary>
        public virtual string SelectProperty
        {
            get { return "." + this.text; }
        }

        public virtual string SelectBase
        {
            get { return Select; }
        }

        public override String Text
        {
            get { return this.text; }
        }

        public override String Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// node image type
        /// </summary>
        public override int ImageIndex
        {
            get { return 11; }
        }

        /// <summary>
        /// the json path to the node in dot notation
        /// </summary>
        public override String Select
        {
            // For {"a":{"b":1}}, the object node a gives $.a, and this node appends .b to give
            // $.a.b.
            get { return parent.Select + "." + this.text; }
        }

        /// <summary>
        /// save the node using the xml writer passed in
        /// </summary>
        /// <param name="xmlWriter"></param>
        public override void ToXml(XmlWriter xmlWriter)
        {
           
        }

        public override ReportDisplayType DisplayType
        {
            get
            {
                // Tells report code that this node stands for one value.
                return BaseNode.ReportDisplayType.SINGLE_VALUE;
            }
        }
    }
}
