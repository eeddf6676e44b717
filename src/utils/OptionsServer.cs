/*
 * Holds the tagger's user options and serves them to the rest of the program, reading mostly from
 * the current-user registry. ReadRegistry loads tag formats, framing, locale, debug, credential
 * and database settings into static fields, which the read-only properties then return; until it
 * runs, those properties give the field initializers' defaults. Other properties, such as the
 * template folder, drag-drop mode and the UDT list, read or write the registry on every access.
 * GetProperty and SetProperty share a cached configuration section and look a name up in the
 * config section first, then the current-user key, then the local-machine key. AllRdls and
 * SetGlobalRdls read and write the same list of numbered file and directory values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Kailua.net.obteren.utils;
using Microsoft.Win32;
using net.obteren.xmlreport;
using ObterenInterfaces.net.obteren.datasource;

namespace ElraNo.net.obteren.arrow.utils
{
    /// <summary>
    /// Maintains the registry settings for our tagger.
    /// </summary>
    public static class OptionsServer
    {
        /// <summary>
        /// Defaults used by ReadRegistry when a database key exists but lacks its provider-name or
        /// connection-string value.
        /// </summary>
        public const string PROVIDER_NAME = "System.Data.SqlClient";
        public const string CONNECTION_STRING = "Data Source=localhost\\sqlexpress;Initial Catalog=AutoTag;Integrated Security=True";

        public enum TAG_FORMAT { TEXT, FIELDS, FIELD_2007, CONTROL_2007, PPHYPERLINKS };

        public enum UDT_FRAMING { NONE, BOOKMARK, CONTENT_CONTROL, LOCKED_CONTENT_CONTROL};

        public enum DRAG_DROP_MODE { SAFE, INSERT_DIRECTLY, MAGIC_HTML };

        /// <summary>
        /// Bit flags, so more debug options can be combined with LOG_RUN_REPORT; ReadRegistry sets
        /// or clears only that bit and leaves any other bits as they were.
        /// </summary>
        [Flags]
        public enum DEBUG_MODE
        {
            NONE = 0,
            LOG_RUN_REPORT = 0x01,
        };

        /// <summary>
        /// ReadRegistry maps registry text to these: "encrypt" to ENCRYPTED, "do-not-store" to
        /// DO_NOT_STORE, and anything else, including a missing value, to IN_TEMPLATE.
        /// </summary>
        public enum DATASOURCE_CREDENTIALS
        {
            IN_TEMPLATE,
            ENCRYPTED,
            DO_NOT_STORE
        };

        /// <summary>
        /// Initial values of the fields below hold until ReadRegistry runs; it always resets
        /// tagFormat and tagFormatPPT, but changes the others only when the main current-user key
        /// exists.
        /// </summary>
        private static TAG_FORMAT tagFormat = TAG_FORMAT.FIELDS;

        private static TAG_FORMAT tagFormatPPT = TAG_FORMAT.PPHYPERLINKS;

        private static UDT_FRAMING udtFraming = UDT_FRAMING.NONE;

        private static bool displaySelect = true;

        /// <summary>
        /// Raw text of the "locale" registry value, null when absent; it is not parsed here, unlike
        /// uiLocale.
        /// </summary>
        private static string language;

        /// <summary>
        /// Null until ReadRegistry has found the main key; from then on it is never null, because
        /// an empty setting falls back to "en".
        /// </summary>
        private static CultureInfo uiLocale;

        private static DEBUG_MODE debugMode = DEBUG_MODE.NONE;

        /// <summary>
        /// These stay null or false unless one of the two database keys read at the end of
        /// ReadRegistry exists.
        /// </summary>
        private static string dbProvider;
        private static string dbConnStr;
        private static string emailServer;
        private static string emailAddress;
        private static bool dbMode;

        /// <summary>
        /// Defaults to IN_TEMPLATE, the enum's zero value, when ReadRegistry never finds the main
        /// key.
        /// </summary>
        private static DATASOURCE_CREDENTIALS datasourceCredentials;

        /// <summary>
        /// Cached configuration section shared by GetProperty and SetProperty; while the section is
        /// missing this stays null and the lookup is retried on each call.
        /// </summary>
        private static NameValueCollection coll;

        /// <summary>
        /// Check if the user has changed the settings to select the classic data-connector.
        /// </summary>
        public static bool UseClassicConnector
        {
            get
            {
                // CreateSubKey opens the key and creates it if it is missing, so reading this
                // property can add an empty key to the registry.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Windward Studios\\Auto Tag"))
                {
                    if (key != null)
                    {
                        // Only the exact text "classic" turns this on; a missing value defaults to
                        // "modern", and a non-string value becomes null, so both give false.
                        var value = key.GetValue("datasource-connector", "modern") as string;
                        return value != null && value == "classic";
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The tag format: text, field, or control
        /// </summary>
        public static TAG_FORMAT TagFormat { get { return tagFormat; } }

        /// <summary>
        /// The tag format: text, field, or control
        /// </summary>
        public static global::net.obteren.api.csharp.Report.TAG_STYLE TagStyle
        {
            get
            {
                // Maps the internal format onto the reporting library's style with the same name;
                // PPHYPERLINKS is a slide-only format and falls through to the default branch.
                switch (tagFormat)
                {
                    case TAG_FORMAT.CONTROL_2007:
                        return global::net.obteren.api.csharp.Report.TAG_STYLE.CONTROL_2007;

                    case TAG_FORMAT.FIELD_2007:
                        return global::net.obteren.api.csharp.Report.TAG_STYLE.FIELD_2007;

                    case TAG_FORMAT.FIELDS:
                        return global::net.obteren.api.csharp.Report.TAG_STYLE.FIELDS;

                    case TAG_FORMAT.TEXT:
                        return global::net.obteren.api.csharp.Report.TAG_STYLE.TEXT;

                    // For an unmapped format, for example PPHYPERLINKS, TEXT is returned so
                    // callers always get a usable style.
                    default:
                        Trap.trap();
                        return global::net.obteren.api.csharp.Report.TAG_STYLE.TEXT;
                }
            }
        }

        public static global::net.obteren.api.csharp.Report.TAG_STYLE TagStylePpt
        {
            get
            {
                // Only TEXT and PPHYPERLINKS have slide equivalents; any other format set here
                // gives TEXT.
                switch (tagFormatPPT)
                {
                    case TAG_FORMAT.TEXT:
                        return global::net.obteren.api.csharp.Report.TAG_STYLE.TEXT;

                    case TAG_FORMAT.PPHYPERLINKS:
                        return global::net.obteren.api.csharp.Report.TAG_STYLE.PPHYPERLINK;

                    default:
                        Trap.trap();
                        break;
                }
                return global::net.obteren.api.csharp.Report.TAG_STYLE.TEXT;
            }
        }

        /// <summary>
        /// If true, ignore tag colors.
        /// </summary>
        public static Boolean IgnoreTagColors { get; private set; }

        /// <summary>
        /// User defined framing type for Text with Fields tag presentation style.
        /// </summary>
        public static UDT_FRAMING UdtFraming { get { return udtFraming; } }

        /// <summary>
        /// If true, then display the Select dialog box each time; if false, just use the defaults.
        /// </summary>
        public static bool DisplaySelect { get { return displaySelect; } }

        /// <summary>
        /// Numeric form of DisplaySelect: 2 when the dialog should be shown, 1 when defaults are
        /// used.
        /// </summary>
        public static int IntDisplaySelect
        {
            get { return displaySelect ? 2 : 1; }
        }

        public static string Language { get { return language; } }

        public static CultureInfo UiLocale { get { return uiLocale; } }

        public static DEBUG_MODE DebugMode { get { return debugMode; } }

        public static string DbProvider { get { return dbProvider; } }

        public static string DbConnStr { get { return dbConnStr; } }

        public static string EmailServer { get { return emailServer; } }

        public static string EmailAddress { get { return emailAddress; } }

        public static bool IsDbOn { get { return dbMode; } }

        public static DATASOURCE_CREDENTIALS DatasourceCredentials { get { return datasourceCredentials; } }

        /// <summary>
        /// The folder templates are kept in. null if there is none or it does not exist.
        /// </summary>
        public static DirectoryInfo TemplateDirectory
        {
            get
            {
                // OpenSubKey opens read-only and never creates the key, so without the main key
                // this returns null even if the default folder exists on disk.
                using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(@"Software\Windward Studios\Auto Tag"))
                {
                    if (baseKey == null)
                        return null;
                    // When the value is missing, the default is an "AutoTag" folder under the
                    // user's personal documents folder.
                    string folder = (string)baseKey.GetValue("templates-folder", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "AutoTag"));
                    if (!string.IsNullOrEmpty(folder))
                    {
                        DirectoryInfo dir = new DirectoryInfo(folder);
                        // A configured folder that does not exist on disk is reported as null
                        // rather than created.
                        if (!dir.Exists)
                            return null;
                        return dir;
                    }
                }
                return null;
            }
        }

        public static string TemplateDirectoryName
        {
            get
            {
                DirectoryInfo dir = TemplateDirectory;
                return dir == null ? null : dir.FullName;
            }
        }

        /// <summary>
        /// This reads the current Windows registry values and updates our global variables. 
        /// </summary>
        /// <param name="officeVer">The major version number of the Office install, e.g. Office 2007 returns 12.</param>
        public static void ReadRegistry(int officeVer)
        {
            // These defaults are used when the main key is absent; otherwise they are recomputed
            // below. An officeVer of 12 or more selects the newer field format.
            tagFormat = officeVer >= 12 ? TAG_FORMAT.FIELD_2007 : TAG_FORMAT.FIELDS;
            tagFormatPPT = TAG_FORMAT.PPHYPERLINKS;
            // Settings are applied in a fixed order: the WriteField flag first, then the explicit
            // "tag-format" text, so a recognized tag-format value always wins over WriteField.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Windward Studios\Auto Tag"))  // HKEY_CURRENT_USER
            {
                if (key != null)
                {
                    // Example: with officeVer 12 and WriteField missing, ReadRegBool returns true,
                    // so the format becomes FIELDS and then FIELD_2007; a WriteField of "false"
                    // gives TEXT.
                    tagFormat = ReadRegBool(key, "WriteField", true) ? TAG_FORMAT.FIELDS : TAG_FORMAT.TEXT;
                    if (tagFormat == TAG_FORMAT.FIELDS && officeVer >= 12)
                        tagFormat = TAG_FORMAT.FIELD_2007;
                    IgnoreTagColors = ReadRegBool(key, "ignore.tag.colors", false);
                    // An unrecognized or missing tag-format leaves the format worked out from
                    // WriteField; "office-2007" is accepted as another spelling of "control-2007".
                    switch (key.GetValue("tag-format", string.Empty) as string)
                    {
                        case "text":
                            tagFormat = TAG_FORMAT.TEXT;
                            break;
                        case "fields":
                            tagFormat = TAG_FORMAT.FIELDS;
                            break;
                        case "control-2007":
                        case "office-2007":
                            tagFormat = TAG_FORMAT.CONTROL_2007;
                            break;
                        case "field-2007":
                            tagFormat = TAG_FORMAT.FIELD_2007;
                            break;
                    }

                    // Unrecognized or missing text keeps the PPHYPERLINKS default set at the top
                    // of the method.
                    switch (key.GetValue("tag-format-ppt", string.Empty) as string)
                    {
                        case "text":
                            tagFormatPPT = TAG_FORMAT.TEXT;
                            break;
                        case "hyperlink":
                            tagFormatPPT = TAG_FORMAT.PPHYPERLINKS;
                            break;
                    }

                    // Unknown or missing text leaves udtFraming as it was before this call, which
                    // is NONE on the first call.
                    switch ((key.GetValue("udt-framing", null) as string) ?? string.Empty)
                    {
                        case "none": udtFraming = UDT_FRAMING.NONE; break;
                        case "bookmark": udtFraming = UDT_FRAMING.BOOKMARK; break;
                        // Content-control framing needs officeVer 12 or more; for example, with
                        // officeVer 11 both content-control settings fall back to BOOKMARK.
                        case "content-control": udtFraming = (officeVer < 12) ? UDT_FRAMING.BOOKMARK : UDT_FRAMING.CONTENT_CONTROL; break;
                        case "locked-content-control": udtFraming = (officeVer < 12) ? UDT_FRAMING.BOOKMARK : UDT_FRAMING.LOCKED_CONTENT_CONTROL; break;
                    }
                    // Missing means true, so the Select dialog is shown unless the setting is
                    // explicitly "false".
                    displaySelect = ReadRegBool(key, "DisplaySelect", true);

                    language = key.GetValue("locale", null) as string;
                    var uiLocaleString = key.GetValue("ui-locale", null) as string;
                    // CreateSpecificCulture throws for a name it does not recognize, so an invalid
                    // ui-locale makes ReadRegistry throw at this point, and the settings after it
                    // are not read.
                    uiLocale = !string.IsNullOrEmpty(uiLocaleString) ? CultureInfo.CreateSpecificCulture(uiLocaleString) : null;
                    if (uiLocale == null)
                        uiLocale = CultureInfo.CreateSpecificCulture("en");

                    // Only the exact text "on" sets the run-report bit; any other text, or a
                    // missing value, clears that bit without touching any other flags.
                    if ((key.GetValue("debug-mode", "") as string ?? string.Empty) == "on")
                        debugMode |= DEBUG_MODE.LOG_RUN_REPORT;
                    else
                        debugMode &= ~DEBUG_MODE.LOG_RUN_REPORT;

                    switch ((key.GetValue("datasource-credentials", null) as string) ?? string.Empty)
                    {
                        case "encrypt": datasourceCredentials = DATASOURCE_CREDENTIALS.ENCRYPTED; break;
                        case "do-not-store": datasourceCredentials = DATASOURCE_CREDENTIALS.DO_NOT_STORE; break;
                        default: datasourceCredentials = DATASOURCE_CREDENTIALS.IN_TEMPLATE; break;
                    }
                }
            }
            // The database settings come from two keys read in sequence; when both exist, the
            // local-machine values below overwrite these current-user ones.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Windward Studios\Auto Tag\Arrow"))  // HKEY_CURRENT_USER
            {
                if (key != null)
                {
                    dbProvider = (string)key.GetValue("provider-name", PROVIDER_NAME);
                    dbConnStr = (string)key.GetValue("connection-string", CONNECTION_STRING);
                    emailServer = (string)key.GetValue("email-server", "localhost");
                    emailAddress = (string)key.GetValue("email-address", "you@domain.com");
                    dbMode = (string)key.GetValue("database-mode", "off") == "on";
                }
            }
            // Read last, so its values take precedence; each missing value here gets the same
            // default as in the current-user key, so it also replaces any current-user setting.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Windward Studios\Arrow"))  // HKEY_LOCAL_MACHINE
            {
                if (key != null)
                {
                    dbProvider = (string)key.GetValue("provider-name", PROVIDER_NAME);
                    dbConnStr = (string)key.GetValue("connection-string", CONNECTION_STRING);
                    emailServer = (string)key.GetValue("email-server", "localhost");
                    emailAddress = (string)key.GetValue("email-address", "you@domain.com");
                    dbMode = (string)key.GetValue("database-mode", "off") == "on";
                }
            }
        }

        /// <summary>
        /// Reads a value as a boolean: a missing value gives def, a string is true only if it
        /// equals "true" in any letter case, and any other type, such as a DWORD number, gives def.
        /// </summary>
        internal static bool ReadRegBool(RegistryKey reg, string key, bool def)
        {
            // Passing def as the GetValue default means a missing value comes back as the boxed
            // def, which the bool branch below returns.
            object value = reg.GetValue(key, def);
            if (value == null)
                return def;
            if (value is bool)
                return (bool)value;
            if (!(value is string))
                return def;
            // Example: "True" and "TRUE" give true, while "1" or "yes" give false, not def.
            return ((string)value).ToLower(CultureInfo.InvariantCulture) == "true";
        }

        /// <summary>
        /// Looks a setting up in three places and returns the first string found: the configuration
        /// section, then the current-user key, then the local-machine key; it returns null when
        /// none has it.
        /// </summary>
        public static string GetProperty(string name, string registryLocation = @"Software\Windward Studios\Reporting Engine")
        {
            // The section is loaded once and kept in coll; a null section is fetched again on the
            // next call.
            if (coll == null)
                coll = (NameValueCollection)ConfigurationManager.GetSection("WindwardReports");
            if (coll != null)
            {
                var str2 = coll[name];
                if (str2 != null)
                    return str2;
            }
            // A registry value that is not a string, for example a DWORD, is skipped here and the
            // search continues.
            using (var key = Registry.CurrentUser.OpenSubKey(registryLocation))
            {
                if (key != null)
                {
                    var v = key.GetValue(name);
                    if (v is string)
                        return (string)v;
                }
            }
            using (var key = Registry.LocalMachine.OpenSubKey(registryLocation))
            {
                if (key != null)
                {
                    var v = key.GetValue(name);
                    if (v is string)
                    {
                        global::net.obteren.env.TRAP.trap();
                        return (string)v;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Decides whether to store the value in the current-user key or remove it from there: it
        /// is stored when alwaysWrite is true or when the configuration section or local-machine
        /// key already defines the name; otherwise any current-user value is deleted.
        /// </summary>
        public static void SetProperty(string name, string value, bool alwaysWrite, string registryLocation = @"Software\Windward Studios\Reporting Engine")
        {
            // With alwaysWrite false, a name that is already in the configuration section still
            // forces a write, so the current-user key gets an explicit value.
            if (!alwaysWrite)
            {
                if (coll == null)
                    coll = (NameValueCollection)ConfigurationManager.GetSection("WindwardReports");
                if (coll != null)
                    if (coll[name] != null)
                        alwaysWrite = true;
            }

            // The same check against the local-machine key; the value there is only tested for
            // existence, never changed.
            if (!alwaysWrite)
            {
                using (var key = Registry.LocalMachine.OpenSubKey(registryLocation))
                {
                    if (key != null)
                        if (key.GetValue(name) != null)
                        {
                            global::net.obteren.env.TRAP.trap();
                            alwaysWrite = true;
                        }
                }
            }

            // CreateSubKey makes sure the current-user key exists before a value is written or
            // deleted.
            using (var key = Registry.CurrentUser.CreateSubKey(registryLocation))
            {
                if (key != null)
                    if (!alwaysWrite)
                    {
                        // The value is deleted only if present, so a name that was never set does
                        // not cause an error; later reads then fall through to the local-machine
                        // key, or get null.
                        if (key.GetValue(name) != null)
                            key.DeleteValue(name);
                    }
                    else
                        key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Result of AllRdls: the searched folders, each with its matching files, plus the files
        /// listed one by one.
        /// </summary>
        public class GlobalRdls
        {
            private readonly GlobalRdlFolder[] folders;
            private readonly List<FileUtils.ConnectInfo> files;

            internal GlobalRdls(GlobalRdlFolder[] folders, List<FileUtils.ConnectInfo> files)
            {
                this.folders = folders;
                this.files = files;
            }

            public GlobalRdlFolder[] Folders { get { return folders; } }

            public List<FileUtils.ConnectInfo> Files { get { return files; } }
        }

        /// <summary>
        /// One searched folder and the file paths found in it, after removing files already listed
        /// one by one.
        /// </summary>
        public class GlobalRdlFolder
        {
            private readonly string folder;
            private readonly string[] files;

            internal GlobalRdlFolder(string folder, string[] files)
            {
                this.folder = folder;
                this.files = files;
            }

            public string Folder { get { return folder; } }

            public string[] Files { get { return files; } }
        }

        /// <summary>
        /// Windows registry contains list of folders that contains RDL files and files that 
        /// are not RDL files in the folders.
        /// </summary>
        public static GlobalRdls AllRdls
        {
            get
            {
                // Without the UDTs key the result is two empty collections rather than null.
                using (RegistryKey rdlKey = Registry.CurrentUser.OpenSubKey(@"Software\Windward Studios\Auto Tag\UDTs"))  // HKEY_CURRENT_USER
                {
                    if (rdlKey == null)
                        return new GlobalRdls(new GlobalRdlFolder[0], new List<FileUtils.ConnectInfo>());

                    List<FileUtils.ConnectInfo> files = new List<FileUtils.ConnectInfo>();
                    // Values are read as file0, file1, and so on until the first missing or empty
                    // one, so numbering must have no gaps; SetGlobalRdls writes them that way.
                    for (int i = 0; ; i++)
                    {
                        string file = (rdlKey.GetValue(string.Format("file{0}", i)) as string);
                        if (string.IsNullOrEmpty(file))
                            break;
                        Trap.trap(file.StartsWith(@"\\") || file.StartsWith("//"));
                        // A plain path is stored when there is no ";:;" separator; it is turned
                        // into a full path before it is wrapped.
                        if (!file.Contains(";:;"))
                        {
                            file = FileUtils.FullPath(file);
                            files.Add(new FileUtils.ConnectInfo(file));
                            continue;
                        }
                        Trap.trap();
                        // Separated entries hold url, mode, username and password in that order,
                        // matching the format SetGlobalRdls writes; an entry with fewer than two
                        // parts is skipped.
                        string[] parts = file.Split(new[] { ";:;" }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length < 2)
                            continue;
                        // Enum.Parse throws if the stored mode text does not name a CONNECT_MODE
                        // member.
                        FileUtils.CONNECT_MODE mode = (FileUtils.CONNECT_MODE)Enum.Parse(typeof(FileUtils.CONNECT_MODE), parts[1]);
                        // The fourth part is passed to DecryptCredentials; if that gives no result
                        // or no password, the stored text itself is used as the password.
                        files.Add(new FileUtils.ConnectInfo(parts[0], mode,
                            parts.Length >= 3 ? parts[2] : null,
                            parts.Length >= 4 ? (MiscUtils.DecryptCredentials(parts[3])?.Password ?? parts[3]) : null));
                    }

                    // Read additional folders for UDTs
                    List<GlobalRdlFolder> rdlFolders = new List<GlobalRdlFolder>();
                    // Directories use the same numbered, stop-at-first-gap scheme; a listed
                    // directory that no longer exists is skipped without ending the loop.
                    for (int i = 0; ; i++)
                    {
                        string dirName = rdlKey.GetValue(string.Format("directory{0}", i)) as string;
                        if (string.IsNullOrEmpty(dirName))
                            break;
                        Trap.trap(dirName.StartsWith(@"\\") || dirName.StartsWith("//"));
                        // GetFullPath resolves a relative entry against the current working
                        // directory.
                        dirName = Path.GetFullPath(dirName);
                        if (!Directory.Exists(dirName))
                            continue;
                        // The explicit file list is passed in so that a file both listed and
                        // inside a searched folder appears only once, in Files.
                        rdlFolders.Add(BuildGlobalRdlFolder(dirName, files));
                    }
                    return new GlobalRdls(rdlFolders.ToArray(), files);
                }
            }
        }

        /// <summary>
        /// Creates a GlobalRdlFolder from the given folder, excluding the given files.
        /// </summary>
        public static GlobalRdlFolder BuildGlobalRdlFolder(string dirName, List<FileUtils.ConnectInfo> excludedFiles)
        {
            // The "*.rdl?" pattern can return names with other extensions that start with .rdl, so
            // the lowercase suffix check afterward keeps only .rdl and .rdlx; excluded files are
            // matched by comparing their Url exactly, case included, with the full file name.
            var allFiles = Directory.GetFiles(dirName, "*.rdl?");
            return new GlobalRdlFolder(dirName,
                allFiles
                .Where(filename => excludedFiles.Find(ef => ef.Url == filename) == null)
                .Select(filename => new { filename, lcName = filename.ToLower() })
                .Where(a => a.lcName.EndsWith(".rdl") || a.lcName.EndsWith(".rdlx"))
                .Select(a => a.filename)
                .ToArray());
        }

        /// <summary>
        /// Set the lists of directories and files to search for RDL and RDLX files as UDTs.
        /// </summary>
        /// <param name="folders">Directories to search.</param>
        /// <param name="files">Files that plain directory searching would not find.</param>
        public static void SetGlobalRdls(string[] folders, List<FileUtils.ConnectInfo> files)
        {
            // The whole UDTs subkey is deleted before writing; otherwise a longer earlier list
            // would leave entries such as file5 that AllRdls would still read.
            using (RegistryKey keyBase = Registry.CurrentUser.CreateSubKey(@"Software\Windward Studios\Auto Tag"))
            {
                // delete current list
                if (keyBase != null)
                {
                    // The opened handle is closed before DeleteSubKeyTree removes the key.
                    using (RegistryKey curUdts = keyBase.OpenSubKey("UDTs"))
                    {
                        if (curUdts != null)
                        {
                            curUdts.Close();
                            keyBase.DeleteSubKeyTree("UDTs");
                        }
                    }
                }
            }
            // Both sorts reorder the caller's array and list in place.
            Array.Sort(folders);
            files.Sort();
            using (RegistryKey udtKey = Registry.CurrentUser.CreateSubKey(@"Software\Windward Studios\Auto Tag\UDTs"))  // HKEY_CURRENT_USER
            {
                if (udtKey == null)
                    return;
                // Indexes run from 0 without gaps, which is what the reading loops in AllRdls
                // expect.
                for (int i = 0; i < folders.Length; i++)
                    udtKey.SetValue(string.Format("directory{0}", i), folders[i]);
                // Entries with mode NO_PASSWORD are stored as a plain path; all others are stored
                // in the separated four-part form.
                for (int i = 0; i < files.Count; i++)
                    if (files[i].Mode == FileUtils.CONNECT_MODE.NO_PASSWORD)
                        udtKey.SetValue(string.Format("file{0}", i), files[i].Url);
                    else
                    {
                        Trap.trap();
                        // An empty or null password is stored as-is; only a non-empty one goes
                        // through EncryptCredentials, whose result AllRdls passes back to
                        // DecryptCredentials.
                        udtKey.SetValue(string.Format("file{0}", i), string.Format("{0};:;{1};:;{2};:;{3}", files[i].Url, files[i].Mode, files[i].Username,
                            string.IsNullOrEmpty(files[i].Password) ? files[i].Password : MiscUtils.EncryptCredentials(files[i].Username, files[i].Password)));
                    }
            }
        }

        /// <summary>
        /// Get the datasource parameterization mode.
        /// </summary>
        public static DataSourceWrapper.PARAM_MODE DatasourceParameters
        {
            get
            {
                // Goes through GetProperty, so the configuration section, then the current-user
                // and then the local-machine registry are checked; missing or unknown text gives
                // PARAMETERS.
                var s = GetProperty("sql.parameters");
                if (!string.IsNullOrEmpty(s))
                    switch (s)
                    {
                        case "substitution":
                            return DataSourceWrapper.PARAM_MODE.SUBSTITUTION;
                        case "parameters":
                            return DataSourceWrapper.PARAM_MODE.PARAMETERS;
                        case "parameters.always":
                            return DataSourceWrapper.PARAM_MODE.PARAMETERS_ALWAYS;
                    }
                //default to "parameters"
                return DataSourceWrapper.PARAM_MODE.PARAMETERS;
            }

            set
            {
                // SUBSTITUTION and PARAMETERS_ALWAYS are always written; PARAMETERS is the
                // default, so it is written with alwaysWrite false.
                switch (value)
                {
                    case DataSourceWrapper.PARAM_MODE.SUBSTITUTION:
                        SetProperty("sql.parameters", "substitution", true);
                        break;
                    case DataSourceWrapper.PARAM_MODE.PARAMETERS_ALWAYS:
                        SetProperty("sql.parameters", "parameters.always", true);
                        break;
                    //default to "parameters"
                    default:
                        // Example: when neither the configuration section nor the local-machine
                        // key defines sql.parameters, SetProperty deletes the current-user value,
                        // and the getter still returns PARAMETERS by default.
                        SetProperty("sql.parameters", "parameters", false);
                        break;
                }
            }
        }

        /// <summary>
        /// The currently installed javelin version was tested and works with this tagger. 
        /// set false when updating Word and PowerPoint. Set true when Javelin is updated and tested with the update to Word or PowerPoint.
        /// </summary>
        public static bool IsJavelinValid
        {
            get
            {
                using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(@"Software\Windward Studios\Auto Tag"))
                {
                    if (baseKey == null)
                        return false;
                    // A missing value casts to null, TryParse fails, and the property reads false;
                    // a non-string value would make the cast throw.
                    var sb = (string)baseKey.GetValue("javelin-valid");
                    bool b;
                    return Boolean.TryParse(sb, out b) && b;
                }
            }

            set
            {
                // Opened writable but not created, so setting the property does nothing when the
                // main key does not exist; SetValue stores the bool as its text, "True" or
                // "False", which the getter parses back.
                using (var baseKey = Registry.CurrentUser.OpenSubKey(@"Software\Windward Studios\Auto Tag", true))
                {
                    if (baseKey != null)
                        baseKey.SetValue("javelin-valid", value);
                }
            }
        }

        /// <summary>
        /// For the database connection, set if we save the userid/password as well. If false, we:
        /// 1) do not save the connection username/password to the registry.
        /// 2) prompt the user for the username/password prior to connecting to the database.
        /// </summary>
        public static bool IsSaveConnectionInfo
        {
            get
            {
                using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(@"Software\Windward Studios\Auto Tag"))
                {
                    if (baseKey == null)
                        return true;
                    var sb = (string)baseKey.GetValue("save-full-connection");
                    bool b;
                    var res = Boolean.TryParse(sb, out b);
                    // Defaults to true: only text that parses as false turns saving off; a missing
                    // key, a missing value or unparsable text all give true.
                    return !res || b;
                }
            }
        }

        public static string AssmVersion
        {
            get
            {
                // The version is taken by parsing the running assembly's full name and is
                // formatted as four dot-separated numbers.
                var fullName = Assembly.GetExecutingAssembly().FullName;
                AssemblyName shortName = new AssemblyName(fullName);
                return String.Format("{0}.{1}.{2}.{3}", shortName.Version.Major, shortName.Version.Minor, shortName.Version.Build, shortName.Version.Revision);
            }
        }

        public static int AssmMajorVersion
        {
            get
            {
                var fullName = Assembly.GetExecutingAssembly().FullName;
                AssemblyName shortName = new AssemblyName(fullName);
                return shortName.Version.Major;
            }
        }

        /// <summary>
        /// Compare two version numverics (x.y.x.z), and return if they are the same, or if the first is newer/olden than the second.
        /// </summary>
        /// <param name="ver1"></param>
        /// <param name="ver2"></param>
        /// <returns>0 if the same, 1 if the first one is newer, -1 if the second is newer</returns>
        public static int VersionCompare(String ver1, String ver2)
        {
            // Compares part by part as numbers, not as text; for example "1.10" against "1.9"
            // compares 10 with 9 and returns 1.
            if (ver1 == ver2)
                return 0;
            int pos1 = 0, pos2 = 0;
            // Each pass parses the numbers up to the next dot, or to the end, in both strings; a
            // part that is not a number makes int.Parse throw.
            while (pos1 < ver1.Length && pos2 < ver2.Length)
            {
                int posText1 = ver1.IndexOf('.', pos1);
                if (posText1 == -1)
                    posText1 = ver1.Length;
                int posText2 = ver2.IndexOf('.', pos2);
                if (posText2 == -1)
                    posText2 = ver2.Length;
                var text1 = int.Parse(ver1.Substring(pos1, posText1 - pos1));
                var text2 = int.Parse(ver2.Substring(pos2, posText2 - pos2));
                if (text1 > text2)
                    return 1;
                if (text1 < text2)
                    return -1;
                // Moving past the dot can put a position one beyond the end of the string, which
                // ends the loop.
                pos1 = posText1 + 1;
                pos2 = posText2 + 1;
            }
            if (pos1 < ver1.Length && ver1.Substring(pos1).Split('.').Any(s => int.Parse(s) != 0))
                return 1;
            if (pos2 < ver2.Length && ver2.Substring(pos2).Split('.').Any(s => int.Parse(s) != 0))
                return -1;
            return 0;
        }

        /// <summary>
        /// How drag-and-drop should insert templates into the document.
        /// </summary>
        public static DRAG_DROP_MODE DragDropMode
        {
            get
            {
                // A missing key, a missing value or unrecognized text all give INSERT_DIRECTLY.
                using (RegistryKey baseKey = Registry.CurrentUser.OpenSubKey(@"Software\Windward Studios\Auto Tag"))
                {
                    if (baseKey == null)
                        return DRAG_DROP_MODE.INSERT_DIRECTLY;
                    switch (baseKey.GetValue("drag-drop-mode", string.Empty) as string)
                    {
                        case "safe":
                            return DRAG_DROP_MODE.SAFE;
                        case "insert-directly":
                            return DRAG_DROP_MODE.INSERT_DIRECTLY;
                        case "magic-html":
                            return DRAG_DROP_MODE.MAGIC_HTML;
                    }
                }
                return DRAG_DROP_MODE.INSERT_DIRECTLY;
            }
        }
    }
}
