/*
 * Turns a JSON array token into a designer tree node whose children come from the array's
 * contents, and reports that node's select path, label, icon index and display type. The token is
 * walked once, during construction. buildChildren goes over the array's direct elements: nested
 * arrays become new JsonArrayNode instances, while objects and properties go to
 * buildChildrenSecondLevel, which builds an object, array or value node for each property. A built
 * node that matches an existing sibling is merged into that sibling instead of being added again.
 * Select builds on the parent's Select, so paths compose down the tree.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ElraNo.net.obteren.arrow.datasource.nodes;
using System;
using Kailua.net.obteren.utils;
using System.Xml;
using System.Linq;

namespace ElraNo.net.obteren.arrow.datasource.json
{
    public class JsonArrayNode : JsonBaseNode
    {                
        protected String text;

        protected String description;

        public JsonArrayNode(BaseNode parent, IDataSourceInfo datasource, KeyValuePair<String, JToken> token) : base(parent, datasource)
        {             
            // The key becomes the label and the path segment used by Select and SelectProperty.
            this.text = token.Key;
            children = new List<BaseNode>();
            this.buildChildren(token.Value);
        }

        public JsonArrayNode(BaseNode parent, IDataSourceInfo datasource, JToken token) : base(parent, datasource)
        {
            this.children = new List<BaseNode>();

            // The name comes from the token itself when it is a property, otherwise from its
            // enclosing property; for example, the array value of "items": [...] takes "items".
            JToken property = token.Parent;
            if (token is JProperty)
                text = ((JProperty) token).Name;
            else if (property is JProperty)
                text = ((JProperty) property).Name;
            else
                Trap.trap();

            this.buildChildren(token);
        }

        /// <summary>
        /// Copies the label and description when the source is an array node, and takes over the
        /// source's children.
        /// </summary>
        public JsonArrayNode(JsonBaseNode toCopy): base(toCopy)
        {
            JsonArrayNode source = toCopy as JsonArrayNode;
            if (source != null)
            {
                this.text = source.text;
                this.description = source.description;
            }
            this.children = toCopy.Children != null ? new List<BaseNode>(toCopy.Children) : new List<BaseNode>();
        }

        private void buildChildren(JToken obj)
        {                       
            foreach (JToken child in obj)
            {
                // Scalar elements directly in the array are skipped, so an array of plain values
                // gets no children and reports SINGLE_VALUE.
                if (child.Type == JTokenType.Array)
                    children.Add(new JsonArrayNode(this, dataSourceInfo, child));
                else if (child.Type == JTokenType.Object || child.Type == JTokenType.Property)
                    this.buildChildrenSecondLevel(child);
                else
                    continue;
            }
        }

        private void buildChildrenSecondLevel(JToken obj)
        {                       
            foreach (JToken child in obj)
            {
                JsonBaseNode childNode = null;
                if (child.Type == JTokenType.Array)
                    children.Add(new JsonArrayNode(this, dataSourceInfo, child));
                else if (child.Type == JTokenType.Object)
                    this.buildChildrenSecondLevel(child);
                else if (child.Type == JTokenType.Comment)
                    continue;
                else if (child.Type == JTokenType.Property)
                {
                    // A property's first child is its value token, which decides whether an
                    // object, array or value node is built.
                    JToken childOfProperty = child.First;

                    if (childOfProperty != null && childOfProperty.Type == JTokenType.Object)
                        childNode = new JsonObjectNode(this, dataSourceInfo, childOfProperty);
                    else if (childOfProperty != null && childOfProperty.Type == JTokenType.Array)
                        childNode = new JsonArrayNode(this, dataSourceInfo, childOfProperty);
                    else if (childOfProperty != null)
                        childNode = new JsonValueNode(this, dataSourceInfo, child);
                    else
                        Trap.trap();
                }
                else
                    childNode = new JsonValueNode(this, dataSourceInfo, child);

                // When an existing sibling matches, the new node is not added. Only those of its
                // children whose Select is not already among the sibling's children are moved
                // over, so nothing is listed twice under one path.
                JsonBaseNode matchingSibling = childNode.FindMatchingSiblingNode(childNode, children);

                if (matchingSibling != null)
                {
                    foreach (BaseNode resultChild in childNode.Children)
                    {
                        if (!matchingSibling.Children.Any(c => c.Select.Equals(resultChild.Select)))
                        {
                            matchingSibling.AddChild(resultChild);
                        }
                    }
                }
                else
                    children.Add(childNode);
            }
        }

        override public IEnumerable<BaseNode> Children { get { return children;}}
        /// <summary>
        /// For text "items" this yields ".items[*]", a path relative to the parent rather than a
        /// full one.
        /// </summary>
        override public String SelectProperty { get { return "." + text + "[*]";}}
        virtual public String SelectBase { get { return this.Select; } }
        override public String Text { get { return text; } }
        override public String Description { get { return description; } }
        override public int ImageIndex { get { return 3; } }
        override public String Select
        {
            get
            {
                String displayText = text;
                // The anonymous-array label maps to an empty segment, giving parent.Select +
                // ".[*]".
                if (displayText == JsonRootObjectNode.ANONYMOUS_ARRAY_DISPLAY_TEXT)
                    displayText = "";
                // For example, a parent Select of "$" and a text of "items" give "$.items[*]".
                return parent.Select + "." + displayText + "[*]";
            }
        }

        override public void ToXml(XmlWriter xmlWriter) {}

        override public ReportDisplayType DisplayType 
        { 
	        get 
	        {
                // Any built child makes this a table, while an array holding only scalars stays a
                // single value.
                if (children.Count > 0)
                    return ReportDisplayType.TABULAR;
	            return ReportDisplayType.SINGLE_VALUE;
            } 
        }
    }
}
