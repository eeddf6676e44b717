/*
 * Builds the entity-set node, whose children are property nodes held in properties. The set adds
 * its own name to the query pieces: SelectBase and Select give the resource segment, and
 * SelectProperty gives the slash-joined property path. Properties returns the loaded metadata when
 * it exists. Otherwise it builds a new name/description/type dictionary on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Kailua.net.obteren.utils;
using net.obteren.tags;
using ElraNo.net.obteren.arrow.datasource.nodes;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.datasource.odata
{
    public abstract class ODataEntitySetNodeBase : ODataBaseNode
    {
        protected readonly IList<ODataPropertyNodeBase> properties = new List<ODataPropertyNodeBase>();

        protected ODataEntitySetNodeBase(ODataEntityContainerNodeBase parent, IDataSourceInfo datasource)
            : base(parent, datasource)
        {
        }

        /// <summary>
        /// Declared with new, so this member hides any EntitySet the base class has, and code that
        /// holds the node as ODataBaseNode sees the base member instead.
        /// </summary>
        public new object EntitySet { get; protected set; }

        public override string Text
        {
            get { return text; }
        }

        public override string SelectProperty
        {
            get
            {
                var parentBase = Parent as ODataBaseNode;
                if (null == parentBase)
                {
                    Trap.trap();
                    return Text;
                }
                // An empty parent path means this set starts the path, so only its own name is
                // returned. For example, with "Svc" above it the result is "Svc/Orders".
                if (string.IsNullOrEmpty(parentBase.SelectProperty))
                    return Text;
                Trap.trap();
                return parentBase.SelectProperty + "/" + Text;
            }
        }

        public override string SelectBase
        {
            get
            {
                // The cast throws if the parent is not an ODataBaseNode. Only the length of the
                // parent's SelectBase is used, never its text. With a set named Orders, a
                // non-empty parent gives "/Orders" and an empty parent gives "Orders".
                var parentBase = ((ODataBaseNode) Parent).SelectBase;
                return (parentBase.Length > 0 ? "/" : "") + Text;
            }
        }

        public override string Select
        {
            get { return SelectBase; }
        }

        public override Dictionary<string, string> Properties
        {
            get {
                // Metadata loaded from a saved definition takes priority over anything computed,
                // and its dictionary is returned as is.
                if (metaData != null)
                    return metaData.Properties;

                var ret = new Dictionary<string, string>();
                ret["Name"] = Text;
                if (!string.IsNullOrEmpty(Description))
                    ret["Description"] = Description;
                ret["Meta Type"] = "ODATA_ENTITY_SET";
                return ret;
            }
        }

        public override int ImageIndex
        {
            get { return 75; }
        }

        public override IEnumerable<BaseNode> Children
        {
            get { return properties.ToArray(); }
        }

        public override void ToXml(System.Xml.XmlWriter xmlWriter)
        {
        }
    }
}
