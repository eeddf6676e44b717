// Stand-in for the reporting engine's JSON data source, as this library calls it.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using net.obteren.tags;

namespace net.obteren.datasource.json
{
    /// <summary>The engine's JSON data source: the document a connection string's Url names, read with Newtonsoft.</summary>
    public partial class JsonDataSource : DataSourceProvider
    {
        private JToken root;

        public JsonDataSource(string connectionString)
        {
            DbConnectionStringBuilder csb = new DbConnectionStringBuilder();
            if (connectionString != null && connectionString.Contains("="))
                csb.ConnectionString = connectionString;
            Url = csb.ContainsKey("Url") ? Convert.ToString(csb["Url"]) : connectionString;
            Encoding = csb.ContainsKey("Encoding") ? Encoding.GetEncoding(Convert.ToString(csb["Encoding"])) : Encoding.UTF8;
            Username = csb.ContainsKey("Username") ? Convert.ToString(csb["Username"]) : null;
            Password = csb.ContainsKey("Password") ? Convert.ToString(csb["Password"]) : null;
        }

        public string Url { get; private set; }
        public Encoding Encoding { get; private set; }
        public string Username { get; private set; }
        public string Password { get; private set; }

        /// <summary>when true, a select that fails to evaluate gives no data rather than an error.</summary>
        public bool IgnoreEvaluateExceptions { get; set; }

        /// <summary>The parsed document, read on first use.</summary>
        public JToken Root
        {
            get
            {
                if (root == null)
                {
                    using (WebClient client = new WebClient { Encoding = Encoding })
                    {
                        if (!string.IsNullOrEmpty(Username))
                            client.Credentials = new NetworkCredential(Username, Password);
                        string url = Url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) || Url.Contains("://") ? Url : Path.GetFullPath(Url);
                        root = JToken.Parse(client.DownloadString(url));
                    }
                }
                return root;
            }
        }

        /// <summary>The tokens a JSONPath select gives (a trailing .limit(n) takes the first n).</summary>
        public override IEnumerable<object> selectRows(BaseTag tag, string select, DataSourceNode[] stack)
        {
            try
            {
                int limit;
                IEnumerable<JToken> rows = Root.SelectTokens(JsonPath(select, stack, out limit));
                return (limit < 0 ? rows : rows.Take(limit)).Cast<object>().ToList();
            }
            catch (Exception) when (IgnoreEvaluateExceptions)
            {
                return new List<object>();
            }
        }

        /// <summary>The value a select gives: from the root for $..., else relative to the node's row.</summary>
        public override object selectValue(BaseTag tag, string select, DataSourceNode node, DataSourceNode[] stack)
        {
            try
            {
                int limit;
                string path = JsonPath(select, stack, out limit);
                JToken from = !path.StartsWith("$") && node != null && node.getRow() is JToken ? (JToken)node.getRow() : Root;
                JToken token = from.SelectToken(path);
                return token is JValue ? ((JValue)token).Value : token;
            }
            catch (Exception) when (IgnoreEvaluateExceptions)
            {
                return null;
            }
        }

        /// <summary>The tokens of the select as XML nodes (XPathNavigator[]), the form the readers of a select's data take.</summary>
        public override object selectData(BaseTag tag, string select, DataSourceNode[] stack)
        {
            return selectRows(tag, select, stack).Cast<JToken>().Select(Navigator).ToArray();
        }

        private string JsonPath(string select, DataSourceNode[] stack, out int limit)
        {
            string path = Regex.Replace(getRootNode().AdjustSelect(select, stack), @"\$\{([^}]+)\}",
                m => Map != null && Map.ContainsKey(m.Groups[1].Value) ? Convert.ToString(Map[m.Groups[1].Value], System.Globalization.CultureInfo.InvariantCulture) : m.Value).Trim();
            Match match = Regex.Match(path, @"\.limit\((\d+)\)$");
            limit = match.Success ? int.Parse(match.Groups[1].Value) : -1;
            return match.Success ? path.Substring(0, match.Index) : path;
        }

        public void Close()
        {
            root = null;
        }
    }
}

namespace ObterenReportsAPI.net.obteren.api.csharp
{
    /// <summary>A JSON data source handed to the engine.</summary>
    public partial class JsonDataSourceImpl : ObterenInterfaces.net.obteren.api.csharp.IReportDataSource, IDisposable
    {
        /// <summary>how the selects are written and how the source is named.</summary>
        public enum MODE
        {
            JSONPATH,
            CONNECTION_STRING
        }

        private readonly global::net.obteren.datasource.json.JsonDataSource provider;

        public JsonDataSourceImpl(string connectionString, MODE mode)
        {
            Mode = mode;
            provider = new global::net.obteren.datasource.json.JsonDataSource(connectionString);
        }

        public MODE Mode { get; private set; }

        public void setIgnoreEvaluateExceptions(bool ignore)
        {
            provider.IgnoreEvaluateExceptions = ignore;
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

namespace Obteren.Core.Data.parser.languages.jsonpath
{
    /// <summary>The JSONPath query language.</summary>
    public partial class JsonPathLanguage : IQueryLanguage
    {
    }
}
