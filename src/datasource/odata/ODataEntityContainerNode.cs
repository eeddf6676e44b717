/*
 * Builds a browsable tree from OData EDM metadata: a container node holds entity-set nodes, and
 * each entity-set node holds property and navigation nodes. Each node builds its query text by
 * asking its parent for SelectBase or SelectProperty and appending its own name. Tracing a path
 * therefore yields URLs such as "Products?$expand=Supplier&$select=Supplier/Name". Navigation
 * nodes can later be expanded through InstantiateComplexType, which fills the protected children
 * list of a fresh node with that node's target entity's properties.
 */
using System.Linq;
using System.Xml;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.datasource.nodes;
using Microsoft.Data.Edm;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
    public class ODataEntityContainerNode : ODataBaseNode
    {
        /// <summary>
        /// Only this constructor fills the entity-set list, adding one child per set in the
        /// container. The other constructors leave Container unset and Children empty.
        /// </summary>
        public ODataEntityContainerNode(BaseNode parent, IDataSourceInfo datasource, IEdmEntityContainer container)
            : base(parent, datasource)
        {
            Container = container;
            foreach (var entitySet in Container.EntitySets())
                entitySets.Add(new ODataEntitySetNode(this, datasource, entitySet));
        }

        public ODataEntityContainerNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
            : base(parent, datasource, tag, metaData)
        {
        }

        public ODataEntityContainerNode(BaseNode src) : base(src)
        {
        }

        public ODataEntityContainerNode(BaseNode parent, BaseNode src) : base(parent, src)
        {
        }

        public IEdmEntityContainer Container { get; private set; }
        public override string Text
        {
            get { return Container.Name; }
        }

        public override string Select
        {
            // The container adds nothing to the query, so it passes through the parent's Select
            // unchanged.
            get { return Parent.Select; }
        }

        public override int ImageIndex
        {
            get { return 74; }
        }

        public override System.Collections.Generic.IEnumerable<BaseNode> Children
        {
            // ToArray returns a new array, so callers cannot add to or remove from the internal
            // list through Children.
            get { return entitySets.ToArray(); }
        }

        private readonly System.Collections.Generic.IList<ODataEntitySetNode> entitySets = new System.Collections.Generic.List<ODataEntitySetNode>();

        /// <summary>
        /// Nests each entity set's own XML inside an entity-sets element within an entity-container
        /// element. The two end-element calls close them in reverse order.
        /// </summary>
        public override void ToXml(XmlWriter xmlWriter)
        {
            Trap.trap();
            xmlWriter.WriteStartElement("entity-container");
            xmlWriter.WriteStartElement("entity-sets");
            foreach (var entitySet in entitySets)
                entitySet.ToXml(xmlWriter);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }
    }


    public class ODataEntitySetNode : ODataBaseNode
    {
        /// <summary>
        /// Sorts each property of the set's element type by kind: structural properties become
        /// ODataPropertyNode and navigation properties become ODataNavigationNode. Both go into one
        /// list because the navigation node derives from the property node, and any other kind is
        /// skipped.
        /// </summary>
        public ODataEntitySetNode(ODataEntityContainerNode parent, IDataSourceInfo datasource, IEdmEntitySet entitySet) : base(parent, datasource)
        {
            text = entitySet.Name;
            EntitySet = entitySet;

            foreach (var p in EntitySet.ElementType.Properties())
            {
                switch (p.PropertyKind)
                {
                    case EdmPropertyKind.Structural:
                        properties.Add(new ODataPropertyNode(this, datasource, (IEdmStructuralProperty)p));
                        break;

                    case EdmPropertyKind.Navigation:
                        properties.Add(new ODataNavigationNode(this, datasource, (IEdmNavigationProperty)p));
                        break;

                    default:
                        break;
                }
            }
        }

        public IEdmEntitySet EntitySet { get; private set; }
        public override string Text
        {
            get { return EntitySet.Name; }
        }
        public override string SelectProperty
        {
            // Produces a slash-joined path of names. If the parent is not an ODataBaseNode, or its
            // SelectProperty is null or empty, the path is the set name alone.
            get
            {
                var parent = Parent as ODataBaseNode;
                if (null == parent)
                {
                    Trap.trap();
                    return EntitySet.Name;
                }
                if (string.IsNullOrEmpty(parent.SelectProperty))
                    return EntitySet.Name;
                Trap.trap();
                return parent.SelectProperty+"/"+EntitySet.Name;
            }
        }
        public override string SelectBase
        {
            // Parent is cast directly here, unlike SelectProperty's as-check. For example, a
            // parent SelectBase of "" gives "Products", and "Svc" gives "Svc/Products".
            get
            {
                var parent = ((ODataBaseNode)Parent).SelectBase;
                return (parent.Length > 0 ? parent + "/" : "") + EntitySet.Name;
            }
        }

        public override string Select
        {
            get { return SelectBase; }
        }

        public override System.Collections.Generic.Dictionary<string, string> Properties
        {
            // Stored metadata takes precedence. Otherwise a new dictionary is built on each call
            // with Name, then Description if it is non-empty, then the fixed meta type.
            get
            {
                if (metaData != null)
                    return metaData.Properties;
                var properties = new System.Collections.Generic.Dictionary<string, string>
                                     {
                                         {"Name", EntitySet.Name}
                                     };
                if (!string.IsNullOrEmpty(Description))
                    properties["Description"] = Description;

                properties["Meta Type"] = "ODATA_ENTITY_SET";
                return properties;
            }
        }

        public override int ImageIndex
        {
            get { return 75; }
        }

        public override System.Collections.Generic.IEnumerable<BaseNode> Children
        {
            get { return properties.ToArray(); }
        }

        private readonly System.Collections.Generic.IList<ODataPropertyNode> properties = new System.Collections.Generic.List<ODataPropertyNode>();

        public override void ToXml(XmlWriter xmlWriter)
        {
        }
    }


    /// <summary>
    /// Wraps one structural EDM property. Type questions and query text go through the virtual
    /// Property, so ODataNavigationNode can substitute its navigation property and reuse this
    /// logic.
    /// </summary>
    public class ODataPropertyNode : ODataBaseNode, IComplexTypeNode
    {
        public ODataPropertyNode(BaseNode parent, IDataSourceInfo datasource, IEdmStructuralProperty property) : base(parent, datasource)
        {
            StructuralProperty = property;
        }

        public ODataPropertyNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
            : base(parent, datasource, tag, metaData)
        {
            Trap.trap();
        }

        /// <summary>
        /// Leaves StructuralProperty null, for subclasses that supply Property themselves.
        /// </summary>
        protected ODataPropertyNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
        {
        }

        public virtual IEdmProperty Property
        {
            get { return StructuralProperty; }
        }

        public virtual IEdmStructuralProperty StructuralProperty { get; private set; }
        public override string Text
        {
            get { return Property.Name; }
        }

        public override System.Collections.Generic.IEnumerable<BaseNode> Children
        {
            get { return children.ToArray(); }
        }

        public override bool IsComplexType
        {
            get { return Property.Type.IsComplex(); }
        }

        public virtual bool IsNumeric
        {
            get
            {
                // String types return false at once. Otherwise any one of the listed byte,
                // integral, decimal or floating checks makes the type numeric.
                if (Property.Type.IsString()) return false;
                Trap.trap(Property.Type.IsByte());
                Trap.trap(Property.Type.IsDouble());
                Trap.trap(Property.Type.IsFloating());
                Trap.trap(Property.Type.IsInt16());
                Trap.trap(Property.Type.IsInt64());
                Trap.trap(Property.Type.IsSByte());
                Trap.trap(Property.Type.IsSingle());
                return Property.Type.IsByte() || Property.Type.IsDecimal() || Property.Type.IsDouble() ||
                       Property.Type.IsFloating() || Property.Type.IsInt16() || Property.Type.IsInt32() ||
                       Property.Type.IsInt64() || Property.Type.IsIntegral() || Property.Type.IsSByte() ||
                       Property.Type.IsSignedIntegral() || Property.Type.IsSingle();
            }
        }

        public virtual bool IsDateTime
        {
            get { return Property.Type.IsDateTime(); }
        }

        public virtual bool IsString
        {
            get { return Property.Type.IsString(); }
        }

        public override BaseNode ComplexType
        {
            get { return this; }
        }

        public override string SelectBase
        {
            // The result depends on the parent's type. Under an entity set, "Products" becomes
            // "Products?$select=Name". Under a navigation node,
            // "Products?$expand=Supplier&$select=Supplier" becomes "...&$select=Supplier/Name",
            // and anything after the select value's next '&' is dropped. Under another property,
            // the result is "Parent.Name". Any other parent type throws.
            get
            {
                if (Parent is ODataEntitySetNode)
                    return string.Format("{0}?$select={1}", ((ODataBaseNode)Parent).SelectBase, Property.Name);
                if (Parent is ODataNavigationNode)
                {
                    var origional = ((ODataBaseNode)Parent).SelectBase;
                    // A navigation SelectBase normally contains $select=. If it does not, a select
                    // clause is started here instead.
                    int selectPos = origional.IndexOf("$select=");
                    if (selectPos == -1)
                    {
                        Trap.trap();
                        return string.Format("{0}?$select={1}", origional, Property.Name);
                    }
                    int ampPos = origional.IndexOf('&', selectPos);
                    if (ampPos == -1)
                        ampPos = origional.Length;
                    return string.Format("{0}/{1}", origional.Substring(0, ampPos), Property.Name);
                }
                if (Parent is ODataPropertyNode)
                    return string.Format("{0}.{1}", ((ODataBaseNode)Parent).SelectBase, Property.Name);
                Trap.trap();
                throw new System.ApplicationException(string.Format("Unknown parent node type {0}", Parent));
            }
        }

        public override string SelectProperty
        {
            // This mirrors the entity-set rule: the name is joined to the parent's path with '/',
            // or used alone when there is no usable parent path.
            get {
                var parent = Parent as ODataBaseNode;
                if (null == parent)
                {
                    Trap.trap();
                    return Property.Name;
                } 
                if (string.IsNullOrEmpty(parent.SelectProperty))
                {
                    Trap.trap();
                    return Property.Name;
                }
                return parent.SelectProperty + '/' + Property.Name;
                }
        }

        public override string Select
        {
            // Limits the query to a single row, for example "Products?$select=Name&$top=1".
            get { return string.Format("{0}&$top=1", SelectBase); }
        }

        public override System.Collections.Generic.Dictionary<string, string> Properties
        {
            get
            {
                if (metaData != null)
                    return metaData.Properties;
                var properties = new System.Collections.Generic.Dictionary<string, string>
                                     {
                                         {"Name", Property.Name},
                                         {"Db Type", Property.Type.FullName()},
                                         {"Kind", Property.PropertyKind.ToString()}
                                     };
                if (!string.IsNullOrEmpty(Description))
                    properties["Description"] = Description;
                properties["Meta Type"] = "ODATA_PROPERTY";
                properties["Is Complex Type"] = IsComplexType.ToString();
                return properties;
            }
        }

        public override int ImageIndex
        {
            // Selects image 77 for complex-typed properties and 78 otherwise.
            get { return IsComplexType ? 77 : 78; }
        }

        public string TypeName
        {
            get
            {
                Trap.trap();
                return Property.Name;
            }
        }

        /// <summary>
        /// This list is protected so that ODataNavigationNode.InstantiateComplexType can fill the
        /// list of the new node it creates, not only its own.
        /// </summary>
        protected readonly System.Collections.Generic.List<ODataPropertyNode> children = new System.Collections.Generic.List<ODataPropertyNode>();

        public override void ToXml(XmlWriter xmlWriter)
        {
            Trap.trap();
            return;
        }
    }


    /// <summary>
    /// Represents a navigation property. It always reports itself as complex and never as numeric,
    /// date-time or string, and it builds its query by adding both an $expand and a $select
    /// segment.
    /// </summary>
    public class ODataNavigationNode : ODataPropertyNode
    {
        public ODataNavigationNode(BaseNode parent, IDataSourceInfo datasource, IEdmNavigationProperty property) : base(parent, datasource)
        {
            NavigationProperty = property;
        }

        public ODataNavigationNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
            : base(parent, datasource, tag, metaData)
        {
            Trap.trap();
        }

        protected ODataNavigationNode(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
        {
            Trap.trap();
        }

        public IEdmNavigationProperty NavigationProperty { get; private set; }

        public override IEdmProperty Property
        {
            get { return NavigationProperty; }
        }

        public override bool IsComplexType
        {
            get { return true; }
        }

        public override bool IsNumeric
        {
            get { return false; }
        }

        public override bool IsDateTime
        {
            get { return false; }
        }

        public override bool IsString
        {
            get { return false; }
        }

        public override string SelectBase
        {
            // With no '?' in the parent URL, "Products" becomes
            // "Products?$expand=Supplier&$select=Supplier". With a query present, only the
            // existing $expand and $select values are rebuilt: a child Country gives
            // "Products?$expand=Supplier/Country&$select=Supplier/Country". A missing key comes
            // back as null, and string.Format renders null as empty.
            get
            {
                var urlSelect = ((ODataBaseNode)Parent).SelectBase;

                int pos = urlSelect.IndexOf('?');
                if (pos == -1)
                    return string.Format("{0}?$expand={1}&$select={1}", urlSelect, Property.Name);

                var header = urlSelect.Substring(0, pos + 1);
                urlSelect = urlSelect.Substring(pos + 1);

            string expand = GetParam("$expand=", urlSelect);
            string select = GetParam("$select=", urlSelect);
                return string.Format("{0}$expand={1}/{3}&$select={2}/{3}", header, expand, select, Property.Name);
            }
        }

        /// <summary>
        /// Returns the text between key and the next '&amp;', or the end of the string, or null
        /// when key is absent. For example, "$select=" in "$expand=A&amp;$select=B" gives "B".
        /// </summary>
        private static string GetParam(string key, string urlSelect)
        {
            int pos = urlSelect.IndexOf(key);
            if (pos == -1)
            {
                Trap.trap();
                return null;
            }
            int endpos = urlSelect.IndexOf('&', pos);
            if (endpos == -1)
                endpos = urlSelect.Length;
            return urlSelect.Substring(pos + key.Length, endpos - pos - key.Length);
        }


        public override string Select
        {
            // Unlike the base class, no $top is added, so the expand query is returned as built.
            get { return SelectBase; }
        }

        public override System.Collections.Generic.Dictionary<string, string> Properties
        {
            // Stored metadata takes precedence, as in the other nodes. Otherwise Name and Kind
            // come from the navigation property, with no Db Type entry.
            get
            {
                if (metaData!=null)
                    return metaData.Properties;
                var properties = new System.Collections.Generic.Dictionary<string, string>
                                     {
                                         {"Name", NavigationProperty.Name},
                                         {"Kind", NavigationProperty.PropertyKind.ToString()}
                                     };
                if (!string.IsNullOrEmpty(Description))
                    properties["Description"] = Description;
                properties["Meta Type"] = "ODATA_NAVIGATION";
                return properties;
            }
        }

        public override int ImageIndex
        {
            get { return 76; }
        }

        public override BaseNode InstantiateComplexType(BaseNode placeholderNode)
        {
            // Creates a new node under this node's parent and fills its children from the target
            // entity type. That type is taken either directly or as the element of a collection
            // type. If the definition is neither, the node is returned with no children. Each
            // child is created with this node as its parent, so its SelectBase and SelectProperty
            // are built from this node.
            var node = new ODataNavigationNode(parent, ce, NavigationProperty);
            System.Collections.Generic.IEnumerable<IEdmProperty> props;
            var et = Property.Type.Definition as IEdmEntityType;
            if (null != et)
                props=et.Properties();
            else
            {
                var ct = Property.Type.Definition as IEdmCollectionType;
                if (null == ct)
                {
                    Trap.trap();
                    return node;
                }
                // A collection's element definition is cast straight to IEdmEntityType with no
                // check.
                props = ((IEdmEntityType)((ct).ElementType.Definition)).Properties();
            }
            foreach (var p in props)
            {
                switch (p.PropertyKind)
                {
                    case EdmPropertyKind.Structural:
                        node.children.Add(new ODataPropertyNode(this, ce, (IEdmStructuralProperty)p));
                        break;

                    case EdmPropertyKind.Navigation:
                        node.children.Add(new ODataNavigationNode(this, ce, (IEdmNavigationProperty)p));
                        break;

                    default:
                        break;
                }
            }
            return node;
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
            Trap.trap();
        }
    }
}
