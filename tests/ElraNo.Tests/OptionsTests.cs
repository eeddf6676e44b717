/*
 * Exercises the add-in's option stores: the UI options object kept by OptionsSaver as XML in a
 * per-user folder, the grid bindings built from OptionDisplay attributes, and the OptionsServer
 * settings kept in the current user's registry. The tests write real files and registry values.
 * Each one records what it will change before it starts, then restores or deletes it in a finally
 * block or a disposable helper. Private statics are reached by reflection, to force a reload from
 * disk and to put values back for the tests that follow. These are the UIOptions singleton field
 * and OptionsServer's setting fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using ElraNo.net.obteren.arrow.utils;
using ElraNo.net.obteren.arrow.utils.options;
using Kailua.net.obteren.utils;
using Microsoft.Win32;
using ObterenInterfaces.net.obteren.datasource;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>The UI options file: UIOptions, both savers of OptionsSaver and the options grid's bindings.</summary>
    public class UiOptionsTests
    {
        /// <summary>Where the savers keep a file of this name (their own folder under the local application data).</summary>
        private static string SaverPath(string name) =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Obteren/AutoTag/" + name;

        /// <summary>
        /// Round trip through the singleton: set four options, save, drop the cached instance and
        /// let Instance load a new one from the file.
        /// </summary>
        [Fact]
        public void UiOptionsAreSavedToTheOptionsFileAndReadBack()
        {
            string path = SaverPath("ui-options.xml");
            // Keeps any existing user file's text so the finally block can put it back; null means
            // there was none, and the file this test creates is deleted instead.
            string before = File.Exists(path) ? File.ReadAllText(path) : null;
            // The private static singleton field; clearing it makes the next Instance access build
            // a new object from the saved file.
            FieldInfo instance = typeof(UIOptions).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                UIOptions options = UIOptions.Instance;
                options.KeepPodBinOpen = true;
                options.UsePodStylesWhenInserting = false;
                options.UpdateTagsOnDatasourceRename = OptionState.False;
                options.LastOutputType = "pdf";
                options.SaveSettings();

                Assert.Equal("at-ui-options", XDocument.Load(path).Root.Name.LocalName);
                // Without this reset Instance would return the same object and the asserts would
                // not touch the file at all; the NotSame check below confirms a fresh object was
                // built.
                instance.SetValue(null, null);
                UIOptions read = UIOptions.Instance;
                Assert.NotSame(options, read);
                Assert.True(read.KeepPodBinOpen);
                Assert.False(read.UsePodStylesWhenInserting);
                Assert.Equal(OptionState.False, read.UpdateTagsOnDatasourceRename);
                // LastOutputType was set before saving yet comes back null, so that property is
                // not part of what the saver writes.
                Assert.Null(read.LastOutputType);
            }
            finally
            {
                if (before == null)
                    File.Delete(path);
                else
                    File.WriteAllText(path, before);
                // Clears the singleton again so later tests do not see the values this test set.
                instance.SetValue(null, null);
            }
        }

        /// <summary>
        /// A truncated XML file must not make loading throw; the defaults come back instead:
        /// KeepPodBinOpen false, UsePodStylesWhenInserting true and the three-state option NotSet.
        /// </summary>
        [Fact]
        public void AFileThatIsNoOptionsGivesTheDefaults()
        {
            // A GUID suffix keeps the file apart from the real options file; it is written as this
            // name plus ".xml", while Load is given the bare name.
            string name = "ui-options-" + Guid.NewGuid().ToString("N");
            // File.WriteAllText does not create folders, so the saver's folder is made first in
            // case nothing has been saved on this machine yet.
            Directory.CreateDirectory(Path.GetDirectoryName(SaverPath(name)));
            File.WriteAllText(SaverPath(name + ".xml"), "<at-ui-options><KeepPodBinOpen>yes?");
            try
            {
                UIOptions read = (UIOptions)OptionsSaver.Default().Load(typeof(UIOptions), name);
                Assert.False(read.KeepPodBinOpen);
                Assert.True(read.UsePodStylesWhenInserting);
                Assert.Equal(OptionState.NotSet, read.UpdateTagsOnDatasourceRename);
            }
            finally
            {
                File.Delete(SaverPath(name + ".xml"));
            }
        }

        [DataContract]
        public class ContractOptions
        {
            [DataMember] public string Server { get; set; }
            [DataMember] public int Port { get; set; }
        }

        /// <summary>
        /// OptionsSaver.Default(type) picks the format from the type: a [DataContract] class is
        /// written by the data contract serializer, UIOptions in its own format with the
        /// at-ui-options root.
        /// </summary>
        [Fact]
        public void TheSaverFollowsTheTypesContract()
        {
            string name = "contract-" + Guid.NewGuid().ToString("N") + ".xml";
            try
            {
                OptionsSaver.Default(typeof(ContractOptions)).Save(new ContractOptions { Server = "db1", Port = 3306 }, name);
                // a data contract is written in the data contract namespace, not as XmlSerializer would write it
                Assert.Equal("http://schemas.datacontract.org/2004/07/ElraNo.Tests",
                    XDocument.Load(SaverPath(name)).Root.Name.NamespaceName);
                var read = (ContractOptions)OptionsSaver.Default(typeof(ContractOptions)).Load(typeof(ContractOptions), name);
                Assert.Equal("db1", read.Server);
                Assert.Equal(3306, read.Port);

                // The same file name is then overwritten through UIOptions' saver, so one file
                // name can hold either format depending on the saver asked for.
                OptionsSaver.Default(typeof(UIOptions)).Save(new UIOptions { KeepPodBinOpen = true }, name);
                Assert.Equal("at-ui-options", XDocument.Load(SaverPath(name)).Root.Name.LocalName);
                Assert.True(((UIOptions)OptionsSaver.Default(typeof(UIOptions)).Load(typeof(UIOptions), name)).KeepPodBinOpen);
            }
            finally
            {
                File.Delete(SaverPath(name));
            }
        }

        public class NamedOptions
        {
            [OptionDisplay(Category = "Look", Name = "Tag colour", Description = "Colour of the tags")]
            public string TagColour { get; set; } = "blue";
        }

        /// <summary>
        /// GetPropertyAttributes returns one binding per property carrying OptionDisplay;
        /// LastOutputType is not among the four expected names.
        /// </summary>
        [Fact]
        public void TheOptionsGridShowsOnlyMarkedPropertiesAndWritesBack()
        {
            var options = new UIOptions();
            List<OptionPropertyBinding> bindings = OptionDisplayAttribute.GetPropertyAttributes(options);

            // The names are sorted before comparing so the test does not depend on the order in
            // which reflection lists the properties.
            Assert.Equal(new[] { "KeepPodBinOpen", "UpdateTagsOnDatasourceRename", "UseOfficeForOutput", "UsePodStylesWhenInserting" },
                bindings.Select(b => b.Name).OrderBy(n => n));
            OptionPropertyBinding styles = bindings.Single(b => b.Name == "UsePodStylesWhenInserting");
            Assert.Equal("PODs", styles.Category);
            // Value is an object, so a boxed bool is compared; true is UsePodStylesWhenInserting's
            // default on a new instance.
            Assert.Equal(true, styles.Value);
            // SetValue writes through to the bound options object, as the next assert shows.
            styles.SetValue(false);
            Assert.False(options.UsePodStylesWhenInserting);

            // When the attribute sets Name, the binding shows that display name instead of the
            // property name, and Value reads the property's current value.
            OptionPropertyBinding named = OptionDisplayAttribute.GetPropertyAttributes(new NamedOptions()).Single();
            Assert.Equal("Tag colour", named.Name);
            Assert.Equal("Colour of the tags", named.Description);
            Assert.Equal("blue", named.Value);
        }
    }

    /// <summary>The add-in's options kept in the registry (Mono's registry here).</summary>
    public class OptionsServerTests
    {
        /// <summary>The engine's settings key, as OptionsServer.GetProperty names it; the add-in's keys sit beside it.</summary>
        private static readonly string EngineKey =
            (string)typeof(OptionsServer).GetMethod("GetProperty").GetParameters()[1].DefaultValue;

        /// <summary>
        /// The add-in's key is the engine key's parent plus "\Auto Tag": for an engine key
        /// "A\B\Engine" the last backslash is at index 3, giving "A\B\Auto Tag".
        /// </summary>
        private static readonly string AutoTagKey = EngineKey.Substring(0, EngineKey.LastIndexOf('\\')) + @"\Auto Tag";

        /// <summary>Sets values under a key of the current user and puts the earlier ones back when disposed (the key is shared with other tests: nothing else is touched).</summary>
        private sealed class RegistryValues : IDisposable
        {
            private readonly string key;
            /// <summary>
            /// Each name's value before the test; null for a name that had no value, which Dispose
            /// turns into a deletion.
            /// </summary>
            private readonly Dictionary<string, object> earlier = new Dictionary<string, object>();

            /// <summary>
            /// nameValues is read as pairs, name then value, so it needs an even length; every
            /// value is written as a string.
            /// </summary>
            public RegistryValues(string key, params string[] nameValues)
            {
                this.key = key;
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                {
                    // i steps by 2: with ("tag-format", "text", "locale", "en-US") it sets
                    // tag-format, then locale.
                    for (int i = 0; i < nameValues.Length; i += 2)
                    {
                        // Read before SetValue, otherwise the test's own value would be recorded
                        // as the earlier one.
                        earlier[nameValues[i]] = k.GetValue(nameValues[i]);
                        k.SetValue(nameValues[i], nameValues[i + 1]);
                    }
                    // Pushes the new values to the store before the code under test opens the key
                    // itself.
                    k.Flush();
                }
            }

            public void Dispose()
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                {
                    // DeleteValue is called with throwOnMissingValue false, so a value already
                    // removed by the code under test does not throw.
                    foreach (var pair in earlier)
                        if (pair.Value == null)
                            k.DeleteValue(pair.Key, false);
                        else
                            k.SetValue(pair.Key, pair.Value);
                    k.Flush();
                }
            }
        }

        /// <summary>Runs a test of ReadRegistry and puts the add-in's settings back as they were, for the other tests.</summary>
        private static void KeepingSettings(Action test)
        {
            // The private statics ReadRegistry fills; IgnoreTagColors is an auto-property, so it
            // is reached through its backing field name.
            var names = new[] { "tagFormat", "tagFormatPPT", "udtFraming", "displaySelect", "language", "uiLocale", "debugMode",
                "datasourceCredentials", "<IgnoreTagColors>k__BackingField" };
            FieldInfo[] fields = names.Select(n => typeof(OptionsServer).GetField(n, BindingFlags.NonPublic | BindingFlags.Static)).ToArray();
            // Snapshot taken before the test runs, so the finally block restores the previous
            // values even when an assert fails.
            object[] values = fields.Select(f => f.GetValue(null)).ToArray();
            try
            {
                test();
            }
            finally
            {
                for (int i = 0; i < fields.Length; i++)
                    fields[i].SetValue(null, values[i]);
            }
        }

        /// <summary>
        /// Each registry value maps onto one setting and its text is parsed: both "False" and
        /// "TRUE" become bools, "on" becomes LOG_RUN_REPORT, and hyphenated names become enum
        /// members.
        /// </summary>
        [Fact]
        public void ReadRegistryTakesTheAddInsSettings() => KeepingSettings(() =>
        {
            using (new RegistryValues(AutoTagKey, "tag-format", "text", "udt-framing", "locked-content-control",
                       "DisplaySelect", "False", "ignore.tag.colors", "TRUE", "locale", "en-US", "ui-locale", "fr-FR",
                       "debug-mode", "on", "datasource-credentials", "do-not-store"))
            {
                // With 12 the text format and locked framing asked for are taken as given; the
                // next test shows that a lower number changes them.
                OptionsServer.ReadRegistry(12);
                Assert.Equal(OptionsServer.TAG_FORMAT.TEXT, OptionsServer.TagFormat);
                Assert.Equal(OptionsServer.UDT_FRAMING.LOCKED_CONTENT_CONTROL, OptionsServer.UdtFraming);
                Assert.False(OptionsServer.DisplaySelect);
                Assert.True(OptionsServer.IgnoreTagColors);
                Assert.Equal("en-US", OptionsServer.Language);
                Assert.Equal("fr-FR", OptionsServer.UiLocale.Name);
                Assert.Equal(OptionsServer.DEBUG_MODE.LOG_RUN_REPORT, OptionsServer.DebugMode);
                Assert.Equal(OptionsServer.DATASOURCE_CREDENTIALS.DO_NOT_STORE, OptionsServer.DatasourceCredentials);
            }
        });

        /// <summary>
        /// With tag-format empty and WriteField true the result depends on the number passed: 11
        /// gives FIELDS and turns content-control framing into BOOKMARK, while 12 gives FIELD_2007
        /// and keeps CONTENT_CONTROL; "off" gives DEBUG_MODE.NONE.
        /// </summary>
        [Fact]
        public void OldOfficeGetsFieldsAndBookmarks() => KeepingSettings(() =>
        {
            using (new RegistryValues(AutoTagKey, "tag-format", "", "WriteField", "true", "udt-framing", "content-control",
                       "debug-mode", "off"))
            {
                OptionsServer.ReadRegistry(11);
                Assert.Equal(OptionsServer.TAG_FORMAT.FIELDS, OptionsServer.TagFormat);
                Assert.Equal(OptionsServer.UDT_FRAMING.BOOKMARK, OptionsServer.UdtFraming);
                Assert.Equal(OptionsServer.DEBUG_MODE.NONE, OptionsServer.DebugMode);

                OptionsServer.ReadRegistry(12);
                Assert.Equal(OptionsServer.TAG_FORMAT.FIELD_2007, OptionsServer.TagFormat);
                Assert.Equal(OptionsServer.UDT_FRAMING.CONTENT_CONTROL, OptionsServer.UdtFraming);
            }
        });

        /// <summary>
        /// SetGlobalRdls stores folder and file lists under the add-in key's UDTs subkey, and
        /// AllRdls reads them back, listing the .rdl and .rdlx files found in each folder.
        /// </summary>
        [Fact]
        public void UdtFoldersAndFilesListsAreReplacedAndReadBack()
        {
            string dir = TestSettings.NewFolder();
            // Five files: two to be found by the folder scan, one .txt and one .rdlc that the scan
            // does not list, and one that is also listed as a file.
            foreach (string f in new[] { "a.rdl", "b.rdlx", "c.txt", "d.rdlc", "listed.rdl" })
                File.WriteAllText(Path.Combine(dir, f), "<Report/>");
            string listed = Path.Combine(dir, "listed.rdl");
            try
            {
                // a longer list first: the second one replaces it whole
                Directory.CreateDirectory(Path.Combine(dir, "older"));
                // Three folders and three files, of which "old" does not exist; none of this may
                // remain after the second call.
                OptionsServer.SetGlobalRdls(new[] { dir, Path.Combine(dir, "old"), Path.Combine(dir, "older") },
                    new List<FileUtils.ConnectInfo>
                    {
                        new FileUtils.ConnectInfo(Path.Combine(dir, "old.rdl")), new FileUtils.ConnectInfo(listed),
                        new FileUtils.ConnectInfo(Path.Combine(dir, "old2.rdl"))
                    });
                // The second call has fewer entries, so if it only overwrote by index, the first
                // call's third folder and file would survive.
                OptionsServer.SetGlobalRdls(new[] { Path.Combine(dir, "missing"), dir },
                    new List<FileUtils.ConnectInfo>
                    {
                        new FileUtils.ConnectInfo(listed),
                        new FileUtils.ConnectInfo("http://127.0.0.1/x.rdl", FileUtils.CONNECT_MODE.BASIC, "ann", "secret")
                    });

                OptionsServer.GlobalRdls rdls = OptionsServer.AllRdls;
                // An ordinal sort gives a fixed order for the two entries whatever the culture.
                Assert.Equal(new[] { listed, "http://127.0.0.1/x.rdl" }, rdls.Files.Select(f => f.Url).OrderBy(u => u, StringComparer.Ordinal));
                FileUtils.ConnectInfo web = rdls.Files.Single(f => f.Url.StartsWith("http"));
                Assert.Equal(FileUtils.CONNECT_MODE.BASIC, web.Mode);
                Assert.Equal("ann", web.Username);
                Assert.Equal("secret", web.Password);
                // The web entry's password appears in no registry value under UDTs as plain text,
                // yet AllRdls hands it back as given.
                using (RegistryKey udts = Registry.CurrentUser.OpenSubKey(AutoTagKey + @"\UDTs"))
                    Assert.DoesNotContain(udts.GetValueNames(), name => ((string)udts.GetValue(name)).Contains("secret"));
                // the missing folder is left out; the listed file is not listed again under its folder
                OptionsServer.GlobalRdlFolder folder = Assert.Single(rdls.Folders);
                Assert.Equal(dir, folder.Folder);
                Assert.Equal(new[] { "a.rdl", "b.rdlx" }, folder.Files.Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            }
            finally
            {
                // Removes the whole UDTs subkey; false means no exception if it is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(AutoTagKey + @"\UDTs", false);
            }
        }

        /// <summary>
        /// GetProperty and the DatasourceParameters property share the engine key: a non-default
        /// mode is written as its lowercase name, and assigning the default deletes the value, so
        /// GetProperty returns null.
        /// </summary>
        [Fact]
        public void EngineSettingsAreWrittenAndResetInTheRegistry()
        {
            try
            {
                Assert.Null(OptionsServer.GetProperty("elrano.test.unset"));
                OptionsServer.DatasourceParameters = DataSourceWrapper.PARAM_MODE.SUBSTITUTION;
                Assert.Equal("substitution", OptionsServer.GetProperty("sql.parameters"));
                Assert.Equal(DataSourceWrapper.PARAM_MODE.SUBSTITUTION, OptionsServer.DatasourceParameters);

                // the default is not written: the value goes
                OptionsServer.DatasourceParameters = DataSourceWrapper.PARAM_MODE.PARAMETERS;
                Assert.Null(OptionsServer.GetProperty("sql.parameters"));
                Assert.Equal(DataSourceWrapper.PARAM_MODE.PARAMETERS, OptionsServer.DatasourceParameters);
            }
            finally
            {
                // Removes the value whatever point the test reached before failing.
                OptionsServer.SetProperty("sql.parameters", null, false);
            }
        }

        /// <summary>
        /// VersionCompare returns -1, 0 or 1 by comparing the dot-separated parts as numbers:
        /// "16.10.2" against "16.9.15" compares 10 with 9 and is greater, though as text "1" sorts
        /// before "9".
        /// </summary>
        [Fact]
        public void VersionsCompareByNumberNotByText()
        {
            // AssmVersion is the assembly version in Version.ToString form, so a four-part number.
            Assert.Equal(typeof(OptionsServer).Assembly.GetName().Version.ToString(), OptionsServer.AssmVersion);
            Assert.Equal(-1, OptionsServer.VersionCompare(OptionsServer.AssmVersion, "99999.0.0.0"));
            Assert.Equal(1, OptionsServer.VersionCompare("16.10.2", "16.9.15"));
            Assert.Equal(-1, OptionsServer.VersionCompare("16.0.9", "16.0.10"));
            Assert.Equal(0, OptionsServer.VersionCompare("16.0.1.0", "16.0.1.0"));
        }
    }
}
