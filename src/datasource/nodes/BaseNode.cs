/*
 * Defines the abstract node that every data source tree entry derives from. It holds the parent
 * link, the datasource, an optional tag and an optional metadata element, and leaves the text,
 * description, select text, image and XML output to subclasses. Visibility flows down the tree:
 * DisplayChildren pushes one flag to every descendant, and DisplayAutoComplete is masked by
 * Display. Properties falls back from the metadata dictionary to one built from the tag, while
 * HasChildren and Children let subclasses expose their subtree. MetaToBaseNode turns a metadata
 * element into the matching concrete node, and CompareTo orders nodes by their display text.
 */
using System.Collections.Generic;
using net.obteren.tags;
using System.Xml;
using ObterenInterfaces.net.obteren.datasource;
using System.Linq;
using ElraNo.net.obteren.arrow.datasource.ado;

namespace ElraNo.net.obteren.arrow.datasource.nodes
{
    /// <summary>
    /// Base class for all nodes in the Data Source tree control. 
    /// </summary>
    public abstract class BaseNode : System.IComparable
    {
        /// <summary>
        /// Static, so one limit is shared by every node of every datasource, and setting MaxNodes
        /// changes it for all trees at once; it defaults to 50000.
        /// </summary>
        private static int maxNodes = 50000;
        protected BaseNode parent = null;
        protected global::net.obteren.tags.BaseTag tag = null;
        protected MetaDataElement metaData = null;
        /// <summary>
        /// The datasource this node belongs to, returned unchanged by Datasource and carried over
        /// by both copy constructors.
        /// </summary>
        protected IDataSourceInfo dataSourceInfo;

        //True if this node or its children are displayed in the data source tree.
        protected bool display = true;
        //True if this node is autocompleted in the tag edit dialog.
        protected bool displayAutoComplete = true;

        /// <summary>
        /// Image list indices of the group icons (as laid out in StockImages).
        /// </summary>
        public enum ICON
        {
            Tables = 2,
            Views = 4,
            StoredProcedures = 6
        }

        /// <summary>
        /// Properties the Node can have.
        /// </summary>
        [System.Flags]
        public enum PROPS
        {
            /// <summary>
            /// Node can produce some or more datasets.
            /// </summary>
            DATASETS = 0x1
        }

        /// <summary>
        /// Basic common methods for all Node types.
        /// </summary>
        /// <param name="parent">Our parent node.</param>
        /// <param name="datasource">Datasource containing this node.</param>
        protected BaseNode(BaseNode parent, IDataSourceInfo datasource)
        {
            // Tag and metaData stay null with this constructor, so Properties returns an empty
            // dictionary unless a subclass sets one of them.
            this.parent = parent;
            this.dataSourceInfo = datasource;
        }

        /// <summary>
        /// Create a BaseNode from the given fields.
        /// </summary>
        /// <param name="parent">Our parent node.</param>
        /// <param name="datasource">Datasource containing this node.</param>
        /// <param name="tag">The tag that references this field.</param>
        /// <param name="metaData">field itself.</param>
        protected BaseNode(BaseNode parent, IDataSourceInfo datasource, BaseTag tag, MetaDataElement metaData)
        {
            this.parent = parent;
            this.tag = tag;
            this.metaData = metaData;
            this.dataSourceInfo = datasource;
        }

        /// <summary>
        /// Copy constructor - parent is the same.
        /// </summary>
        /// <param name="src"></param>
        protected BaseNode(BaseNode src)
        {
            // Copies display but not displayAutoComplete, so a copy always starts with
            // autocomplete enabled, whatever the source had.
            this.display = src.display;
            this.parent = src.parent;
            this.tag = src.tag;
            this.metaData = src.metaData;
            this.dataSourceInfo = src.dataSourceInfo;
        }

        /// <summary>
        /// Copy constructor - different parent.
        /// </summary>
        /// <param name="src"></param>
        protected BaseNode(BaseNode parent, BaseNode src)
        {
            // Same copying as the constructor above, except that the new node is attached under
            // the given parent instead of the source's parent.
            this.display = src.display;
            this.parent = parent;
            this.tag = src.tag;
            this.metaData = src.metaData;
            this.dataSourceInfo = src.dataSourceInfo;
        }

        /// <summary>
        /// Set limit on the number of Nodes we allow, so we don't spend all day on some bad db.
        /// </summary>
        public static int MaxNodes
        {
            get { return maxNodes; }
            set { maxNodes = value; }
        }

        /// <summary>
        /// Properties of this BaseNode.
        /// </summary>
        public virtual PROPS Props
        {
            // No flags by default; a subclass that can produce datasets overrides this to return
            // PROPS.DATASETS, and because PROPS is a flags enum an override may combine values
            // with |.
            get { return 0; }
        }

        /// <summary>
        /// Source of this node.
        /// </summary>
        public IDataSourceInfo Datasource
        {
            get { return dataSourceInfo; }
        }

        /// <summary>
        /// The text to display for this node in the data source tree.
        /// </summary>
        public abstract string Text
        {
            get;
        }

        /// <summary>
        /// This text describes this node and is suitable for an ToolTip.
        /// </summary>
        public abstract string Description
        {
            get;
        }

        /// <summary>
        /// Select statement to pass to database to get data (required by XLATE) - no prefix or postfix syntax.
        /// </summary>
        public abstract string Select
        {
            get;
        }

        /// <summary>
        /// Select statement to pass to database to get data (required by XLATE) - no prefix or postfix syntax.
        /// </summary>
        public virtual string VarSelect
        {
            get
            {
                // By default the variable select text is just the display text; subclasses
                // override it when the two differ.
                return Text;
            }
        }

        /// <summary>
        /// Index in the image list to display for this object.
        /// </summary>
        public abstract int ImageIndex
        {
            get;
        }

        /// <summary>
        /// Get or set true if this node or its children are displayed in the data source tree.
        /// </summary>
        public bool Display
        {
            get { return display; }
            set { display = value; }
        }

        /// <summary>
        /// True if this node is autocompleted in the tag edit dialog.
        /// </summary>
        public virtual bool DisplayAutoComplete
        {
            // Hidden nodes are never autocompleted: the result is false whenever display is false,
            // even if the autocomplete flag is true. The setter changes only the autocomplete
            // flag, so after Display goes false and then true again, the earlier autocomplete
            // choice comes back.
            get { return this.displayAutoComplete && this.display; }
            set { this.displayAutoComplete = value; }
        }

        /// <summary>
        /// XML representation of this Node.
        /// </summary>
        /// <param name="xmlWriter">Resulting XML document.</param>
        public abstract void ToXml(XmlWriter xmlWriter);

        /// <summary>
        /// Get our parent.
        /// </summary>
        public BaseNode Parent
        {
            get { return this.parent; }
        }

        /// <summary>
        /// Get the tag referencing this object.
        /// </summary>
        public global::net.obteren.tags.BaseTag Tag
        {
            get { return this.tag; }
        }

        /// <summary>
        /// Get the properties of the backing data (ie, db Name, Description, type, etc.).
        /// </summary>
        public virtual Dictionary<string, string> Properties
        {
            get
            {
                // Metadata wins when present: its own Properties dictionary is returned as is, and
                // the tag-based keys below are not added.
                if (metaData != null)
                    return metaData.Properties;
                else
                {
                    Dictionary<string, string> lst = new Dictionary<string, string>();
                    // With neither metadata nor a tag, the result is an empty dictionary, created
                    // anew on each call.
                    if (tag == null)
                        return lst;
                    // For example, a node with only a tag yields exactly three entries: Name from
                    // Text, Description from Description, and Tag from tag.safeToText().
                    lst["Name"] = Text;
                    lst["Description"] = Description;
                    lst["Tag"] = tag.safeToText();
                    return lst;
                }
            }
        }
        /// <summary>
        /// Get the properties of the backing data (ie, db Name, Description, type, etc.).
        /// </summary>
        public MetaDataElement MetaData
        {
            get { return this.metaData; }
        }

        /// <summary>
        /// True if this type also has children.
        /// </summary>
        public bool HasChildren
        {
            get {
                // if this type is a complex type then it has children
                if (IsComplexType)
                    return true;

                // Any() stops after the first element, so Children is not enumerated in full just
                // to answer this.
                return Children.Any();
            }
        }

        /// <summary>
        /// True if this type it a complex type (ie, a class rather than an elementary type like an int, string).
        /// </summary>
        public virtual bool IsComplexType
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the complex type if IsComplexType is true, or null.
        /// </summary>
        public virtual BaseNode ComplexType
        {
            get { return null; }
        }

        #region ReportDisplayType enum

        /// <summary>
        /// The different ways a field can be laid out in a report.
        /// </summary>
        public enum ReportDisplayType
        {
            /// <summary>
            /// Column header (on same line) with rows below.
            /// </summary>
            TABULAR,

            /// <summary>
            /// Single values, and sometimes a <c>key:value</c> pair on a line.
            /// </summary>
            SINGLE_VALUE,

            /// <summary>
            /// No report output. Used for data that only should appear in the query.
            /// </summary>
            NONE
        }
        #endregion ReportDisplayType enum

        /// <summary>
        /// How this node is laid out in a report.
        /// </summary>
        public virtual ReportDisplayType DisplayType
        {
            get { return ReportDisplayType.TABULAR; }
        }

        /// <summary>
        /// All child nodes.
        /// </summary>
        public virtual IEnumerable<BaseNode> Children
        {
            // The default is an empty array, so leaf nodes report no children and DisplayChildren
            // does nothing for them.
            get { return new BaseNode[0]; }
        }

        /// <summary>
        /// Set display for all children.
        /// </summary>
        /// <param name="showIt">True to show, false to hide.</param>
        public virtual void DisplayChildren(bool showIt)
        {
            // Works depth-first: each child gets the flag and then passes it on to its own
            // children, so every node in the subtree below ends up with the same value. This
            // node's own Display is left unchanged.
            foreach (BaseNode elem in this.Children)
            {
                elem.Display = showIt;
                elem.DisplayChildren(showIt);
            }
        }

        /// <summary>
        /// Returns a new BaseNode - the concrette class is determined by the elem with a null mapping back to tag.
        /// </summary>
        /// <param name="parent">Our parent node.</param>
        /// <param name="datasource">Datasource containing this node.</param>
        /// <param name="elem">Field node we are based on.</param>
        /// <param name="tag">Tag that maps to this node, or null.</param>
        /// <returns>New BaseNode object.</returns>
        protected static BaseNode MetaToBaseNode(BaseNode parent, IDataSourceInfo datasource, MetaDataElement elem, BaseTag tag)
        {
            // Each metadata type maps to one concrete node class, built with the same parent,
            // datasource, tag and element, so the new node reports the metadata's Properties.
            switch (elem.MetaType)
            {
                case MetaDataElement.NODE_TYPE.ELEMENT:
                    return new arrow.datasource.xml.ElementNode(parent, datasource, tag, elem);
                case MetaDataElement.NODE_TYPE.ATTRIBUTE:
                    return new arrow.datasource.xml.XmlAttributeNode(parent, datasource, tag, elem);
                case MetaDataElement.NODE_TYPE.TABLES:
                    Kailua.net.obteren.utils.Trap.trap();
                    return new BaseTablesNode(parent, datasource, tag, elem);
                case MetaDataElement.NODE_TYPE.TABLE:
                    Kailua.net.obteren.utils.Trap.trap();
                    return new TableNode(parent, datasource, tag, elem);
                case MetaDataElement.NODE_TYPE.COLUMN:
                    return new ColumnNode(parent, datasource, tag, elem);
                default:
                    Kailua.net.obteren.utils.Trap.trap();
                    // An unknown type does not throw; it yields an ErrorNode whose exception
                    // message names the MetaType, so building the tree can continue.
                    return new ErrorNode(parent, datasource, new System.ApplicationException("Unknown meta data type " + elem.MetaType));
            }
        }

        /// <summary>
        /// Orders nodes by Text using string.CompareTo, which is culture-sensitive. Any object that
        /// is not a BaseNode, including null, compares as equal and returns 0.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            BaseNode node = obj as BaseNode;
            if (node == null)
                return 0;
            return this.Text.CompareTo(node.Text);
        }
    }
}
