/*
 * Builds the structural-property node for Microsoft.OData.Edm models. It classifies the property's
 * type as numeric, date, string or complex for callers. It builds the OData query text for the
 * property, and the shape of that text depends on whether the parent is an entity set, a
 * navigation or another property. A complex-typed property can be expanded into child nodes
 * through InstantiateComplexType. Every member reads the property through the virtual Property, so
 * the navigation subclass can swap in its navigation property and reuse this logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using Microsoft.OData.Edm;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
    public class ODataPropertyNode4 : ODataPropertyNodeBase
    {
        /// <summary>
        /// Internal, so outside this assembly nodes come from ODataPropertyNodeFactory, which
        /// checks the driver first.
        /// </summary>
        internal ODataPropertyNode4(BaseNode parent, IDataSourceInfo datasource, IEdmStructuralProperty property)
            : base(parent, datasource)
        {
            StructuralProperty = property;
        }

        internal ODataPropertyNode4(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
            : base(parent, datasource, tag, metaData)
        {
            Trap.trap();
        }

        /// <summary>
        /// Leaves StructuralProperty null. A subclass that uses this constructor has to override
        /// Property, or Text and the other members will fail on null.
        /// </summary>
        protected ODataPropertyNode4(BaseNode parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
        }

        /// <summary>
        /// Text, type checks, paths and Properties all go through this member, so overriding it
        /// changes all of them at once.
        /// </summary>
        public virtual IEdmProperty Property
        {
            get { return StructuralProperty; }
        }

        public virtual IEdmStructuralProperty StructuralProperty { get; private set; }

        public override string Text
        {
            get { return Property.Name; }
        }

        public override IEnumerable<BaseNode> Children
        {
            get { return children.ToArray(); }
        }

        public override bool IsComplexType
        {
            get { return Property.Type.IsComplex(); }
        }

        /// <summary>
        /// Strings are ruled out first. After that, only the primitive kinds listed in the switch
        /// count as numeric, so Int32 and Decimal give true while Boolean, Guid and DateTimeOffset
        /// give false.
        /// </summary>
        public virtual bool IsNumeric
        {
            get
            {
                //strings can be also numeric, they just need to be converted
                if (Property.Type.IsString()) return false;

                Trap.trap(Property.Type.IsByte());
                Trap.trap(Property.Type.IsDouble());
                Trap.trap(Property.Type.IsFloating());
                Trap.trap(Property.Type.IsInt16());
                Trap.trap(Property.Type.IsInt64());
                Trap.trap(Property.Type.IsSByte());
                Trap.trap(Property.Type.IsSingle());

                //use the kinds here so they are strongly typed (and hopefully we won't miss any)
                switch (Property.Type.PrimitiveKind())
                {
                        //these are the supported types from http://msdn.microsoft.com/en-us/library/dn789077.aspx
                        //         These values correspond to the edm type names described in the c-sdl
                        ///        Documentation: Edm.Binary, Edm.Boolean, etc.
                    case EdmPrimitiveTypeKind.Byte:
                    case EdmPrimitiveTypeKind.Decimal:
                    case EdmPrimitiveTypeKind.Double:
                    case EdmPrimitiveTypeKind.Int16:
                    case EdmPrimitiveTypeKind.Int32:
                    case EdmPrimitiveTypeKind.Int64:
                    case EdmPrimitiveTypeKind.SByte:
                    case EdmPrimitiveTypeKind.Single:
                        return true;
                }
                return false;
            }
        }

        public virtual bool IsDateTime
        {
            // Only Edm.Date and Edm.DateTimeOffset count, so TimeOfDay and Duration are not
            // treated as dates.
            get { return Property.Type.IsDate() || Property.Type.IsDateTimeOffset(); }
        }

        public virtual bool IsString
        {
            get { return Property.Type.IsString(); }
        }

        public override BaseNode ComplexType
        {
            // The node itself serves as the complex type, and InstantiateComplexType produces the
            // expanded form.
            get { return this; }
        }

        public override string SelectBase
        {
            get
            {
                // Under an entity set, the set's SelectBase gains a query: "Orders" with property
                // Name becomes "Orders?$select=Name".
                if (Parent is ODataEntitySetNodeBase)
                return string.Format("{0}?$select={1}", ((ODataBaseNode) Parent).SelectBase, Property.Name);
                if (Parent is ODataNavigationNode123 || Parent is ODataNavigationNode4)
                {
                    // Under a navigation, the name is appended to the parent's $select path, and
                    // anything after that value is cut off.
                    // "Orders?$expand=Customer&$select=Customer" with Name becomes
                    // "Orders?$expand=Customer&$select=Customer/Name".
                    var selBase = ((ODataBaseNode)Parent).SelectBase;
                    var indexSel = selBase.IndexOf("$select=");
                    if (-1 == indexSel)
                    {
                        Trap.trap();
                        return string.Format("{0}?$select={1}", selBase, Property.Name);
                    }
                    var indexAmp = selBase.IndexOf('&', indexSel);
                    if (-1 == indexAmp)
                        indexAmp = selBase.Length;
                    return string.Format("{0}/{1}", selBase.Substring(0, indexAmp), Property.Name);
                }
                // Under another property, which means inside a complex type, the name is joined
                // with a dot, for example "Orders?$select=Address.City". Any other kind of parent
                // throws ApplicationException.
                if (Parent is ODataPropertyNode123 || Parent is ODataPropertyNode4)
                return string.Format("{0}.{1}", ((ODataBaseNode)Parent).SelectBase, Property.Name);
                Trap.trap();
                throw new ApplicationException(string.Format("Unknown parent node type {0}", Parent));
            }
        }

        public override string SelectProperty
        {
            get
            {
                var parentBase = Parent as ODataBaseNode;
                if (null == parentBase)
                {
                    Trap.trap();
                    return Property.Name;
                }
                // When the parent has no path, the property name alone starts it. Otherwise the
                // names are joined with "/".
                if (string.IsNullOrEmpty(parentBase.SelectProperty))
                {
                    Trap.trap();
                    return Property.Name;
                }
                return parentBase.SelectProperty + "/" + Property.Name;
            }
        }

        public override string Select
        {
            get
            {
                // Adds $top=1 so the OData service returns at most one entity for this property's
                // query.
                return string.Format("{0}&$top=1", SelectBase);
            }
        }

        public override Dictionary<string, string> Properties
        {
            get
            {
                if (metaData != null)
                    return metaData.Properties;

                var ret = new Dictionary<string, string>();
                ret["Name"] = Property.Name;
                ret["Db Type"] = Property.Type.FullName();
                ret["Kind"] = Property.PropertyKind.ToString();
                if (!string.IsNullOrEmpty(Description))
                    ret["Description"] = Description;
                ret["Meta Type"] = "ODATA_PROPERTY";
                // Invariant culture keeps the stored text as "True" or "False" whatever the user's
                // locale.
                ret["Is Complex Type"] = IsComplexType.ToString(System.Globalization.CultureInfo.InvariantCulture);
                return ret;
            }
        }

        public override int ImageIndex
        {
            get { return IsComplexType ? 77 : 78; }
        }

        public override string TypeName
        {
            get
            {
                Trap.trap();
                return Property.Name;
            }
        }

        public override BaseNode InstantiateComplexType(BaseNode placeholderNode)
        {
            // The new node is built on this node's parent and then filled, and this node's
            // children stay unchanged. If the type is not a complex type, the copy is returned
            // with no children.
            var ret = new ODataPropertyNode4(parent, dataSourceInfo, StructuralProperty);
            var complexType = Property.Type.Definition as IEdmComplexType;
            if (null == complexType)
            {
                Trap.trap();
                return ret;
            }
            // DeclaredProperties lists only the properties declared on this complex type, not
            // those inherited from a base complex type.
            foreach (var eprop in complexType.DeclaredProperties)
            {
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
