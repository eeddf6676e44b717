/*
 * Stands for the top of a JSON data source in the tree, labelled JSON with an empty path. Its only
 * child, a root object node, is created the first time Children is read. That child parses the
 * source text in its own constructor.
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
    public class JsonDataSourceNode : JsonBaseNode
    {
        protected string text;
        protected string description;

        String _jsonText = null;

        /// <summary>
        /// Set by a soft cast in the constructor. JsonText reads through this field, so it needs
        /// the data source to be a JsonDataSourceInfo.
        /// </summary>
        private JsonDataSourceInfo datasorce;

        public JsonDataSourceNode(BaseNode parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
            this.datasorce = datasource as JsonDataSourceInfo;
            children = null;
        }

        public JsonDataSourceNode(JsonBaseNode toCopy) : base(toCopy)
        {
        }

        private void buildChildren()
        {
            if (children == null)
                children = new List<BaseNode>();

            // If the root node's constructor throws on bad JSON, the list already exists and is
            // empty. Later Children reads then return it empty instead of parsing again.
            children.Add(new JsonRootObjectNode(this, dataSourceInfo));
            
        }
        public string JsonText {
            get
            {
                // Caches the first non-null text. A null result is fetched again on every read.
                if (_jsonText == null)
                    _jsonText = datasorce.JsonText;

                return _jsonText;
            }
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

        /// <summary>
        /// the Select passed in here should not have quotes or anything, just the path to the property
        /// </summary>
        public virtual string SelectProperty
        {
            get { return ""; }
        }

        public virtual string SelectBase
        {
            get { return Select; }
        }

        public override String Text
        {
            get { return "JSON"; }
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
            get { return 79; }
        }

        /// <summary>
        /// Empty, so paths below start from the root node's own $ rather than from this node.
        /// </summary>
        public override String Select
        {
            get { return ""; }
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
        }

        /// <summary>
        /// Ignores the element and builds a new node with no parent. ToXml writes nothing for it.
        /// </summary>
        public static BaseNode FromXml(XmlElement elem, IDataSourceInfo datasource)
        {
            return new JsonDataSourceNode(null, datasource);
        }
    }
}
