// Stand-in for the reporting engine's template tags, as this library calls them.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using java.util;
using net.obteren.document;

namespace net.obteren.tags
{
    /// <summary>The attributes a kind of tag has: its select attributes, whether it reads a data source, its color.</summary>
    public partial class TagAttributes
    {
        private readonly SelectAttributes select;
        private readonly bool useDatasource;
        private readonly RgbColor color;

        public TagAttributes(string[] selects, bool useDatasource, RgbColor color)
        {
            select = selects == null || selects.Length == 0 ? null : new SelectAttributes(selects);
            this.useDatasource = useDatasource;
            this.color = color ?? RgbColor.black;
        }

        /// <summary>The attributes that hold the tag's select; null if the tag has none.</summary>
        public SelectAttributes getSelect() { return select; }

        /// <summary>True if the tag reads a data source.</summary>
        public bool isUseDatasource() { return useDatasource; }

        /// <summary>The color the tag is shown in.</summary>
        public RgbColor getColor() { return color; }

        /// <summary>The names of the attributes that are a tag's select.</summary>
        public partial class SelectAttributes
        {
            private readonly string[] allowed;
            public SelectAttributes(string[] allowed) { this.allowed = allowed; }
            public string[] getAllowed() { return allowed; }
        }
    }

    /// <summary>The kinds of tags: type number, name and attributes.</summary>
    public static partial class DataSourceTags
    {
        private static readonly Dictionary<int, string> names = new Dictionary<int, string>
        {
            { 1, "else" }, { 2, "endForEach" }, { 3, "endIf" }, { 4, "endLink" }, { 6, "forEach" }, { 8, "if" },
            { 9, "import" }, { 10, "link" }, { 11, "query" }, { 12, "out" }, { 14, "set" }, { 15, "chart" },
            { 21, "switch" }, { 22, "endSwitch" }, { 23, "case" }, { 24, "drillDown" }, { 25, "endDrillDown" }
        };

        /// <summary>The attributes of each kind of tag, by type number.</summary>
        public static readonly Dictionary<int, TagAttributes> tagAttrs = new Dictionary<int, TagAttributes>
        {
            { 1, new TagAttributes(null, false, RgbColor.black) },
            { 2, new TagAttributes(null, false, RgbColor.black) },
            { 3, new TagAttributes(null, false, RgbColor.black) },
            { 4, new TagAttributes(null, false, RgbColor.black) },
            { 6, new TagAttributes(new[] { "select" }, true, new RgbColor(0x00, 0x80, 0x00)) },
            { 8, new TagAttributes(new[] { "select" }, true, new RgbColor(0x80, 0x00, 0x80)) },
            { 9, new TagAttributes(new[] { "select" }, true, new RgbColor(0x80, 0x40, 0x00)) },
            { 10, new TagAttributes(new[] { "url" }, true, new RgbColor(0x00, 0x00, 0xC0)) },
            { 11, new TagAttributes(new[] { "select" }, true, new RgbColor(0x00, 0x80, 0x80)) },
            { 12, new TagAttributes(new[] { "select" }, true, new RgbColor(0x00, 0x00, 0xFF)) },
            { 14, new TagAttributes(new[] { "select", "value" }, true, new RgbColor(0x80, 0x80, 0x00)) },
            { 15, new TagAttributes(new[] { "select" }, true, new RgbColor(0xC0, 0x00, 0x00)) },
            { 21, new TagAttributes(new[] { "select" }, true, new RgbColor(0x80, 0x00, 0x80)) },
            { 22, new TagAttributes(null, false, RgbColor.black) },
            { 23, new TagAttributes(new[] { "value" }, false, new RgbColor(0x80, 0x00, 0x80)) },
            { 24, new TagAttributes(new[] { "select" }, true, new RgbColor(0x00, 0x00, 0xC0)) },
            { 25, new TagAttributes(null, false, RgbColor.black) }
        };

        /// <summary>The attributes of the kind of tag; plain (no select, no data source) if unknown.</summary>
        public static TagAttributes getTagAttr(Dictionary<int, TagAttributes> attrs, int xmlType)
        {
            TagAttributes ret;
            return attrs.TryGetValue(xmlType, out ret) ? ret : new TagAttributes(null, false, RgbColor.black);
        }

        /// <summary>The tag name (as written after "wr:") of a type number; null if unknown.</summary>
        public static string TypeName(int xmlType)
        {
            string name;
            return names.TryGetValue(xmlType, out name) ? name : null;
        }

        /// <summary>The type number of a tag name; -1 if unknown.</summary>
        public static int NameToType(string name)
        {
            foreach (KeyValuePair<int, string> pair in names)
                if (string.Equals(pair.Value, name, StringComparison.OrdinalIgnoreCase))
                    return pair.Key;
            if (name != null && name.StartsWith("/"))
                return NameToType("end" + name.Substring(1));
            return -1;
        }

        /// <summary>The class name of the tag of a type number (as BaseTag.GetType().Name gives it).</summary>
        public static string EnumToType(int xmlType)
        {
            return BaseTag.factory(xmlType, new HashMap(), 0, true).GetType().Name;
        }

        /// <summary>The type number of a tag class name; -1 if unknown.</summary>
        public static int TypeToEnum(string type)
        {
            foreach (int xmlType in names.Keys)
                if (EnumToType(xmlType) == type)
                    return xmlType;
            return -1;
        }
    }

    /// <summary>A tag in a report template: its type and its attributes.</summary>
    public partial class BaseTag
    {
        private static readonly Regex tagRegex = new Regex(@"^\s*<\s*wr:\s*(/?[A-Za-z]+)(.*?)/?\s*>\s*$", RegexOptions.Singleline);
        private static readonly Regex attrRegex = new Regex(@"([A-Za-z_][\w.:-]*)\s*=\s*(?:""([^""]*)""|'([^']*)')", RegexOptions.Singleline);

        protected readonly int xmlType;
        protected Map attributes;
        private object data;

        public BaseTag(int xmlType, Map attributes)
        {
            this.xmlType = xmlType;
            this.attributes = attributes ?? new HashMap();
        }

        /// <summary>Copy constructor.</summary>
        public BaseTag(BaseTag src) : this(src.xmlType, new HashMap(src.attributes))
        {
            data = src.data;
        }

        /// <summary>Create the tag of a type with these attributes.</summary>
        public static BaseTag factory(int xmlType, Map attributes, int offset, bool lenient)
        {
            switch (xmlType)
            {
                case 2: return new EndForEachTag(attributes);
                case 6: return new ForEachTag(attributes);
                case 8: return new IfTag(attributes);
                case 9: return new ImportTag(attributes);
                case 10: return new LinkTag(attributes);
                case 11: return new QueryTag(attributes);
                case 12: return new OutTag(attributes);
                case 14: return new SetTag(attributes);
                case 15: return new ChartTag(attributes);
                case 21: return new SwitchTag(attributes);
                case 22: return new EndSwitchTag(attributes);
                case 23: return new CaseTag(attributes);
                case 24: return new DrillDownTag(attributes);
                case 1: return new ElseTag(attributes);
                case 3: return new EndIfTag(attributes);
                case 4: return new EndLinkTag(attributes);
                case 25: return new EndDrillDownTag(attributes);
                default:
                    if (DataSourceTags.TypeName(xmlType) == null && !lenient)
                        throw new ArgumentException("Unknown tag type " + xmlType);
                    return new BaseTag(xmlType, attributes);
            }
        }

        /// <summary>Parse a tag from its text (&lt;wr:out select='...'/&gt;).</summary>
        public static BaseTag factory(string text, int offset, bool lenient)
        {
            return factory(text, offset, lenient, false);
        }

        /// <summary>Parse a tag from its text; null if the text is no tag and lenient.</summary>
        public static BaseTag factory(string text, int offset, bool lenient, bool strict)
        {
            Match match = text == null ? Match.Empty : tagRegex.Match(text.Substring(Math.Min(offset, text.Length)));
            int xmlType = match.Success ? DataSourceTags.NameToType(match.Groups[1].Value) : -1;
            if (xmlType == -1)
            {
                if (lenient)
                    return null;
                throw new ArgumentException("Not a tag: " + text);
            }
            Map attrs = new HashMap();
            foreach (Match attr in attrRegex.Matches(match.Groups[2].Value))
                attrs.put(attr.Groups[1].Value,
                    Unescape(attr.Groups[2].Success ? attr.Groups[2].Value : attr.Groups[3].Value));
            return factory(xmlType, attrs, 0, lenient);
        }

        /// <summary>The name of an indexed attribute ("graph{0}-select", 2 gives "graph2-select").</summary>
        public static string indexProperty(string format, int index)
        {
            return string.Format(format, index);
        }

        /// <summary>The tag's type number.</summary>
        public int getXmlType() { return xmlType; }

        /// <summary>All attributes (name to value); changes to the map change the tag.</summary>
        public Map getAttributes() { return attributes; }

        /// <summary>The attribute's value; null if the tag does not have it.</summary>
        public string getAttribute(string name) { return (string)attributes.get(name); }

        public bool containsAttribute(string name) { return attributes.containsKey(name); }

        public void setAttribute(string name, string value) { attributes.put(name, value); }

        /// <summary>The select of the tag; empty if it has none.</summary>
        public string getNode()
        {
            TagAttributes.SelectAttributes select = DataSourceTags.getTagAttr(DataSourceTags.tagAttrs, xmlType).getSelect();
            if (select != null)
                foreach (string name in select.getAllowed())
                    if (containsAttribute(name))
                        return getAttribute(name) ?? "";
            return getAttribute("select") ?? "";
        }

        /// <summary>Set the select of the tag.</summary>
        public void setNode(string node)
        {
            TagAttributes.SelectAttributes select = DataSourceTags.getTagAttr(DataSourceTags.tagAttrs, xmlType).getSelect();
            attributes.put(select == null ? "select" : select.getAllowed()[0], node);
        }

        /// <summary>The name of the data source the tag reads; null for the default one.</summary>
        public string getDatasource() { return getAttribute("datasource"); }

        /// <summary>Data attached to the tag (such as the exception that parsing it gave).</summary>
        public object getData() { return data; }

        public void setData(object value) { data = value; }

        /// <summary>A copy of the tag whose indexed attributes of index from are renamed to index to.</summary>
        public BaseTag duplicate(int from, int to)
        {
            Map attrs = new HashMap();
            string fromText = from.ToString(), toText = to.ToString();
            for (Iterator it = attributes.entrySet().iterator(); it.hasNext();)
            {
                Map.Entry entry = (Map.Entry)it.next();
                string key = (string)entry.getKey();
                attrs.put(Regex.Replace(key, "([A-Za-z])" + fromText + "([-.])", "${1}" + toText + "${2}"), entry.getValue());
            }
            BaseTag ret = factory(xmlType, attrs, 0, true);
            ret.data = data;
            return ret;
        }

        /// <summary>The text of the tag as written in a template.</summary>
        public virtual string toText()
        {
            StringBuilder buf = new StringBuilder("<wr:").Append(DataSourceTags.TypeName(xmlType) ?? "tag");
            for (Iterator it = attributes.entrySet().iterator(); it.hasNext();)
            {
                Map.Entry entry = (Map.Entry)it.next();
                buf.Append(' ').Append(entry.getKey()).Append("='").Append(Escape(Convert.ToString(entry.getValue()))).Append('\'');
            }
            return buf.Append("/>").ToString();
        }

        /// <summary>The text of the tag; never throws.</summary>
        public string safeToText()
        {
            try
            {
                return toText();
            }
            catch (Exception)
            {
                return "<wr:" + DataSourceTags.TypeName(xmlType) + "/>";
            }
        }

        /// <summary>
        /// The short text shown for the tag in a document: 0 the tag text, 1 the select,
        /// 2 the var or (else) the last part of the select.
        /// </summary>
        public string toDisplay(int displayMode)
        {
            string node = getNode();
            switch (displayMode)
            {
                case 0:
                    return toText();
                case 1:
                    return node.Length > 0 ? node : DataSourceTags.TypeName(xmlType);
                default:
                    string var = getAttribute("var");
                    if (!string.IsNullOrEmpty(var))
                        return var;
                    if (node.StartsWith("${") && node.EndsWith("}"))
                        node = node.Substring(2, node.Length - 3);
                    if (node.Length == 0)
                        return DataSourceTags.TypeName(xmlType);
                    int pos = Math.Max(node.LastIndexOf('/'), node.LastIndexOf('.'));
                    return pos >= 0 && pos < node.Length - 1 ? node.Substring(pos + 1) : node;
            }
        }

        public override string ToString() { return safeToText(); }

        private static string Escape(string value)
        {
            return (value ?? "").Replace("&", "&amp;").Replace("'", "&apos;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        private static string Unescape(string value)
        {
            return value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }
    }

    public partial class ForEachTag : BaseTag
    {
        public ForEachTag(Map attributes) : base(6, attributes) { }
        public ForEachTag(ForEachTag src) : base(src) { }
        public ForEachTag(Map attributes, bool strict, int offset, bool lenient) : base(6, attributes) { }
    }

    public partial class EndForEachTag : BaseTag
    {
        public EndForEachTag(Map attributes) : base(2, attributes) { }
    }

    public partial class OutTag : BaseTag
    {
        public OutTag(Map attributes) : base(12, attributes) { }
        public OutTag(Map attributes, bool strict, bool lenient) : base(12, attributes) { }

        /// <summary>The value formatted by the tag's format/pattern attributes.</summary>
        public global::net.obteren.util.DataFormatter.Display formatText(object value, object context, Locale locale, bool html, bool rtl)
        {
            return global::net.obteren.util.DataFormatter.format(value, getAttribute("format"), getAttribute("pattern"),
                CultureOf(locale));
        }

        private static System.Globalization.CultureInfo CultureOf(Locale locale)
        {
            try
            {
                return locale == null ? System.Globalization.CultureInfo.CurrentCulture
                    : System.Globalization.CultureInfo.GetCultureInfo(locale.ToString().Replace('_', '-'));
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                return System.Globalization.CultureInfo.CurrentCulture;
            }
        }
    }

    public partial class SetTag : BaseTag
    {
        public SetTag(Map attributes) : base(14, attributes) { }
        public SetTag(Map attributes, bool strict, bool lenient) : base(14, attributes) { }
    }

    public partial class QueryTag : BaseTag
    {
        public QueryTag(Map attributes) : base(11, attributes) { }
    }

    public partial class ChartTag : BaseTag
    {
        public ChartTag(Map attributes) : base(15, attributes) { }
        public ChartTag(ChartTag src) : base(src) { }
    }

    public partial class IfTag : BaseTag
    {
        public IfTag(Map attributes) : base(8, attributes) { }
    }

    public partial class SwitchTag : BaseTag
    {
        public SwitchTag(Map attributes) : base(21, attributes) { }
    }

    public partial class EndSwitchTag : BaseTag
    {
        public EndSwitchTag(Map attributes) : base(22, attributes) { }
    }

    public partial class CaseTag : BaseTag
    {
        public CaseTag(Map attributes) : base(23, attributes) { }
    }

    public partial class ImportTag : BaseTag
    {
        public ImportTag(Map attributes) : base(9, attributes) { }
    }

    public partial class LinkTag : BaseTag
    {
        public LinkTag(Map attributes) : base(10, attributes) { }
    }

    public partial class DrillDownTag : BaseTag
    {
        public DrillDownTag(Map attributes) : base(24, attributes) { }
    }

    public partial class ElseTag : BaseTag
    {
        public ElseTag(Map attributes) : base(1, attributes) { }
    }

    public partial class EndIfTag : BaseTag
    {
        public EndIfTag(Map attributes) : base(3, attributes) { }
    }

    public partial class EndLinkTag : BaseTag
    {
        public EndLinkTag(Map attributes) : base(4, attributes) { }
    }

    public partial class EndDrillDownTag : BaseTag
    {
        public EndDrillDownTag(Map attributes) : base(25, attributes) { }
    }
}

namespace net.obteren.document
{
    /// <summary>A color as red, green and blue.</summary>
    public partial class RgbColor
    {
        public static readonly RgbColor black = new RgbColor(0, 0, 0);

        private readonly int red, green, blue;

        public RgbColor(int red, int green, int blue)
        {
            this.red = red;
            this.green = green;
            this.blue = blue;
        }

        /// <summary>The color as hex RRGGBB.</summary>
        public string getValue() { return string.Format("{0:X2}{1:X2}{2:X2}", red, green, blue); }

        public bool equals(object obj)
        {
            RgbColor other = obj as RgbColor;
            return other != null && other.red == red && other.green == green && other.blue == blue;
        }
    }
}

namespace net.obteren.util
{
    /// <summary>Formats values for output.</summary>
    public static partial class DataFormatter
    {
        /// <summary>A formatted value.</summary>
        public partial class Display
        {
            private readonly string text;
            public Display(string text) { this.text = text; }
            public string getText() { return text; }
        }

        /// <summary>Format a value with a .NET format pattern (or as is).</summary>
        public static Display format(object value, string type, string pattern, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return new Display("");
            IFormattable formattable = value as IFormattable;
            if (formattable != null && !string.IsNullOrEmpty(pattern))
                return new Display(formattable.ToString(pattern, culture));
            return new Display(Convert.ToString(value, culture));
        }
    }
}
