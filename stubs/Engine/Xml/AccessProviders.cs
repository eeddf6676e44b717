// Stand-in for the reporting engine's access providers (reading a file or an http(s) URL with credentials), as this library calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Kailua.net.obteren.utils;
using net.obteren.util.AccessProviders;
using net.obteren.xmlreport;
using CS = net.obteren.util.StringUtils;

namespace net.obteren.xmlreport
{
    /// <summary>A stream read from a data source's location.</summary>
    public partial class LoadStream : IDisposable
    {
        private readonly Stream stream;

        public LoadStream(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>The data as a .NET stream.</summary>
        public Stream GetResponseStream() => stream;

        /// <summary>The data as a Java stream.</summary>
        public java.io.InputStream getStream() => new StreamInput(stream);

        public virtual void close() => stream.Dispose();

        public void Dispose() => close();

        private sealed class StreamInput : java.io.InputStream
        {
            private readonly Stream src;

            public StreamInput(Stream src)
            {
                this.src = src;
            }

            public override int read() => src.ReadByte();

            public override int read(byte[] b, int off, int len)
            {
                if (len == 0)
                    return 0;
                int n = src.Read(b, off, len);
                return n <= 0 ? -1 : n;
            }

            public override void close() => src.Dispose();
        }
    }
}

namespace net.obteren.util.AccessProviders
{
    /// <summary>Reads the data a connection string's Url names.</summary>
    public abstract partial class BaseAccessProvider
    {
        /// <summary>Open the data the connection string's Url names; context is unused.</summary>
        public abstract LoadStream readImport(string connectionString, object context);
    }
}

namespace net.obteren.env
{
    /// <summary>Picks the access provider for a connection string.</summary>
    public static partial class AccessProviderFactory
    {
        public static BaseAccessProvider getAccessProvider(string connectionString) =>
            ObterenReportsDrivers.net.obteren.AccessProviders.FullAccessProviderFactory.GetAccessProvider(connectionString);
    }
}

namespace ObterenReportsDrivers.net.obteren.AccessProviders
{
    /// <summary>An access provider that also describes its connection properties and its need for credentials.</summary>
    public abstract partial class BaseFullAccessProvider : BaseAccessProvider
    {
        /// <summary>A response read from the location, as a .NET stream.</summary>
        public partial class ResponseFull : LoadStream
        {
            public ResponseFull(Stream stream, string contentType) : base(stream)
            {
                ContentType = contentType;
            }

            public string ContentType { get; private set; }
        }

        /// <summary>A property of a connection string that the user may set.</summary>
        public partial class PropertyInfo
        {
            public PropertyInfo(string name, string description, string key, string value, Type type, bool required, string[] choices = null)
            {
                Name = name;
                Description = description;
                Key = key;
                Value = value;
                Type = type;
                Required = required;
                Choices = choices;
            }

            public string Name { get; private set; }
            public string Description { get; private set; }

            /// <summary>The key of the property in the connection string.</summary>
            public string Key { get; private set; }

            public string Value { get; set; }
            public Type Type { get; private set; }
            public bool Required { get; private set; }

            /// <summary>The allowed values; null for any.</summary>
            public string[] Choices { get; private set; }
        }

        /// <summary>True if the location asks for a user name and password that the connection string does not give.</summary>
        public virtual bool NeedCredentials(string connectionString) => false;

        protected static string Url(string connectionString)
        {
            string url = CS.getConnectionStringProperty(connectionString, "Url");
            return url ?? (connectionString != null && !connectionString.Contains("=") ? connectionString : null);
        }
    }

    /// <summary>Picks the access provider for a connection string: http(s) and ftp URLs, else files.</summary>
    public static partial class FullAccessProviderFactory
    {
        public static BaseFullAccessProvider GetAccessProvider(string connectionString)
        {
            string url = CS.getConnectionStringProperty(connectionString, "Url") ?? connectionString;
            if (FileUtils.IsURL(url))
                return new UrlAccessProvider();
            return new FileAccessProvider();
        }
    }

    /// <summary>Reads a file (a path or a file: URL).</summary>
    public partial class FileAccessProvider : BaseFullAccessProvider
    {
        public override LoadStream readImport(string connectionString, object context)
        {
            string url = Url(connectionString);
            if (url == null)
                throw new ArgumentException("The connection string has no Url: " + connectionString);
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                url = new Uri(url).LocalPath;
            return new ResponseFull(new FileStream(FileUtils.FullPath(url), FileMode.Open, FileAccess.Read, FileShare.ReadWrite), null);
        }
    }

    /// <summary>Reads an http(s) or ftp URL, signing in with the connection string's credentials.</summary>
    public partial class UrlAccessProvider : BaseFullAccessProvider
    {
        public override bool NeedCredentials(string connectionString)
        {
            string mode = CS.getConnectionStringProperty(connectionString, "AccessProvider");
            return !string.IsNullOrEmpty(mode) && CS.getConnectionStringProperty(connectionString, "WindowsIdentity") != "true"
                   && string.IsNullOrEmpty(CS.getConnectionStringProperty(connectionString, "Username"));
        }

        public override LoadStream readImport(string connectionString, object context)
        {
            string url = Url(connectionString);
            WebRequest request = WebRequest.Create(url);
            string user = CS.getConnectionStringProperty(connectionString, "Username");
            string mode = CS.getConnectionStringProperty(connectionString, "AccessProvider");
            if (CS.getConnectionStringProperty(connectionString, "WindowsIdentity") == "true")
                request.Credentials = CredentialCache.DefaultCredentials;
            else if (!string.IsNullOrEmpty(user))
            {
                var cred = new NetworkCredential(user, CS.getConnectionStringProperty(connectionString, "Password"),
                    CS.getConnectionStringProperty(connectionString, "Domain"));
                if (request is HttpWebRequest && (string.IsNullOrEmpty(mode) || mode.Equals("Basic", StringComparison.OrdinalIgnoreCase)))
                    // send the credentials with the first request, as a browser does once asked
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                        Encoding.UTF8.GetBytes((string.IsNullOrEmpty(cred.Domain) ? "" : cred.Domain + "\\") + user + ":" + cred.Password));
                var cache = new CredentialCache();
                cache.Add(request.RequestUri, string.IsNullOrEmpty(mode) ? "Basic" : mode, cred);
                request.Credentials = cache;
            }
            string token = CS.getConnectionStringProperty(connectionString, "Token");
            if (request is HttpWebRequest && !string.IsNullOrEmpty(token) && string.IsNullOrEmpty(user))
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;
            WebResponse response = request.GetResponse();
            return new ResponseFull(new ResponseStream(response), response.ContentType);
        }

        /// <summary>The response's stream; closing it closes the response.</summary>
        private sealed class ResponseStream : global::net.obteren.morph.ReadOnlyStream
        {
            private readonly WebResponse response;
            private readonly Stream inner;

            public ResponseStream(WebResponse response)
            {
                this.response = response;
                inner = response.GetResponseStream();
            }

            public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    inner.Dispose();
                    response.Close();
                }
                base.Dispose(disposing);
            }
        }
    }
}
