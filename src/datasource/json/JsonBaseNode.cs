/*
 * Shared base for the JSON tree nodes. It holds the child list that subclasses fill, plus default
 * text, description and path properties, and helpers to add a child and to find a sibling by path.
 * Subclasses override Text, Select and Children with their own rules, and their Select values
 * chain through parent.Select to build each node's path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ElraNo.net.obteren.arrow.datasource.nodes;
using Newtonsoft.Json;
using net.obteren.datasource.json;
using net.obteren.datasource;
using ElraNo.net.obteren.arrow.datasource.json;

using System.Data;
using Newtonsoft.Json.Linq;


namespace ElraNo.net.obteren.arrow.datasource.json
{
    public abstract class JsonBaseNode : BaseNode
    { 
        protected string text;
        protected string description;

        /// <summary>children to display in tree</summary>
        protected List<BaseNode> children;

        protected JsonBaseNode(BaseNode parent, IDataSourceInfo datasource)
            :base(parent, datasource)
        {

        }

        protected JsonBaseNode(JsonBaseNode toCopy)
            : base(toCopy)
        {
        }

        /// <summary>
        /// Returns the list as it is, so it is null until a subclass or AddChild creates it.
        /// </summary>
        public override IEnumerable<BaseNode> Children
        {
            get
            { 
                return children;
            }
        }




        /// <summary>
        /// the jpath passed in here should not have quotes or anything, just the path to the property
        /// </summary>
        public virtual string SelectProperty
        {
            get { return "";}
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
        /// Compares the given node's Select with each sibling's and returns the first match, or
        /// null if none matches. Every item is cast to JsonBaseNode, so a list holding another
        /// BaseNode type throws InvalidCastException.
        /// </summary>
        public JsonBaseNode FindMatchingSiblingNode(JsonBaseNode node, List<BaseNode> siblings)
        {
            foreach (JsonBaseNode sibling in siblings)
            {
                if (node.Select.Equals(sibling.Select))
                {
                    return sibling;
                }
            }
            return null;
        }

        public void AddChild(BaseNode newChild)
        {
            // The list is created on the first add, so nodes built without a list still accept
            // children.
            if (children == null)
                children = new List<BaseNode>();

            children.Add(newChild);
        }
    }
}
