// Stand-in for the reporting engine's MongoDB driver layer, as this library calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using net.obteren.tags;

namespace ObterenReportsDrivers.net.obteren.datasource.mongodb
{
    /// <summary>Splits a shell-style query such as db.orders.find({$query:{a:1}, $orderby:{b:-1}}, {a:1, b:1}).sort({c:1}).</summary>
    public static partial class MongoParser
    {
        /// <summary>A field to sort on and its direction (1 ascending, -1 descending).</summary>
        public partial class orderbyPair
        {
            /// <summary>
            /// Parses a MongoDB shell-style query by scanning its brackets and quotes. MongoParser
            /// pulls out the collection, the function, the filter, the projection and the sort.
            /// MongoDBDataSource runs the query through the legacy MongoDB driver with any
            /// .limit(n), or a limit of 1 for findOne, and returns the matched documents as report
            /// rows. The server connection opens the first time Database is read, and Close drops
            /// it.
            /// </summary>
            public string field;
            public int order;

            public orderbyPair(string field, int order)
            {
                this.field = field;
                this.order = order;
            }
        }

        /// <summary>The collection the query reads, "orders" in db.orders.find().</summary>
        public static string getCollectionName(string query)
        {
            string q = (query ?? "").Trim();
            if (q.StartsWith("db.getCollection(", StringComparison.OrdinalIgnoreCase))
            {
                int close = q.IndexOf(')');
                return close < 0 ? "" : q.Substring(17, close - 17).Trim().Trim('"', '\'');
            }
            int dot = FunctionDot(q);
            return q.StartsWith("db.") && dot > 3 ? q.Substring(3, dot - 3) : "";
        }

        /// <summary>The function called on the collection, "find" in db.orders.find().</summary>
        public static string getFunctionName(string query)
        {
            string q = (query ?? "").Trim();
            int dot = FunctionDot(q);
            int open = q.IndexOf('(', dot + 1);
            return dot < 0 || open < 0 ? "" : q.Substring(dot + 1, open - dot - 1).Trim();
        }

        /// <summary>The text between the parentheses of the collection's function.</summary>
        public static string getFunctionParameters(string query)
        {
            string q = (query ?? "").Trim();
            int dot = FunctionDot(q);
            int open = q.IndexOf('(', dot + 1);
            if (dot < 0 || open < 0)
                return "";
            int close = MatchingClose(q, open);
            return close < 0 ? q.Substring(open + 1) : q.Substring(open + 1, close - open - 1);
        }

        /// <summary>The fields the projection (second parameter) includes.</summary>
        public static string[] getIncludedFields(string parameters)
        {
            List<string> parts = SplitTopLevel(parameters ?? "");
            List<string> fields = new List<string>();
            BsonDocument projection = parts.Count > 1 ? ToDocument(parts[1]) : null;
            if (projection != null)
                foreach (BsonElement elem in projection)
                    if (!(elem.Value.IsNumeric && elem.Value.ToDouble() == 0) && !(elem.Value.IsBoolean && !elem.Value.AsBoolean))
                        fields.Add(elem.Name);
            return fields.ToArray();
        }

        /// <summary>The sort order, from $orderby in the first parameter and from a .sort({...}) that follows.</summary>
        public static List<orderbyPair> getOrderBy(string query)
        {
            List<orderbyPair> ret = new List<orderbyPair>();
            List<string> parts = SplitTopLevel(getFunctionParameters(query));
            BsonDocument first = parts.Count > 0 ? ToDocument(parts[0]) : null;
            if (first != null && first.Contains("$orderby") && first["$orderby"].IsBsonDocument)
                AddOrder(ret, first["$orderby"].AsBsonDocument);

            string q = query ?? "";
            int sort = q.IndexOf(".sort(", StringComparison.Ordinal);
            if (sort >= 0)
            {
                int open = sort + 5;
                int close = MatchingClose(q, open);
                BsonDocument doc = ToDocument(close < 0 ? q.Substring(open + 1) : q.Substring(open + 1, close - open - 1));
                if (doc != null)
                    AddOrder(ret, doc);
            }
            return ret;
        }

        private static void AddOrder(List<orderbyPair> list, BsonDocument doc)
        {
            foreach (BsonElement elem in doc)
                list.Add(new orderbyPair(elem.Name, elem.Value.IsNumeric && elem.Value.ToDouble() < 0 ? -1 : 1));
        }

        // the dot before the collection's function: the last dot before the first '(' (or after getCollection(...)).
        private static int FunctionDot(string q)
        {
            if (q.StartsWith("db.getCollection(", StringComparison.OrdinalIgnoreCase))
            {
                int close = q.IndexOf(')');
                return close < 0 ? -1 : q.IndexOf('.', close);
            }
            int open = q.IndexOf('(');
            return open < 0 ? q.LastIndexOf('.') : q.LastIndexOf('.', open);
        }

        private static int MatchingClose(string text, int open)
        {
            int depth = 0;
            char quote = '\0';
            for (int i = open; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == '\\')
                        i++;
                    else if (c == quote)
                        quote = '\0';
                }
                else if (c == '"' || c == '\'')
                    quote = c;
                else if (c == '(' || c == '{' || c == '[')
                    depth++;
                else if ((c == ')' || c == '}' || c == ']') && --depth == 0)
                    return i;
            }
            return -1;
        }

        internal static List<string> SplitTopLevel(string text)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '"' || c == '\'')
                    quote = c;
                else if (c == '{' || c == '[' || c == '(')
                    depth++;
                else if (c == '}' || c == ']' || c == ')')
                    depth--;
                else if (c == ',' && depth == 0)
                {
                    parts.Add(part.ToString().Trim());
                    part.Clear();
                    continue;
                }
                part.Append(c);
            }
            if (part.ToString().Trim().Length > 0)
                parts.Add(part.ToString().Trim());
            return parts;
        }

        internal static BsonDocument ToDocument(string json)
        {
            try
            {
                return string.IsNullOrWhiteSpace(json) ? null : BsonSerializer.Deserialize<BsonDocument>(json);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>The engine's MongoDB data source: the database of a mongodb:// connection string.</summary>
    public partial class MongoDBDataSource : global::net.obteren.datasource.DataSourceProvider
    {
        private MongoServer server;

        public MongoDBDataSource(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }

        /// <summary>The database the connection string names, connected on first use.</summary>
        public MongoDatabase Database
        {
            get
            {
                if (server == null)
                    server = new MongoClient(ConnectionString).GetServer();
                return server.GetDatabase(MongoUrl.Create(ConnectionString).DatabaseName);
            }
        }

        /// <summary>The documents a db.collection.find(query, fields).sort(...).limit(n) select gives.</summary>
        public override IEnumerable<object> selectRows(BaseTag tag, string select, global::net.obteren.datasource.DataSourceNode[] stack)
        {
            string query = getRootNode().AdjustSelect(select, stack).Trim();
            MongoCollection<BsonDocument> collection = Database.GetCollection<BsonDocument>(MongoParser.getCollectionName(query));
            string parameters = MongoParser.getFunctionParameters(query);
            List<string> parts = MongoParser.SplitTopLevel(parameters);
            BsonDocument filter = parts.Count > 0 ? MongoParser.ToDocument(parts[0]) : null;
            if (filter != null && filter.Contains("$query"))
                filter = filter["$query"].AsBsonDocument;
            MongoCursor<BsonDocument> cursor = filter == null ? collection.FindAll() : collection.Find(new QueryDocument(filter));
            string[] fields = MongoParser.getIncludedFields(parameters);
            if (fields.Length > 0)
                cursor.SetFields(Fields.Include(fields));
            SortByBuilder sort = new SortByBuilder();
            foreach (MongoParser.orderbyPair order in MongoParser.getOrderBy(query))
                sort = order.order < 0 ? sort.Descending(order.field) : sort.Ascending(order.field);
            cursor.SetSortOrder(sort);
            Match limit = Regex.Match(query, @"\.limit\((\d+)\)");
            if (limit.Success)
                cursor.SetLimit(int.Parse(limit.Groups[1].Value));
            if (MongoParser.getFunctionName(query) == "findOne")
                cursor.SetLimit(1);
            return cursor.Cast<object>().ToList();
        }

        /// <summary>A field (a.b for embedded documents) of the node's document, or the first document a query gives.</summary>
        public override object selectValue(BaseTag tag, string select, global::net.obteren.datasource.DataSourceNode node, global::net.obteren.datasource.DataSourceNode[] stack)
        {
            BsonValue value = node == null ? null : node.getRow() as BsonDocument;
            if (value == null || select.TrimStart().StartsWith("db."))
                return selectRows(tag, select, stack).FirstOrDefault();
            foreach (string name in select.Trim().Split('.'))
                value = value != null && value.IsBsonDocument && value.AsBsonDocument.Contains(name) ? value.AsBsonDocument[name] : null;
            return value == null ? null : BsonTypeMapper.MapToDotNetValue(value);
        }

        public override object selectData(BaseTag tag, string select, global::net.obteren.datasource.DataSourceNode[] stack)
        {
            return selectRows(tag, select, stack).Cast<BsonDocument>().ToArray();
        }

        public void Close()
        {
            if (server != null)
                server.Disconnect();
            server = null;
        }
    }
}

namespace ObterenReportsAPI.net.obteren.api.csharp
{
    /// <summary>A MongoDB data source handed to the engine.</summary>
    public partial class MongoDBDataSourceImpl : ObterenInterfaces.net.obteren.api.csharp.IReportDataSource, IDisposable
    {
        private readonly ObterenReportsDrivers.net.obteren.datasource.mongodb.MongoDBDataSource provider;

        public MongoDBDataSourceImpl(string connectionString)
        {
            provider = new ObterenReportsDrivers.net.obteren.datasource.mongodb.MongoDBDataSource(connectionString);
        }

        public global::net.obteren.datasource.DataSourceProvider Datasource
        {
            get { return provider; }
        }

        public IDictionary<string, object> Map { get => provider.Map; set => provider.Map = value; }

        public void Close()
        {
            provider.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}

namespace Obteren.Core.Data.parser
{
    /// <summary>The MongoDB shell query language.</summary>
    public partial class MongoDBQueryLanguage : IQueryLanguage
    {
    }
}
