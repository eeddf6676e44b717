// Stand-in for the reporting engine's data-source runtime over JSON (what the nodes ask of a JSON data source), as this library calls it.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json.Linq;
using net.obteren.tags;
using ObterenInterfaces.net.obteren.datasource;

namespace net.obteren.datasource.json
{
    /// <summary>The metadata of a select, for the nodes of a JSON data source.</summary>
    public partial class JsonDataSource
    {
        /// <summary>One element for the tokens the tag's select gives, with the properties found in them; null if the select is empty.</summary>
        public override IList<MetaDataElement> getMetaData(BaseTag tag, int graph, DataSourceNode[] stack)
        {
            string select = tag is ChartTag ? tag.getAttribute(BaseTag.indexProperty("graph{0}-select", graph)) : tag.getNode();
            if (string.IsNullOrEmpty(select))
                return null;
            List<JToken> rows = selectRows(tag, select, stack).Cast<JToken>().Take(100).ToList();
            if (rows.Count == 0)
                return new List<MetaDataElement>();
            return new List<MetaDataElement> { Describe(tag.getAttribute("var") ?? select, select, rows, 0) };
        }

        private static MetaDataElement Describe(string name, string select, List<JToken> tokens, int depth)
        {
            var props = tokens.OfType<JObject>().SelectMany(o => o.Properties()).ToList();
            var meta = new MetaDataElement(name, select, select, null, props.Count == 0 ? TypeOf(tokens) : DbType.Object,
                MetaDataElement.NODE_TYPE.ELEMENT);
            if (depth < 4)
                foreach (var group in props.GroupBy(p => p.Name))
                    meta.Children.Add(Describe(group.Key, select + "." + group.Key, group.Select(p => p.Value).ToList(), depth + 1));
            return meta;
        }

        /// <summary>A token as an XML element named after its property (else row): an object's properties (an array's items, as item)
        /// are its children, a value its text.</summary>
        public static XPathNavigator Navigator(JToken token)
        {
            return Element((token.Parent as JProperty)?.Name ?? "row", token).CreateNavigator();
        }

        private static XElement Element(string name, JToken token)
        {
            return new XElement(XmlConvert.EncodeLocalName(name), token is JObject ? ((JObject)token).Properties().Select(p => Element(p.Name, p.Value))
                : token is JArray ? token.Children().Select(t => Element("item", t)) : (object)(token as JValue)?.Value);
        }

        private static DbType TypeOf(List<JToken> tokens)
        {
            var types = tokens.Select(t => t.Type).Where(t => t != JTokenType.Null).Distinct().ToList();
            if (types.Count != 1)
                return DbType.String;
            switch (types[0])
            {
                case JTokenType.Integer: return DbType.Int64;
                case JTokenType.Float: return DbType.Double;
                case JTokenType.Boolean: return DbType.Boolean;
                case JTokenType.Date: return DbType.DateTime;
                default: return DbType.String;
            }
        }
    }
}
