// Stands in for a MongoDB server (the 2.x wire protocol, as the legacy C# driver 1.9 speaks it) for the tests:
//   MongoServer.exe <port> <data.json> [-v]
// It listens on 127.0.0.1:<port> (0 takes a free port), prints "listening <port>", answers from the documents of
// data.json and stops when its standard input closes; -v logs each request to standard error.
// data.json (MongoDB extended JSON) holds the databases: {"db": {"collection": [documents...], ...}, ...}. A database
// with a system.users collection ({user, pwd: hex md5 of "user:mongo:password"}) answers only a connection that signed
// in to it (getnonce, then authenticate: MONGODB-CR). Messages: OP_QUERY (commands on <db>.$cmd: isMaster, ping,
// buildinfo, getnonce, authenticate, logout, listDatabases, listCollections, count; queries with $query/$orderby,
// field selectors ($slice too), skip and batch sizes; <db>.system.namespaces and <db>.system.indexes), OP_GET_MORE,
// OP_KILL_CURSORS, each answered with OP_REPLY. Filters: equality (dotted paths, arrays, regular expressions),
// $eq $ne $gt $gte $lt $lte $in $nin $exists $regex $not $size $all $elemMatch $and $or $nor.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    public static class Program
    {
        private const int MaxBson = 16 * 1024 * 1024;
        private static BsonDocument data;
        private static bool verbose;
        /// <summary>
        /// Cursors stay in this table until they are read to the end or killed. A MongoDB server
        /// also drops a cursor that sits idle past a timeout, which is ten minutes by default.
        /// </summary>
        private static readonly Dictionary<long, Cursor> cursors = new Dictionary<long, Cursor>();
        private static long nextCursor = 7000;
        private static int nextRequest;

        private sealed class Cursor
        {
            public List<BsonDocument> Rows;
            public int Position;
        }

        private sealed class Session
        {
            public string Nonce;
            public readonly HashSet<string> SignedIn = new HashSet<string>();
        }

        private sealed class Reply
        {
            public int Flags;
            public long CursorId;
            public int StartingFrom;
            public List<BsonDocument> Docs = new List<BsonDocument>();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: MongoServer <port> <data.json> [-v]");
                return 2;
            }
            data = BsonSerializer.Deserialize<BsonDocument>(File.ReadAllText(args[1]));
            verbose = args.Contains("-v");
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            Console.WriteLine("listening " + ((IPEndPoint)listener.LocalEndpoint).Port);
            Console.Out.Flush();
            while (Console.In.ReadLine() != null)
            {
            }
            listener.Stop();
            return 0;
        }

        private static void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            var session = new Session();
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var reader = new BinaryReader(stream);
                try
                {
                    while (true)
                    {
                        int length = reader.ReadInt32();
                        var msg = new BinaryReader(new MemoryStream(reader.ReadBytes(length - 4)));
                        int requestId = msg.ReadInt32();
                        msg.ReadInt32();
                        Reply reply = Handle(session, msg.ReadInt32(), msg);
                        if (reply != null)
                            Send(stream, requestId, reply);
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private static Reply Handle(Session session, int opCode, BinaryReader msg)
        {
            switch (opCode)
            {
                case 2004: // OP_QUERY
                {
                    msg.ReadInt32();
                    string ns = ReadCString(msg);
                    int skip = msg.ReadInt32();
                    int toReturn = msg.ReadInt32();
                    BsonDocument query = ReadDocument(msg);
                    BsonDocument fields = msg.BaseStream.Position < msg.BaseStream.Length ? ReadDocument(msg) : null;
                    Log("query " + ns + " " + query + (fields == null ? "" : " fields " + fields) + " skip " + skip + " n " + toReturn);
                    int dot = ns.IndexOf('.');
                    string db = ns.Substring(0, dot), collection = ns.Substring(dot + 1);
                    try
                    {
                        if (collection == "$cmd")
                            return new Reply { Docs = { Command(session, db, query) } };
                        return Query(session, db, collection, query, fields, skip, toReturn);
                    }
                    catch (Exception e)
                    {
                        if (collection == "$cmd")
                            return new Reply { Docs = { Failed(e.Message, 2) } };
                        return new Reply { Flags = 2, Docs = { new BsonDocument { { "$err", e.Message }, { "code", 2 } } } };
                    }
                }
                case 2005: // OP_GET_MORE
                {
                    msg.ReadInt32();
                    string ns = ReadCString(msg);
                    int toReturn = msg.ReadInt32();
                    long id = msg.ReadInt64();
                    Log("getMore " + ns + " cursor " + id + " n " + toReturn);
                    Cursor cursor;
                    lock (cursors)
                        cursors.TryGetValue(id, out cursor);
                    return cursor == null ? new Reply { Flags = 1 } : Batch(id, cursor, toReturn);
                }
                case 2007: // OP_KILL_CURSORS
                {
                    msg.ReadInt32();
                    int count = msg.ReadInt32();
                    lock (cursors)
                        for (int i = 0; i < count; i++)
                            cursors.Remove(msg.ReadInt64());
                    Log("killCursors " + count);
                    return null;
                }
                default: // the writes have no reply, and this server keeps its documents as loaded
                    Log("op " + opCode + " ignored");
                    return null;
            }
        }

        private static BsonDocument Command(Session session, string db, BsonDocument cmd)
        {
            string name = cmd.GetElement(0).Name;
            switch (name.ToLowerInvariant())
            {
                case "ismaster":
                    return new BsonDocument
                    {
                        { "ismaster", true }, { "maxBsonObjectSize", MaxBson }, { "maxMessageSizeBytes", 48000000 },
                        { "localTime", DateTime.UtcNow }, { "maxWireVersion", 0 }, { "minWireVersion", 0 }, { "ok", 1.0 }
                    };
                case "ping":
                    return new BsonDocument("ok", 1.0);
                case "buildinfo":
                    return new BsonDocument
                    {
                        { "version", "2.4.14" }, { "gitVersion", "none" }, { "sysInfo", "stand-in" }, { "versionArray", new BsonArray { 2, 4, 14, 0 } }, { "bits", 64 },
                        { "maxBsonObjectSize", MaxBson }, { "ok", 1.0 }
                    };
                case "getnonce":
                    session.Nonce = Guid.NewGuid().ToString("N").Substring(0, 16);
                    return new BsonDocument { { "nonce", session.Nonce }, { "ok", 1.0 } };
                case "authenticate":
                {
                    string user = cmd.GetValue("user", "").ToString();
                    BsonDocument known = Users(db)?.FirstOrDefault(u => u.GetValue("user", "").ToString() == user);
                    string nonce = cmd.GetValue("nonce", "").ToString();
                    if (known == null || nonce != session.Nonce || cmd.GetValue("key", "").ToString() != Md5(nonce + user + known.GetValue("pwd", "")))
                        return Failed("auth failed", 18);
                    session.Nonce = null;
                    session.SignedIn.Add(db);
                    return new BsonDocument { { "dbname", db }, { "user", user }, { "ok", 1.0 } };
                }
                case "logout":
                    session.SignedIn.Remove(db);
                    return new BsonDocument("ok", 1.0);
                case "listdatabases":
                {
                    if (db != "admin")
                        return Failed("listDatabases may only be run against the admin database.", 13);
                    var list = new BsonArray();
                    long total = 0;
                    foreach (BsonElement database in data)
                    {
                        // Here sizeOnDisk is the summed BSON length of the documents. A MongoDB
                        // server reports the size of the database's storage files, so the two
                        // numbers differ.
                        long size = database.Value.AsBsonDocument.Sum(c => (long)c.Value.AsBsonArray.Sum(d => d.AsBsonDocument.ToBson().Length));
                        total += size;
                        list.Add(new BsonDocument { { "name", database.Name }, { "sizeOnDisk", (double)size }, { "empty", size == 0 } });
                    }
                    return new BsonDocument { { "databases", list }, { "totalSize", (double)total }, { "ok", 1.0 } };
                }
                // This stub answers listCollections even though it reports version 2.4.14 and wire
                // version 0; a MongoDB 2.4 server has no listCollections command, which first
                // appeared in 3.0.
                case "listcollections":
                {
                    if (!Authorized(session, db))
                        return Failed("not authorized on " + db + " to execute command " + cmd, 13);
                    var batch = new BsonArray(Collections(db).Select(c => new BsonDocument { { "name", c }, { "options", new BsonDocument() } }));
                    var cursor = new BsonDocument { { "id", 0L }, { "ns", db + ".$cmd.listCollections" }, { "firstBatch", batch } };
                    return new BsonDocument { { "cursor", cursor }, { "ok", 1.0 } };
                }
                case "count":
                {
                    if (!Authorized(session, db))
                        return Failed("not authorized on " + db + " to execute command " + cmd, 13);
                    BsonValue filter = cmd.GetValue("query", BsonNull.Value);
                    IEnumerable<BsonDocument> rows = Documents(db, cmd[0].ToString()).Where(d => !filter.IsBsonDocument || Matches(d, filter.AsBsonDocument));
                    rows = rows.Skip(cmd.GetValue("skip", 0).ToInt32());
                    int limit = Math.Abs(cmd.GetValue("limit", 0).ToInt32());
                    return new BsonDocument { { "n", (double)(limit > 0 ? rows.Take(limit) : rows).Count() }, { "ok", 1.0 } };
                }
                default:
                    return Failed("no such cmd: " + name, 59);
            }
        }

        private static BsonDocument Failed(string message, int code)
        {
            return new BsonDocument { { "ok", 0.0 }, { "errmsg", message }, { "code", code } };
        }

        private static Reply Query(Session session, string db, string collection, BsonDocument query, BsonDocument fields, int skip, int toReturn)
        {
            if (!Authorized(session, db))
                return new Reply { Flags = 2, Docs = { new BsonDocument { { "$err", "not authorized for query on " + db + "." + collection }, { "code", 13 } } } };
            BsonDocument filter = query, order = null;
            if (query.Contains("$query"))
            {
                filter = query["$query"].AsBsonDocument;
                order = query.GetValue("$orderby", BsonNull.Value) as BsonDocument;
            }
            IEnumerable<BsonDocument> rows = Documents(db, collection).Where(d => Matches(d, filter));
            if (order != null && order.ElementCount > 0)
            {
                IOrderedEnumerable<BsonDocument> sorted = null;
                foreach (BsonElement key in order)
                {
                    // The sort key is the first value the path resolves to, so an array field
                    // sorts as the whole array value. A MongoDB server sorts an array ascending by
                    // its smallest element and descending by its largest.
                    Func<BsonDocument, BsonValue> by = d => Resolve(d, key.Name).FirstOrDefault() ?? BsonNull.Value;
                    bool down = key.Value.IsNumeric && key.Value.ToDouble() < 0;
                    sorted = sorted == null ? (down ? rows.OrderByDescending(by) : rows.OrderBy(by))
                        : (down ? sorted.ThenByDescending(by) : sorted.ThenBy(by));
                }
                rows = sorted;
            }
            var cursor = new Cursor { Rows = rows.Skip(skip).Select(d => Project(d, fields)).ToList() };
            if (toReturn < 0 || toReturn == 1)
                return Batch(0, cursor, Math.Abs(toReturn));
            long id;
            lock (cursors)
                cursors[id = ++nextCursor] = cursor;
            return Batch(id, cursor, toReturn == 0 ? 101 : toReturn);
        }

        /// <summary>The next rows of a cursor (all that remain when toReturn is 0); the cursor closes when none remain.</summary>
        private static Reply Batch(long id, Cursor cursor, int toReturn)
        {
            // Only the row count caps a batch here. A getMore with a batch size of 0 takes every
            // remaining row, and the first batch of 101 rows has no byte limit. A MongoDB server
            // also ends a batch once it reaches a size limit.
            int count = toReturn <= 0 ? cursor.Rows.Count - cursor.Position : Math.Min(toReturn, cursor.Rows.Count - cursor.Position);
            var reply = new Reply { StartingFrom = cursor.Position, Docs = cursor.Rows.GetRange(cursor.Position, count), CursorId = id };
            cursor.Position += count;
            if (id == 0 || cursor.Position >= cursor.Rows.Count)
            {
                lock (cursors)
                    cursors.Remove(id);
                reply.CursorId = 0;
            }
            return reply;
        }

        private static bool Authorized(Session session, string db)
        {
            return Users(db) == null || session.SignedIn.Contains(db) || session.SignedIn.Contains("admin");
        }

        private static IEnumerable<BsonDocument> Users(string db)
        {
            BsonDocument database = data.GetValue(db, BsonNull.Value) as BsonDocument;
            return database != null && database.Contains("system.users") ? database["system.users"].AsBsonArray.Select(u => u.AsBsonDocument) : null;
        }

        private static IEnumerable<string> Collections(string db)
        {
            BsonDocument database = data.GetValue(db, BsonNull.Value) as BsonDocument;
            return database == null ? Enumerable.Empty<string>() : database.Names;
        }

        /// <summary>A collection's documents; system.namespaces and system.indexes are computed from the collections, as a 2.x server keeps them.</summary>
        private static IEnumerable<BsonDocument> Documents(string db, string collection)
        {
            List<string> names = Collections(db).ToList();
            List<string> plain = names.Where(n => !n.StartsWith("system.")).ToList();
            if (collection == "system.namespaces")
                return names.Concat(names.Count > 0 ? new[] { "system.indexes" } : new string[0]).Concat(plain.Select(n => n + ".$_id_"))
                    .Distinct().Select(n => new BsonDocument("name", db + "." + n));
            if (collection == "system.indexes")
                return plain.Select(n => new BsonDocument { { "v", 1 }, { "key", new BsonDocument("_id", 1) }, { "ns", db + "." + n }, { "name", "_id_" } });
            return names.Contains(collection) ? data[db][collection].AsBsonArray.Select(d => d.AsBsonDocument) : Enumerable.Empty<BsonDocument>();
        }

        #region filters

        private static bool Matches(BsonDocument doc, BsonDocument filter)
        {
            foreach (BsonElement cond in filter)
            {
                switch (cond.Name)
                {
                    case "$and":
                        if (!cond.Value.AsBsonArray.All(f => Matches(doc, f.AsBsonDocument)))
                            return false;
                        break;
                    case "$or":
                        if (!cond.Value.AsBsonArray.Any(f => Matches(doc, f.AsBsonDocument)))
                            return false;
                        break;
                    case "$nor":
                        if (cond.Value.AsBsonArray.Any(f => Matches(doc, f.AsBsonDocument)))
                            return false;
                        break;
                    default:
                        if (cond.Name.StartsWith("$"))
                            throw new NotSupportedException("unknown top level operator: " + cond.Name);
                        List<BsonValue> values = Resolve(doc, cond.Name);
                        bool exists = values.Count > 0;
                        if (!exists)
                            values.Add(BsonNull.Value);
                        if (!Satisfies(values, exists, cond.Value))
                            return false;
                        break;
                }
            }
            return true;
        }

        /// <summary>Whether the values at a path meet a condition: a document of operators, or a value to equal.</summary>
        private static bool Satisfies(List<BsonValue> values, bool exists, BsonValue cond)
        {
            BsonDocument ops = cond as BsonDocument;
            if (ops == null || ops.ElementCount == 0 || !ops.GetElement(0).Name.StartsWith("$"))
                return values.Any(v => Equal(v, cond));
            foreach (BsonElement op in ops)
            {
                BsonValue arg = op.Value;
                bool ok;
                switch (op.Name)
                {
                    case "$eq": ok = values.Any(v => Equal(v, arg)); break;
                    case "$ne": ok = !values.Any(v => Equal(v, arg)); break;
                    case "$gt": ok = Expand(values).Any(v => Comparable(v, arg) && v.CompareTo(arg) > 0); break;
                    case "$gte": ok = Expand(values).Any(v => Comparable(v, arg) && v.CompareTo(arg) >= 0); break;
                    case "$lt": ok = Expand(values).Any(v => Comparable(v, arg) && v.CompareTo(arg) < 0); break;
                    case "$lte": ok = Expand(values).Any(v => Comparable(v, arg) && v.CompareTo(arg) <= 0); break;
                    case "$in": ok = arg.AsBsonArray.Any(a => values.Any(v => Equal(v, a))); break;
                    case "$nin": ok = !arg.AsBsonArray.Any(a => values.Any(v => Equal(v, a))); break;
                    case "$exists": ok = exists == arg.ToBoolean(); break;
                    case "$regex":
                        var re = arg as BsonRegularExpression ?? new BsonRegularExpression(arg.AsString, ops.GetValue("$options", "").AsString);
                        ok = values.Any(v => Equal(v, re));
                        break;
                    case "$options": ok = true; break;
                    case "$not": ok = !Satisfies(values, exists, arg.IsBsonRegularExpression ? new BsonDocument("$regex", arg) : arg); break;
                    case "$size": ok = values.Any(v => v.IsBsonArray && v.AsBsonArray.Count == arg.ToInt32()); break;
                    case "$all": ok = arg.AsBsonArray.All(a => values.Any(v => Equal(v, a))); break;
                    case "$elemMatch":
                        ok = values.Any(v => v.IsBsonArray && v.AsBsonArray.Any(x => x.IsBsonDocument && !arg.AsBsonDocument.GetElement(0).Name.StartsWith("$")
                            ? Matches(x.AsBsonDocument, arg.AsBsonDocument) : Satisfies(new List<BsonValue> { x }, true, arg)));
                        break;
                    default: throw new NotSupportedException("unknown operator: " + op.Name);
                }
                if (!ok)
                    return false;
            }
            return true;
        }

        /// <summary>Equal, or an array holding an equal element; a regular expression matches strings.</summary>
        private static bool Equal(BsonValue value, BsonValue cond)
        {
            if (value.IsBsonArray && !cond.IsBsonArray && value.AsBsonArray.Any(x => Equal(x, cond)))
                return true;
            if (cond.IsBsonRegularExpression && value.IsString)
            {
                BsonRegularExpression re = cond.AsBsonRegularExpression;
                // Only the i and m options become RegexOptions. A MongoDB server also honours the
                // x and s options, which this stub ignores.
                var options = RegexOptions.None;
                if (re.Options.Contains("i")) options |= RegexOptions.IgnoreCase;
                if (re.Options.Contains("m")) options |= RegexOptions.Multiline;
                return Regex.IsMatch(value.AsString, re.Pattern, options);
            }
            if (value.IsNumeric && cond.IsNumeric)
                return value.ToDouble() == cond.ToDouble();
            return value.Equals(cond);
        }

        private static bool Comparable(BsonValue a, BsonValue b)
        {
            return (a.IsNumeric && b.IsNumeric) || a.BsonType == b.BsonType;
        }

        private static IEnumerable<BsonValue> Expand(IEnumerable<BsonValue> values)
        {
            return values.SelectMany(v => v.IsBsonArray ? v.AsBsonArray.Concat(new[] { v }) : new[] { v });
        }

        /// <summary>The values at a dotted path; arrays on the way give the values of each of their documents (or the element an index names).</summary>
        private static List<BsonValue> Resolve(BsonValue value, string path)
        {
            var found = new List<BsonValue>();
            Resolve(value, path.Split('.'), 0, found);
            return found;
        }

        private static void Resolve(BsonValue value, string[] path, int i, List<BsonValue> found)
        {
            if (i == path.Length)
                found.Add(value);
            else if (value.IsBsonDocument)
            {
                if (value.AsBsonDocument.Contains(path[i]))
                    Resolve(value.AsBsonDocument[path[i]], path, i + 1, found);
            }
            else if (value.IsBsonArray)
            {
                int index;
                if (int.TryParse(path[i], out index))
                {
                    if (index < value.AsBsonArray.Count)
                        Resolve(value.AsBsonArray[index], path, i + 1, found);
                }
                else
                    foreach (BsonValue item in value.AsBsonArray.Where(x => x.IsBsonDocument))
                        Resolve(item, path, i, found);
            }
        }

        #endregion

        #region projection

        /// <summary>The document as a field selector shapes it: inclusion ({a:1, "b.c":1}, _id unless excluded), exclusion ({a:0}), $slice.</summary>
        private static BsonDocument Project(BsonDocument doc, BsonDocument fields)
        {
            if (fields == null || fields.ElementCount == 0)
                return doc;
            var tree = new BsonDocument();
            foreach (BsonElement field in fields)
            {
                string[] path = field.Name.Split('.');
                BsonDocument node = tree;
                for (int i = 0; i < path.Length - 1; i++)
                {
                    if (!(node.GetValue(path[i], BsonNull.Value) is BsonDocument next) || next.Contains("$slice"))
                        node[path[i]] = next = new BsonDocument();
                    node = next;
                }
                node[path[path.Length - 1]] = field.Value;
            }
            bool include = fields.Any(f => f.Name != "_id" && !f.Value.IsBsonDocument && f.Value.ToBoolean());
            if (include && !tree.Contains("_id"))
                tree.InsertAt(0, new BsonElement("_id", 1));
            return Shape(doc, tree, include);
        }

        private static BsonDocument Shape(BsonDocument doc, BsonDocument tree, bool include)
        {
            var result = new BsonDocument();
            foreach (BsonElement elem in doc)
            {
                BsonValue spec;
                if (!tree.TryGetValue(elem.Name, out spec))
                {
                    if (!include)
                        result.Add(elem);
                }
                else if (spec.IsBsonDocument && spec.AsBsonDocument.Contains("$slice"))
                    result.Add(elem.Name, elem.Value.IsBsonArray ? Slice(elem.Value.AsBsonArray, spec["$slice"]) : elem.Value);
                else if (spec.IsBsonDocument)
                {
                    if (elem.Value.IsBsonDocument)
                        result.Add(elem.Name, Shape(elem.Value.AsBsonDocument, spec.AsBsonDocument, include));
                    else if (elem.Value.IsBsonArray)
                        result.Add(elem.Name, new BsonArray(elem.Value.AsBsonArray.Where(x => x.IsBsonDocument || !include)
                            .Select(x => x.IsBsonDocument ? Shape(x.AsBsonDocument, spec.AsBsonDocument, include) : x)));
                    else if (!include)
                        result.Add(elem);
                }
                else if (spec.ToBoolean())
                    result.Add(elem);
            }
            return result;
        }

        private static BsonArray Slice(BsonArray array, BsonValue spec)
        {
            int skip, take;
            if (spec.IsBsonArray)
            {
                skip = spec[0].ToInt32();
                take = spec[1].ToInt32();
                if (skip < 0)
                    skip = Math.Max(0, array.Count + skip);
            }
            else
            {
                int n = spec.ToInt32();
                skip = n >= 0 ? 0 : Math.Max(0, array.Count + n);
                take = Math.Abs(n);
            }
            return new BsonArray(array.Skip(skip).Take(take));
        }

        #endregion

        #region wire

        private static BsonDocument ReadDocument(BinaryReader msg)
        {
            int length = msg.ReadInt32();
            byte[] bytes = new byte[length];
            BitConverter.GetBytes(length).CopyTo(bytes, 0);
            msg.Read(bytes, 4, length - 4);
            return BsonSerializer.Deserialize<BsonDocument>(bytes);
        }

        private static string ReadCString(BinaryReader msg)
        {
            var bytes = new List<byte>();
            for (byte b = msg.ReadByte(); b != 0; b = msg.ReadByte())
                bytes.Add(b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static void Send(Stream stream, int responseTo, Reply reply)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            w.Write(0);
            w.Write(Interlocked.Increment(ref nextRequest));
            w.Write(responseTo);
            w.Write(1); // OP_REPLY
            w.Write(reply.Flags);
            w.Write(reply.CursorId);
            w.Write(reply.StartingFrom);
            w.Write(reply.Docs.Count);
            foreach (BsonDocument doc in reply.Docs)
                w.Write(doc.ToBson());
            w.Flush();
            byte[] bytes = body.ToArray();
            BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 0);
            Log("reply " + reply.Docs.Count + " docs, cursor " + reply.CursorId + (reply.Docs.Count == 1 ? " " + reply.Docs[0] : ""));
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
        }

        private static void Log(string line)
        {
            if (verbose)
                Console.Error.WriteLine(line);
        }

        #endregion
    }
}
