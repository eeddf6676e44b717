/*
 * Builds the navigation-property node for models read through Microsoft.OData.Edm. It always
 * reports itself as a complex type, so the tree can expand it into children. SelectBase rewrites
 * the parent's query into a paired $expand and $select that both end in this navigation's name, so
 * nesting deepens both paths together. InstantiateComplexType returns a new node under the same
 * parent and fills its children from the target entity type, or from the element entity type of a
 * collection.
 */
using System;
using System.Collections.Generic;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using Microsoft.OData.Edm;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
    public class ODataNavigationNode4 : ODataPropertyNode4
    {
        /// <summary>
        /// The base constructor used here stores no structural property, and Property below is
        /// overridden so that name, type and paths all come from NavigationProperty.
        /// </summary>
        public ODataNavigationNode4(BaseNode parent, IDataSourceInfo datasource, IEdmNavigationProperty property)
            : base(parent, datasource)
        {
            NavigationProperty = property;
        }

        public ODataNavigationNode4(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
            : base(parent, datasource, tag, metaData)
        {
            Trap.trap();
        }

        protected ODataNavigationNode4(BaseNode parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
            Trap.trap();
        }

        public IEdmNavigationProperty NavigationProperty { get; private set; }

        public override IEdmProperty Property
        {
            get { return NavigationProperty; } 
        }

        /// <summary>
        /// Since this is always a complex type, the numeric, date and string flags are fixed at
        /// false.
        /// </summary>
        public override bool IsComplexType { get { return true; } }

        public override bool IsNumeric { get { return false; } }
        public override bool IsDateTime { get { return false; } }
        public override bool IsString { get { return false; } }

        public override string SelectBase
        {
            get
            {
                var parentSel = ((ODataBaseNode)Parent).SelectBase;
                // Without a '?', "Orders" becomes "Orders?$expand=Customer&$select=Customer". With
                // one, the text after '?' is split up: parent
                // "Orders?$expand=Customer&$select=Customer" plus Address gives
                // "Orders?$expand=Customer/Address&$select=Customer/Address". Other parameters in
                // the parent are lost, and a missing $expand or $select comes through as empty
                // text.
                var question = parentSel.IndexOf('?');
                if (question == -1)
                    return string.Format("{0}?$expand={1}&$select={1}", parentSel, Property.Name);
                var baseSel = parentSel.Substring(0, question + 1);
                parentSel = parentSel.Substring(question + 1);
                var expSel = GetParam("$expand=", parentSel);
                var sel = GetParam("$select=", parentSel);
                return string.Format("{0}$expand={1}/{3}&$select={2}/{3}", baseSel, expSel, sel, Property.Name);
            }
        }

        /// <summary>
        /// Returns the text between the key and the next '&amp;', or the end of the string, and
        /// null when the key is absent. For example, "$expand=A&amp;$select=B" with key "$select="
        /// gives "B", taken from index 18 for one character.
        /// </summary>
        static string GetParam(string key, string urlSelect)
        {
            var first = urlSelect.IndexOf(key);
            if (-1 == first)
            {
                Trap.trap();
                return null;
            }
            var last = urlSelect.IndexOf('&', first);
            if (-1 == last)
                last = urlSelect.Length;

            return urlSelect.Substring(first + key.Length, last - (first + key.Length));
        }

        /// <summary>
        /// The query is SelectBase with no $top added.
        /// </summary>
        public override string Select { get { return SelectBase; } }

        public override Dictionary<string, string> Properties
        {
            get
            {
                if (metaData != null)
                    return metaData.Properties;

                var ret = new Dictionary<string, string>();
                ret["Name"] = NavigationProperty.Name;
                ret["Kind"] = NavigationProperty.PropertyKind.ToString();
                if (!string.IsNullOrEmpty(Description))
                    ret["Description"] = Description;
                ret["Meta Type"] = "ODATA_NAVIGATION";
                return ret;
            }
        }

        public override int ImageIndex
        {
            get { return 76; }
        }

        public override BaseNode InstantiateComplexType(BaseNode placeholderNode)
        {
            // The copy has the same parent and property as this node. Only the copy gets children,
            // so repeated calls each return a fresh subtree.
            var ret = new ODataNavigationNode4(parent, dataSourceInfo, NavigationProperty);
            IEnumerable<IEdmProperty> props;
            var entityType = Property.Type.Definition as IEdmEntityType;
            if (null != entityType)
                props = entityType.Properties();
            else
            {
                var collType = Property.Type.Definition as IEdmCollectionType;
                if (null == collType)
                {
                    Trap.trap();
                    return ret;
                }
                // When the definition is neither an entity type nor a collection, the earlier
                // branch returns the copy with no children. A collection whose element is not an
                // entity type throws here.
                props = ((IEdmEntityType) collType.ElementType.Definition).Properties();
            }
           foreach (var eprop in props)
            {
                // Only structural and navigation properties become child nodes.
                switch (eprop.PropertyKind)
                {
                    case EdmPropertyKind.Structural:
                        ret.children.Add(ODataPropertyNodeFactory(ret, dataSourceInfo, eprop as IEdmStructuralProperty));
                        break;
                    case EdmPropertyKind.Navigation:
                        ret.children.Add(new ODataNavigationNode4(ret, dataSourceInfo, eprop as IEdmNavigationProperty));
                        break;
                }
            }

            return ret;
        }

        public override void ToXml(System.Xml.XmlWriter xmlWriter)
        {
            Trap.trap();
        }
    }
}
