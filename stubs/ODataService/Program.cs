// Stands in for an OData service (protocol v1-3 and v4) for the tests: it serves on http://127.0.0.1:<port>/ the
// $metadata document and the entity sets of the files it is given, and answers each request from them:
//   ODataService.exe <port> <metadata.xml> <data.json>
// data.json holds one array of entries per entity set ({"Customers":[{...},...],...}); navigation properties are
// nested in the entries. The protocol version comes from the metadata (edmx Version 4.0 is v4, else the
// DataServiceVersion). Query options: $filter (eq ne gt ge lt le, and or not, parentheses, startswith endswith
// contains substringof), $select, $expand, $orderby, $top, $skip, and /$count. It stops when its standard input closes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace ODataService
{
    /// <summary>
    /// Reads the metadata text and data once in Main and records the version and each set's
    /// navigation property names, all in shared static fields. One background thread then answers
    /// requests from those fields while the main thread waits on standard input. A request passes
    /// from Answer through Filter, OrderBy, $skip/$top and Shape to Send.
    /// </summary>
    public static class Program
    {
        private static string metadata;
        private static JObject data;
        private static int version;
        private static readonly Dictionary<string, HashSet<string>> navigation = new Dictionary<string, HashSet<string>>();

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: ODataService <port> <metadata.xml> <data.json>");
                return 2;
            }
            metadata = File.ReadAllText(args[1]);
            data = JObject.Parse(File.ReadAllText(args[2]));
            ReadMetadata(XDocument.Parse(metadata));

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            Console.WriteLine("listening v" + version);
            Console.Out.Flush();
            while (Console.In.ReadLine() != null)
            {
            }
            listener.Close();
            return 0;
        }

        /// <summary>The protocol version and each entity set's navigation properties.</summary>
        private static void ReadMetadata(XDocument doc)
        {
            XElement edmx = doc.Root;
            XElement services = edmx.Elements().First(e => e.Name.LocalName == "DataServices");
            XAttribute dsv = services.Attributes().FirstOrDefault(a => a.Name.LocalName == "DataServiceVersion");
            version = (string)edmx.Attribute("Version") == "4.0" ? 4 : dsv == null ? 3 : (int)double.Parse(dsv.Value, CultureInfo.InvariantCulture);
            var types = services.Descendants().Where(e => e.Name.LocalName == "EntityType")
                .ToDictionary(e => (string)e.Parent.Attribute("Namespace") + "." + (string)e.Attribute("Name"),
                    e => new HashSet<string>(e.Elements().Where(p => p.Name.LocalName == "NavigationProperty").Select(p => (string)p.Attribute("Name"))));
            foreach (XElement set in services.Descendants().Where(e => e.Name.LocalName == "EntitySet"))
            {
                HashSet<string> nav;
                navigation[(string)set.Attribute("Name")] = types.TryGetValue((string)set.Attribute("EntityType"), out nav) ? nav : new HashSet<string>();
            }
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(ctx);
                }
                catch (Exception e)
                {
                    // Any failure while answering gives status 400 with the bare message as plain
                    // text, where an OData service sends an error object in its response format
                    // and uses other statuses for other failures.
                    Send(ctx, 400, "text/plain", e.Message);
                }
            }
        }

        private static void Answer(HttpListenerContext ctx)
        {
            string root = "http://" + ctx.Request.Url.Authority + "/";
            string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.Trim('/'));
            if (path == "$metadata")
            {
                Send(ctx, 200, "application/xml", metadata);
                return;
            }
            if (path == "")
            {
                // The root gives the same object for every version and Accept header, with no
                // version header. An OData v1–3 service answering in verbose JSON lists the set
                // names under d.EntitySets instead.
                var sets = new JArray(navigation.Keys.Select(n => new JObject { ["name"] = n, ["url"] = n }));
                Send(ctx, 200, "application/json", new JObject { ["value"] = sets }.ToString());
                return;
            }
            bool count = path.EndsWith("/$count");
            string setName = count ? path.Substring(0, path.Length - 7) : path;
            // An entry addressed by key, such as Customers(1), gives 404 here, where an OData
            // service returns that single entry.
            if (!navigation.ContainsKey(setName) || !(data[setName] is JArray))
            {
                Send(ctx, 404, "text/plain", "No entity set " + setName);
                return;
            }

            // Query options not handled below, such as $format, $inlinecount or $count=true, are
            // ignored, where an OData service honours them.
            var query = ctx.Request.QueryString;
            IEnumerable<JObject> rows = ((JArray)data[setName]).Cast<JObject>();
            if (query["$filter"] != null)
            {
                var filter = new Filter(query["$filter"]);
                rows = rows.Where(filter.Matches).ToList();
            }
            if (count)
            {
                Send(ctx, 200, "text/plain", rows.Count().ToString(CultureInfo.InvariantCulture));
                return;
            }
            if (query["$orderby"] != null)
                rows = OrderBy(rows, query["$orderby"]);
            if (query["$skip"] != null)
                rows = rows.Skip(int.Parse(query["$skip"]));
            if (query["$top"] != null)
                rows = rows.Take(int.Parse(query["$top"]));

            var expand = new HashSet<string>((query["$expand"] ?? "").Split(',').Select(s => s.Trim().Split('/')[0]).Where(s => s.Length > 0));
            var select = (query["$select"] ?? "").Split(',').Select(s => s.Trim().Split('/')[0]).Where(s => s.Length > 0 && s != "*").ToList();
            var result = new JArray(rows.Select(row => Shape(row, setName, select, expand)));

            JObject answer;
            bool verbose = (ctx.Request.Headers["Accept"] ?? "").Contains("odata=verbose");
            if (version == 4)
                answer = new JObject { ["@odata.context"] = root + "$metadata#" + setName, ["value"] = result };
            else if (verbose)
                answer = new JObject { ["d"] = version == 1 ? (JToken)result : new JObject { ["results"] = result } };
            else
                answer = new JObject { ["odata.metadata"] = root + "$metadata#" + setName, ["value"] = result };
            ctx.Response.Headers[version == 4 ? "OData-Version" : "DataServiceVersion"] = version + ".0";
            Send(ctx, 200, "application/json", answer.ToString());
        }

        /// <summary>The entry with the selected properties only (all when none is selected), navigation properties only when expanded.</summary>
        private static JObject Shape(JObject row, string setName, List<string> select, HashSet<string> expand)
        {
            var ret = new JObject();
            foreach (JProperty prop in row.Properties())
            {
                bool nav = navigation[setName].Contains(prop.Name);
                // Entries get no per-entry metadata (__metadata in verbose JSON). Unexpanded
                // navigation properties are dropped rather than given as __deferred links.
                // Navigation properties nested inside an expanded entry are copied whole whatever
                // $expand names.
                if (nav ? expand.Contains(prop.Name) : select.Count == 0 || select.Contains(prop.Name))
                    ret.Add(prop.Name, prop.Value.DeepClone());
            }
            return ret;
        }

        private static IEnumerable<JObject> OrderBy(IEnumerable<JObject> rows, string orderby)
        {
            IOrderedEnumerable<JObject> ordered = null;
            foreach (string key in orderby.Split(','))
            {
                string[] parts = key.Trim().Split(' ');
                bool desc = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                Func<JObject, JToken> value = row => Filter.Value(row, parts[0]);
                var comparer = Comparer<JToken>.Create(Filter.Compare);
                ordered = ordered == null
                    ? (desc ? rows.OrderByDescending(value, comparer) : rows.OrderBy(value, comparer))
                    : (desc ? ordered.ThenByDescending(value, comparer) : ordered.ThenBy(value, comparer));
            }
            return ordered ?? rows;
        }

        private static void Send(HttpListenerContext ctx, int status, string contentType, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    /// <summary>A $filter expression, parsed once and evaluated for each entry.</summary>
    internal sealed class Filter
    {
        private static readonly Regex tokenRegex = new Regex(@"\s*('(?:[^']|'')*'|[A-Za-z_][\w./]*'(?:[^']|'')*'|-?\d+(\.\d+)?[mMdDfFlL]?|[A-Za-z_$][\w./]*|[(),])");
        private readonly List<string> tokens = new List<string>();
        private int pos;
        private readonly Func<JObject, bool> predicate;

        public Filter(string text)
        {
            int at = 0;
            foreach (Match m in tokenRegex.Matches(text))
            {
                if (m.Index != at)
                    throw new FormatException("Bad $filter near " + text.Substring(at));
                tokens.Add(m.Groups[1].Value);
                at = m.Index + m.Length;
            }
            if (text.Substring(at).Trim().Length > 0)
                throw new FormatException("Bad $filter near " + text.Substring(at));
            predicate = Or();
            if (pos != tokens.Count)
                throw new FormatException("Bad $filter near " + tokens[pos]);
        }

        public bool Matches(JObject row) => predicate(row);

        private string Peek => pos < tokens.Count ? tokens[pos] : null;

        private string Next()
        {
            if (pos >= tokens.Count)
                throw new FormatException("Unexpected end of $filter");
            return tokens[pos++];
        }

        private void Expect(string token)
        {
            if (Next() != token)
                throw new FormatException("Expected " + token + " in $filter");
        }

        private Func<JObject, bool> Or()
        {
            var left = And();
            while (Peek == "or")
            {
                pos++;
                var l = left;
                var r = And();
                left = row => l(row) || r(row);
            }
            return left;
        }

        private Func<JObject, bool> And()
        {
            var left = Unary();
            while (Peek == "and")
            {
                pos++;
                var l = left;
                var r = Unary();
                left = row => l(row) && r(row);
            }
            return left;
        }

        private Func<JObject, bool> Unary()
        {
            if (Peek == "not")
            {
                pos++;
                var inner = Unary();
                return row => !inner(row);
            }
            if (Peek == "(")
            {
                pos++;
                var inner = Or();
                Expect(")");
                return inner;
            }
            var left = Operand();
            if (Array.IndexOf(new[] { "eq", "ne", "gt", "ge", "lt", "le" }, Peek) < 0)
                return row => left(row).Type == JTokenType.Boolean && (bool)left(row);    // startswith(...) alone
            string op = Next();
            var right = Operand();
            switch (op)
            {
                case "eq": return row => Compare(left(row), right(row)) == 0;
                case "ne": return row => Compare(left(row), right(row)) != 0;
                case "gt": return row => Compare(left(row), right(row)) > 0;
                case "ge": return row => Compare(left(row), right(row)) >= 0;
                case "lt": return row => Compare(left(row), right(row)) < 0;
                case "le": return row => Compare(left(row), right(row)) <= 0;
            }
            throw new FormatException("Unknown operator " + op);
        }

        /// <summary>A literal, a property path or a function call.</summary>
        private Func<JObject, JToken> Operand()
        {
            string tok = Next();
            if (tok.EndsWith("'"))
            {
                string text = tok.Substring(tok.IndexOf('\'') + 1);
                JToken literal = new JValue(text.Substring(0, text.Length - 1).Replace("''", "'"));
                return row => literal;
            }
            if (char.IsDigit(tok[0]) || tok[0] == '-')
            {
                JToken number = new JValue(double.Parse(tok.TrimEnd('m', 'M', 'd', 'D', 'f', 'F', 'l', 'L'), CultureInfo.InvariantCulture));
                return row => number;
            }
            if (tok == "true" || tok == "false" || tok == "null")
            {
                JToken literal = tok == "null" ? JValue.CreateNull() : new JValue(tok == "true");
                return row => literal;
            }
            if (Peek == "(")
            {
                pos++;
                var args = new List<Func<JObject, JToken>> { Operand() };
                while (Peek == ",")
                {
                    pos++;
                    args.Add(Operand());
                }
                Expect(")");
                Func<JObject, int, string> s = (row, i) => (string)args[i](row) ?? "";
                switch (tok)
                {
                    case "startswith": return row => new JValue(s(row, 0).StartsWith(s(row, 1), StringComparison.Ordinal));
                    case "endswith": return row => new JValue(s(row, 0).EndsWith(s(row, 1), StringComparison.Ordinal));
                    case "contains": return row => new JValue(s(row, 0).Contains(s(row, 1)));
                    case "substringof": return row => new JValue(s(row, 1).Contains(s(row, 0)));
                    case "tolower": return row => new JValue(s(row, 0).ToLowerInvariant());
                    case "toupper": return row => new JValue(s(row, 0).ToUpperInvariant());
                    case "length": return row => new JValue((double)s(row, 0).Length);
                }
                throw new FormatException("Unknown function " + tok);
            }
            return row => Value(row, tok);
        }

        /// <summary>The value at a property path (Address/City) of an entry; null when absent.</summary>
        public static JToken Value(JObject row, string path)
        {
            JToken ret = row;
            foreach (string name in path.Split('/'))
                ret = ret is JObject ? ret[name] : null;
            return ret ?? JValue.CreateNull();
        }

        /// <summary>Numbers as numbers, booleans as booleans, anything else as text; null sorts first.</summary>
        public static int Compare(JToken a, JToken b)
        {
            bool aNull = a == null || a.Type == JTokenType.Null, bNull = b == null || b.Type == JTokenType.Null;
            if (aNull || bNull)
                return aNull == bNull ? 0 : aNull ? -1 : 1;
            bool aNum = a.Type == JTokenType.Integer || a.Type == JTokenType.Float, bNum = b.Type == JTokenType.Integer || b.Type == JTokenType.Float;
            if (aNum && bNum)
                return ((double)a).CompareTo((double)b);
            if (a.Type == JTokenType.Boolean && b.Type == JTokenType.Boolean)
                return ((bool)a).CompareTo((bool)b);
            return string.CompareOrdinal(Text(a), Text(b));
        }

        private static string Text(JToken t) => t.Type == JTokenType.Date ? ((DateTime)t).ToString("s", CultureInfo.InvariantCulture) : (string)t;
    }
}
