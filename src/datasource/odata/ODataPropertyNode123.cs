/*
 * Wraps one structural property of an OData EDM model as a tree node. The property's name becomes
 * the node text, and its EDM type sets the complex, numeric, date and string flags and the image.
 * Its parent node (entity set, navigation node or enclosing property) decides how SelectBase
 * builds the query text, climbing the parent chain recursively. Select adds $top=1 to that text so
 * the query fetches one row. For a complex-typed property, InstantiateComplexType builds a fresh
 * node whose children are the complex type's declared properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.Data.Edm;
using Microsoft.Data.Edm.Library;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenInterfaces.net.obteren.datasource;
using net.obteren.tags;
using Kailua.net.obteren.utils;
using ObterenReportsDrivers.net.obteren.datasource.odata.odatav123;
using net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
    public class ODataPropertyNode123 : ODataPropertyNodeBase
    {
        public ODataPropertyNode123(BaseNode parent, IDataSourceInfo datasource, IEdmStructuralProperty property) : base(parent, datasource)
        {
            // Property, Text, the type checks and the query strings all read this value; the
            // protected constructor leaves it unset, and Property is virtual so a subclass can
            // supply it instead.
            StructuralProperty = property;
        }

        public ODataPropertyNode123(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
            : base(parent, datasource, tag, metaData)
        {
            Trap.trap();
        }

        protected ODataPropertyNode123(BaseNode parent, IDataSourceInfo datasource) : base(parent, datasource)
        {
        }
        
        public virtual IEdmProperty Property { get { return StructuralProperty; } }
        
        public virtual IEdmStructuralProperty StructuralProperty { get; private set; }

        public override string Text { get { return Property.Name; } }
        
        /// <summary>
        /// ToArray returns a copy, so callers enumerating it are unaffected by later additions to
        /// the list, such as those made in InstantiateComplexType.
        /// </summary>
        public override IEnumerable<BaseNode> Children { get { return children.ToArray(); } }

        public override bool IsComplexType { get { return Property.Type.IsComplex(); } }
        public virtual bool IsNumeric
        {
            get
            {
                // Strings are excluded first; after that the test accepts any of the listed EDM
                // numeric kinds, with IsIntegral and IsSignedIntegral covering the integer
                // families as groups.
                if (Property.Type.IsString())
                    return false;
                Trap.trap(Property.Type.IsByte());
                Trap.trap(Property.Type.IsDouble());
                Trap.trap(Property.Type.IsFloating());
                Trap.trap(Property.Type.IsInt16());
                Trap.trap(Property.Type.IsInt64());
                Trap.trap(Property.Type.IsSByte());
                Trap.trap(Property.Type.IsSingle());
                return Property.Type.IsByte() || Property.Type.IsDecimal() || Property.Type.IsDouble() ||
                       Property.Type.IsFloating() || Property.Type.IsInt16() ||
                       Property.Type.IsInt32() || Property.Type.IsInt64() || Property.Type.IsIntegral() ||
                       Property.Type.IsSByte() || Property.Type.IsSignedIntegral() || Property.Type.IsSingle();
            }
        }
        public virtual bool IsDateTime { get { return Property.Type.IsDateTime(); } }
        public virtual bool IsString { get { return Property.Type.IsString(); } }

        public override BaseNode ComplexType { get { return this; } }

        public override string SelectBase
        {
            get
            {
                // Directly under an entity set, a new $select is started; for example a parent
                // SelectBase of "Orders" and property "Id" gives "Orders?$select=Id".
                if (Parent is ODataEntitySetNodeBase)
                    return string.Format("{0}?$select={1}", ((ODataBaseNode)Parent).SelectBase, Property.Name);
                if (Parent is ODataNavigationNode123)
                {
                    string path = ((ODataBaseNode)Parent).SelectBase;
                    // Under a navigation node, the property becomes a path segment of the parent's
                    // $select value, and anything after the next '&' is dropped; for example
                    // "Orders?$select=Customer&$expand=Customer" with property "Name" gives
                    // "Orders?$select=Customer/Name".
                    int loc = path.IndexOf("$select=");
                    if (loc == -1)
                    {
                        Trap.trap();
                        // With no $select in the parent's path, a new query string is started from
                        // the whole path.
                        return string.Format("{0}?$select={1}", path, Property.Name);
                    }
                    int endpath = path.IndexOf('&', loc);
                    if (endpath == -1)
                        endpath = path.Length;
                    return string.Format("{0}/{1}", path.Substring(0, endpath), Property.Name);
                }
                // Inside a complex-typed parent property the name is joined with a dot, so
                // "Orders?$select=Address" with "City" gives "Orders?$select=Address.City".
                if (Parent is ODataPropertyNode123)
                    return string.Format("{0}.{1}", ((ODataBaseNode)Parent).SelectBase, Property.Name);
                Trap.trap();
                // Any other parent type throws, so a new kind of parent node needs its own branch
                // above.
                throw new ApplicationException(string.Format("Unknown parent node type {0}", Parent));
            }
        }

        public override string SelectProperty
        {
            get
            {
                // Builds a slash-separated path of property names up the tree, so parent "Address"
                // and property "City" give "Address/City". It falls back to the bare name when the
                // parent is not an ODataBaseNode or has an empty SelectProperty.
                ODataBaseNode parent = Parent as ODataBaseNode;
                if (parent == null)
                {
                    Trap.trap();
                    return Property.Name;
                }
                if (string.IsNullOrEmpty(parent.SelectProperty))
                {
                    Trap.trap();
                    return Property.Name;
                }
                return parent.SelectProperty + "/" + Property.Name;
            }
        }
        public override string Select { get { return string.Format("{0}&$top=1", SelectBase); } }

        public override Dictionary<string, string> Properties
        {
            get
            {
                // Stored metadata, when present, takes precedence over everything read from the
                // EDM property.
                if (metaData != null)
                    return metaData.Properties;

                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties["Name"] = Property.Name;
                properties["Db Type"] = Property.Type.FullName();
                properties["Kind"] = Property.PropertyKind.ToString();
                if (!string.IsNullOrEmpty(Description))
                    properties["Description"] = Description;
                properties["Meta Type"] = "ODATA_PROPERTY";
                // The invariant culture keeps the text as "True" or "False" whatever the user's
                // locale.
                properties["Is Complex Type"] = IsComplexType.ToString(CultureInfo.InvariantCulture);
                return properties;
            }
        }
        
        public override int ImageIndex { get { return IsComplexType ? 77 : 78; } }
        public override string TypeName { get { Trap.trap(); return Property.Name; } }

        public override BaseNode InstantiateComplexType(BaseNode placeholderNode)
        {
            // The copy uses the same parent, data source and property as this node, so this node
            // itself gains no children.
            var ret = new ODataPropertyNode123(parent, dataSourceInfo, StructuralProperty);
            var complexType = Property.Type.Definition as IEdmComplexType;
            // When the type's definition is not a complex type, the copy is returned with no
            // children.
            if (null == complexType)
            {
                Trap.trap();
                return ret;
            }
            // Each declared structural property becomes a child built by ODataPropertyNodeFactory,
            // with the new node as its parent.
            foreach (var eprop in complexType.DeclaredStructuralProperties())
                ret.children.Add(ODataPropertyNodeFactory(ret, dataSourceInfo, eprop));
            return ret;
        }

        public override void ToXml(XmlWriter xmlWriter)
        {
            Trap.trap();
        }
    }
}
