// Stand-in for the reporting engine's file and URL utilities, as this library calls them.
using System;
using System.IO;
using System.Linq;
using System.Xml;
using CS = net.obteren.util.StringUtils;

namespace Kailua.net.obteren.utils
{
    /// <summary>Paths and URLs: telling them apart, making them full or relative, opening them.</summary>
    public static partial class FileUtils
    {
        /// <summary>How a file at a URL is signed in to.</summary>
        public enum CONNECT_MODE { Null, NONE, NO_PASSWORD, BASIC, WINDOWS_AUTH, IDENTITY, ABSOLUTE_PATH }

        /// <summary>The kind of location a name is.</summary>
        public enum FilenameType { UNKNOWN, FILE, WINDOWS_UNC, URL }

        /// <summary>A file (URL or path) and how to sign in to read it.</summary>
        public partial class ConnectInfo : IComparable<ConnectInfo>, IComparable
        {
            public ConnectInfo(string url) : this(url, CONNECT_MODE.NONE, null, null) { }

            public ConnectInfo(string url, CONNECT_MODE mode, string username, string password)
            {
                Url = url;
                Mode = mode;
                Username = username;
                Password = password;
            }

            public string Url { get; private set; }
            public CONNECT_MODE Mode { get; private set; }
            public string Username { get; private set; }
            public string Password { get; private set; }

            public int CompareTo(ConnectInfo other) => string.Compare(Url, other?.Url, StringComparison.OrdinalIgnoreCase);

            public int CompareTo(object obj) => CompareTo(obj as ConnectInfo);

            public override string ToString() => Url;
        }

        /// <summary>True for a URL with a scheme of its own (http, https, ftp...), false for a path or a file: URL.</summary>
        public static bool IsURL(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            int colon = name.IndexOf(':');
            // "c:\..." is a drive, not a scheme
            if (colon < 2)
                return false;
            string scheme = name.Substring(0, colon).ToLowerInvariant();
            return scheme != "file" && scheme.All(ch => char.IsLetterOrDigit(ch) || ch == '+' || ch == '-' || ch == '.')
                   && name.Length > colon + 2 && name.Substring(colon + 1, 2) == "//";
        }

        public static FilenameType GetFilesystemType(string name)
        {
            if (string.IsNullOrEmpty(name))
                return FilenameType.UNKNOWN;
            if (name.StartsWith(@"\\") || name.StartsWith("//"))
                return FilenameType.WINDOWS_UNC;
            if (IsURL(name))
                return FilenameType.URL;
            return name.IndexOfAny(Path.GetInvalidPathChars()) < 0 ? FilenameType.FILE : FilenameType.UNKNOWN;
        }

        /// <summary>A file path made full; URLs and other locations are returned as they are.</summary>
        public static string FullPath(string name)
        {
            if (string.IsNullOrEmpty(name) || IsURL(name) || GetFilesystemType(name) != FilenameType.FILE || HasPrefix(name))
                return name;
            try
            {
                return Path.GetFullPath(name);
            }
            catch (Exception)
            {
                return name;
            }
        }

        public static bool IsPathRooted(string name) => IsURL(name) || HasPrefix(name) || (!string.IsNullOrEmpty(name) && Path.IsPathRooted(name));

        /// <summary>The name combined with the directory (or URL) when it is relative.</summary>
        public static string CombineFullPath(string directory, string name)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(directory) || IsPathRooted(name))
                return FullPath(name);
            if (IsURL(directory))
                return UrlCombine(directory, name.Replace('\\', '/'));
            return FullPath(Path.Combine(directory, name));
        }

        /// <summary>The name relative to the directory when both are files on the same root; else the name.</summary>
        public static string RelativePath(string directory, string name)
        {
            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(name) || IsURL(name) || HasPrefix(name) || !Path.IsPathRooted(name))
                return name;
            try
            {
                string dir = Path.GetFullPath(directory);
                if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    dir += Path.DirectorySeparatorChar;
                Uri from = new Uri(dir), to = new Uri(Path.GetFullPath(name));
                if (from.Scheme != to.Scheme || !string.Equals(Path.GetPathRoot(dir), Path.GetPathRoot(to.LocalPath), StringComparison.OrdinalIgnoreCase))
                    return name;
                string rel = Uri.UnescapeDataString(from.MakeRelativeUri(to).ToString());
                return rel.Replace('/', Path.DirectorySeparatorChar);
            }
            catch (Exception)
            {
                return name;
            }
        }

        public static string GetDirectoryName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            if (IsURL(name))
                return name.Substring(0, name.LastIndexOf('/') + 1);
            return Path.GetDirectoryName(name);
        }

        public static bool DirectoryExists(string name) => !IsURL(name) && Directory.Exists(name);

        /// <summary>The URL with the relative part appended, one '/' between them.</summary>
        public static string UrlCombine(string baseUrl, string relative)
        {
            if (string.IsNullOrEmpty(baseUrl))
                return relative;
            if (string.IsNullOrEmpty(relative))
                return baseUrl;
            return baseUrl.TrimEnd('/') + "/" + relative.TrimStart('/');
        }

        /// <summary>Open a file or a URL (without credentials) for reading.</summary>
        public static Stream GetStream(string name)
        {
            var provider = ObterenReportsDrivers.net.obteren.AccessProviders.FullAccessProviderFactory.GetAccessProvider(name);
            return provider.readImport(CS.updateConnectionStringProperty("", "Url", name), null).GetResponseStream();
        }

        /// <summary>The name with each character a file name may not hold (and with replaceSpaces, each space) made '_'.</summary>
        public static string MakeValidFileName(string name, bool replaceSpaces)
        {
            char[] bad = Path.GetInvalidFileNameChars().Concat(new[] { ':', '*', '?', '"', '<', '>', '|', '/', '\\' }).ToArray();
            return new string((name ?? "").Select(ch => bad.Contains(ch) || (replaceSpaces && ch == ' ') ? '_' : ch).ToArray());
        }

        /// <summary>"self:" (in the template), "zip:" and "file:" names are left as they are.</summary>
        private static bool HasPrefix(string name) =>
            name.StartsWith("self:", StringComparison.OrdinalIgnoreCase) || name.StartsWith("zip:", StringComparison.OrdinalIgnoreCase)
            || name.StartsWith("file:", StringComparison.OrdinalIgnoreCase);
    }
}

namespace Kailua.net.obteren.utils.xml
{
    /// <summary>Opens an XML document from a file or a URL.</summary>
    public static partial class XmlFileOpen
    {
        /// <summary>Load the document, signing in as the mode says.</summary>
        public static XmlDocument XmlDocumentOpen(string url, string domain, FileUtils.CONNECT_MODE mode, string username, string password)
        {
            string cs = CS.updateConnectionStringProperty("", "Url", url);
            switch (mode)
            {
                case FileUtils.CONNECT_MODE.IDENTITY:
                    cs = CS.updateConnectionStringProperty(cs, "WindowsIdentity", "true");
                    break;
                case FileUtils.CONNECT_MODE.BASIC:
                case FileUtils.CONNECT_MODE.WINDOWS_AUTH:
                    cs = CS.updateConnectionStringProperty(cs, "AccessProvider", mode == FileUtils.CONNECT_MODE.BASIC ? "Basic" : "Negotiate");
                    cs = CS.updateConnectionStringProperty(cs, "Domain", string.IsNullOrEmpty(domain) ? null : domain);
                    cs = CS.updateConnectionStringProperty(cs, "Username", username);
                    cs = CS.updateConnectionStringProperty(cs, "Password", password);
                    break;
            }
            var provider = ObterenReportsDrivers.net.obteren.AccessProviders.FullAccessProviderFactory.GetAccessProvider(cs);
            using (var stream = provider.readImport(cs, null))
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(stream.GetResponseStream());
                return doc;
            }
        }
    }
}
