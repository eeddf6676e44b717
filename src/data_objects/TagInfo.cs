/*
 * Holds a tag's type name, its attribute definition and a string-to-string property map as an
 * editable copy of a tag. It can be filled from a BaseTag by copying its Java attribute map, from
 * a tag enum with no properties, or by copying another TagInfo. SetFromTag refills it from a tag
 * and returns the select value apart from the properties, and ToBaseTag builds a new tag through
 * BaseTag.factory from the properties plus that select value. GraphProps shows the properties
 * whose keys hold "graph" and a number as a list indexed by that number; each key has "{0}" where
 * the number was, and the setter writes such a list back.
 */
using net.obteren.tags;
using net.obteren.datasource;
using java.util;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace ElraNo.net.obteren.arrow.data_objects
{
    /// <summary>
    /// Tag properties. (This is only temporarily used when moving data between a tag and the UI.)
    /// </summary>
    public class TagInfo
    {
        private string tagType;
        private TagAttributes attrs;
        private Dictionary<string, string> props;
        /// <summary>
        /// Not anchored and case-insensitive, so it finds "graph" followed by digits anywhere in a
        /// key; the bracketed runs are optional, so group 1, the digits, is the only part that
        /// matters.
        /// </summary>
        static Regex regexGraph = new Regex(@"[.*-]*graph([0-9]+)[-.*]*", RegexOptions.IgnoreCase);

        public TagInfo(string tagType, TagAttributes attrs)
        {
            this.tagType = tagType;
            this.attrs = attrs;
            props = new Dictionary<string, string>();
        }

        public TagInfo(BaseTag tag)
        {
            this.tagType = DataSourceTags.EnumToType(tag.getXmlType());
            attrs = DataSourceTags.getTagAttr(DataSourceTags.tagAttrs, tag.getXmlType());
            props = new Dictionary<string, string>();
            var it = tag.getAttributes().entrySet().iterator();
            while (it.hasNext())
            {
                var ent = (Map.Entry)it.next();
                string key = (string)ent.getKey();
                string val = (string)ent.getValue();
                props.Add(key, val);
            }
        }

        public TagInfo(int tagEnum)
        {
            tagType = DataSourceTags.EnumToType(tagEnum);
            attrs = DataSourceTags.getTagAttr(DataSourceTags.tagAttrs, tagEnum);
            props = new Dictionary<string, string>();
        }

        public TagInfo(TagInfo src)
        {
            Copy(src);
        }

        public void Copy(TagInfo src)
        {
            this.tagType = src.tagType;
            this.attrs = src.attrs;
            // The dictionary is a new one, so edits here leave src unchanged, but attrs stays a
            // shared reference.
            props = new Dictionary<string, string>(src.props);
        }

        public string TagType { get { return tagType; } }

        public TagAttributes Attrs { get { return attrs; } }

        public Dictionary<string, string> Props { get { return props; } }

        public List<Dictionary<string, string>> GraphProps
        {
            get
            {
                var gprops = new List<Dictionary<string, string>>();
                foreach (var prop in props)
                {
                    var match = regexGraph.Match(prop.Key);
                    if (!match.Success)
                        continue;
                    // For example, the key "graph2-color" gives group 1 = "2", so x = 2.
                    var x = int.Parse(match.Groups[1].Value);
                    // Pads with empty dictionaries so the list index equals the graph number; if
                    // only graph2 keys exist, the list has three entries and the first two are
                    // empty.
                    while (gprops.Count <= x)
                        gprops.Add(new Dictionary<string, string>());
                    // Puts "{0}" where the digits were: "graph2-color" becomes "graph{0}-color".
                    // Keys such as "graph1" and "graph01" give the same template at the same
                    // index, and Add then throws.
                    var gkey = prop.Key.Substring(0, match.Groups[1].Index) + "{0}" + prop.Key.Substring(match.Groups[1].Index + match.Groups[1].Length);
                    gprops[x].Add(gkey, prop.Value);
                }
                return gprops;
            }

            set
            {
                // The matching keys go into a list before any removal, because removing from the
                // dictionary while enumerating it would break the enumeration.
                var keys = props.Select(prop => new {prop, match = regexGraph.Match(prop.Key)}).Where(a => a.match.Success).Select(a => a.prop.Key).ToList();
                foreach (var key in keys)
                    props.Remove(key);
                for (var x = 0; x < value.Count; x++)
                {
                    var gprops = value[x];
                    foreach (var prop in gprops)
                    {
                        // Puts the index back into the template: "graph{0}-color" with x = 2 gives
                        // "graph2-color". A key without "{0}" is written under the same name for
                        // every index, so the last one wins.
                        var key = string.Format(prop.Key, x);
                        props[key] = prop.Value;
                    }
                }
            }
        }

        /// <summary>
        /// This sets up to edit an existing tag.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="tagAttrs"></param>
        /// <returns>the select value (if the tag has one) else null</returns>
        public string SetFromTag(BaseTag tag, TagAttributes tagAttrs)
        {
            attrs = tagAttrs;
            tagType = DataSourceTags.EnumToType(tag.getXmlType());
            // The same dictionary instance is cleared and refilled, so a reference taken earlier
            // through Props sees the new contents.
            props.Clear();

            // Stays null unless an attribute key is one of the allowed select names.
            var ret = (string)null;
            Map map = tag.getAttributes();
            var it = map.entrySet().iterator();
            while (it.hasNext())
            {
                Map.Entry ent = (Map.Entry)it.next();
                string key = (string)ent.getKey();
                string val = (string)ent.getValue();

                // all select values go into the Select property.
                if (tagAttrs.getSelect() != null && tagAttrs.getSelect().getAllowed().Any(sel => sel == key))
                {
                    // The value goes to the caller instead of props; if several allowed select
                    // keys are present, the last one iterated wins.
                    ret = val;
                    continue;
                }
                props.Add(key, val);
            }
            return ret;
        }

        /// <summary>
        /// Get the tag for this property set.
        /// </summary>
        /// <param name="select">The tag select value or null.</param>
        /// <returns>The tag, or null.</returns>
        public BaseTag ToBaseTag(string select)
        {
            Map tattr = new Hashtable();
            // Null values are dropped, and so is style with the value "default".
            foreach (KeyValuePair<string, string> ent in props)
                if (ent.Value != null && (!ent.Key.Equals("style") || !ent.Value.Equals("default")))
                    tattr.put(ent.Key, ent.Value);
            // Only added when the tag type defines a select and the value is non-empty; it
            // overwrites any "select" key copied from props.
            if (this.attrs.getSelect() != null && !string.IsNullOrEmpty(select))
                tattr.put("select", select);
            int tagxml = DataSourceTags.TypeToEnum(this.tagType);
            return BaseTag.factory(tagxml, tattr, 0, true);
        }
    }
}
