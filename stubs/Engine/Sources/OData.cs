// Stand-in for the reporting engine's OData data sources and their sign-in, as this library calls them.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using net.obteren.tags;

namespace ObterenReportsDrivers.net.obteren.datasource.odata
{
    /// <summary>What the OData data sources of each protocol version share: the service a connection string names.</summary>
    public abstract partial class ODataDataSourceBase : global::net.obteren.datasource.DataSourceProvider
    {
        protected ODataDataSourceBase(string connectionString)
        {
            ConnectionString = connectionString;
            Url = Property(connectionString, "Url");
            // the service describes itself first: one that isn't there (or refuses the credentials) fails here
            Metadata = Download("$metadata");
        }

        /// <summary>the service's $metadata document (CSDL), read when the data source is created.</summary>
        public string Metadata { get; private set; }

        public string ConnectionString { get; private set; }

        /// <summary>address of the service root.</summary>
        public string Url { get; private set; }

        public abstract int Version { get; }

        /// <summary>The entries a select (a resource path and query options) gives, read as JSON from the service.</summary>
        public override IEnumerable<object> selectRows(BaseTag tag, string select, global::net.obteren.datasource.DataSourceNode[] stack)
        {
            JToken result = Read(getRootNode().AdjustSelect(select, stack).Trim());
            // an entry set ({"value":[...]}, v1-3 verbose {"d":{"results":[...]}}), or a single value such as a /$count
            JToken rows = !(result is JObject) ? result : result["value"] ?? (result["d"] is JObject && result["d"]["results"] != null ? result["d"]["results"] : result["d"]) ?? result;
            return (rows is JArray ? rows.Children().ToList() : new List<JToken> { rows }).Cast<object>().ToList();
        }

        /// <summary>A property (a/b for complex ones) of the node's entry, or the first entry a select gives.</summary>
        public override object selectValue(BaseTag tag, string select, global::net.obteren.datasource.DataSourceNode node, global::net.obteren.datasource.DataSourceNode[] stack)
        {
            JToken row = node == null ? null : node.getRow() as JToken;
            if (row == null)
                return selectRows(tag, select, stack).FirstOrDefault();
            JToken token = row.SelectToken(select.Trim().Replace('/', '.'));
            return token is JValue ? ((JValue)token).Value : token;
        }

        public override object selectData(BaseTag tag, string select, global::net.obteren.datasource.DataSourceNode[] stack)
        {
            return selectRows(tag, select, stack).Cast<JToken>().ToArray();
        }

        private JToken Read(string select)
        {
            return JToken.Parse(Download(select));
        }

        /// <summary>The text the service answers for a resource path (relative to the service root) or a full URL.</summary>
        private string Download(string select)
        {
            using (WebClient client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                string user = Property(ConnectionString, "Username");
                if (!string.IsNullOrEmpty(user))
                    client.Credentials = new NetworkCredential(user, Property(ConnectionString, "Password"), Property(ConnectionString, "Domain"));
                client.Headers[HttpRequestHeader.Accept] = Version < 3 ? "application/json;odata=verbose" : "application/json";
                string url = select.Contains("://") ? select : Url.TrimEnd('/') + "/" + select.TrimStart('/');
                return client.DownloadString(url);
            }
        }

        public virtual void Close()
        {
        }

        /// <summary>a property of a "name=value;" connection string, or null.</summary>
        public static string Property(string connectionString, string name)
        {
            DbConnectionStringBuilder csb = new DbConnectionStringBuilder();
            if (!string.IsNullOrEmpty(connectionString))
                csb.ConnectionString = connectionString;
            return csb.ContainsKey(name) ? Convert.ToString(csb[name]) : null;
        }
    }
}

namespace ObterenReportsDrivers.net.obteren.datasource.odata.odatav123
{
    /// <summary>An OData service of protocol version 1, 2 or 3 (Microsoft.Data.OData).</summary>
    public partial class ODataDataSource : ODataDataSourceBase
    {
        public ODataDataSource(string connectionString) : base(connectionString)
        {
        }

        public override int Version
        {
            get
            {
                int ver;
                return int.TryParse(Property(ConnectionString, "Version"), out ver) ? ver : 3;
            }
        }
    }
}

namespace ObterenReportsDrivers.net.obteren.datasource.odata.odatav4
{
    /// <summary>An OData service of protocol version 4 (Microsoft.OData.Core).</summary>
    public partial class ODataDataSource : ODataDataSourceBase
    {
        public ODataDataSource(string connectionString) : base(connectionString)
        {
        }

        public override int Version
        {
            get { return 4; }
        }
    }
}

namespace ObterenReportsDrivers.net.obteren.datasource.authentication
{
    /// <summary>A token an authority issued.</summary>
    public partial class AuthenticationToken
    {
        public string AccessToken { get; set; }
    }

    /// <summary>Asks an authority for a token.</summary>
    public partial interface IAuthenticator
    {
        AuthenticationToken Authenticate(string resource, string clientId, string redirectUri);
    }

    /// <summary>What an OAuth sign-in needs.</summary>
    public partial class OAuthCredentials
    {
        public OAuthCredentials()
        {
        }

        public OAuthCredentials(OAuthCredentials src)
        {
            AuthorityUri = src.AuthorityUri;
            Resource = src.Resource;
            RedirectUri = src.RedirectUri;
            ClientId = src.ClientId;
            Authenticator = src.Authenticator;
        }

        public string AuthorityUri { get; set; }
        public string Resource { get; set; }
        public string RedirectUri { get; set; }
        public string ClientId { get; set; }
        public IAuthenticator Authenticator { get; set; }
    }
}

namespace ObterenReportsAPI.net.obteren.api.csharp
{
    /// <summary>An OData data source handed to the engine: version 4 when the connection string says Version=4, else 1-3.</summary>
    public partial class ODataDataSourceImpl : ObterenInterfaces.net.obteren.api.csharp.IReportDataSource, IDisposable
    {
        private readonly ObterenReportsDrivers.net.obteren.datasource.odata.ODataDataSourceBase provider;

        public ODataDataSourceImpl(string connectionString)
        {
            if (ObterenReportsDrivers.net.obteren.datasource.odata.ODataDataSourceBase.Property(connectionString, "Version") == "4")
                provider = new ObterenReportsDrivers.net.obteren.datasource.odata.odatav4.ODataDataSource(connectionString);
            else
                provider = new ObterenReportsDrivers.net.obteren.datasource.odata.odatav123.ODataDataSource(connectionString);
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

namespace Obteren.Core.Data.parser.languages.odata
{
    /// <summary>The OData URI query language.</summary>
    public partial class ODataQueryLanguage : IQueryLanguage
    {
    }
}
