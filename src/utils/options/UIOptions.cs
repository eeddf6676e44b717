/*
 * Holds user interface settings loaded lazily into one shared instance from ui-options.xml through
 * the XML saver and saved back through BaseOptions.SaveSettings. The constructor sets the
 * defaults, so they remain for properties missing from the file and for the new instance returned
 * when loading fails. Properties tagged OptionDisplay are the ones GetPropertyAttributes lists for
 * display.
 */
using System;
using System.Xml.Serialization;


namespace ElraNo.net.obteren.arrow.utils.options
{
    [XmlRoot("at-ui-options", IsNullable = false)]
    public class UIOptions : BaseOptions
    {
        private static readonly string SETTINGS_FILE = "ui-options.xml";

        private const string POD_CATEGORY = "PODs";
        private const string DATASOURCE_CATEGORY = "Data Sources";

        /// <summary>
        /// This is a public field rather than a property, so XmlSerializer saves it but
        /// GetPropertyAttributes never lists it.
        /// </summary>
        public bool FirstOpenTab = false;

        [OptionDisplay(Category = POD_CATEGORY)]
        public bool KeepPodBinOpen { get; set; }

        [OptionDisplay(Category = POD_CATEGORY)]
        public bool UsePodStylesWhenInserting { get; set; }

        [OptionDisplay(Category = DATASOURCE_CATEGORY)]
        public OptionState UpdateTagsOnDatasourceRename { get; set; }

        private const string OUTPUT = "Output";
        [OptionDisplay(Category = OUTPUT)]
        public bool UseOfficeForOutput { get; set; }

        /// <summary>
        /// It is left out of the saved file, so it is null each time the settings are loaded.
        /// </summary>
        [XmlIgnore]
        public String LastOutputType { get; set; }

        private static volatile UIOptions instance;
        private static object instanceLock = new Object();

        public UIOptions()
        {
            InitWithDefaultSettings();
            // Deserialization runs this constructor too, so loaded instances also carry
            // settingsFile and SaveSettings writes to the file they came from.
            this.settingsFile = SETTINGS_FILE;
        }

        private void InitWithDefaultSettings()
        {
            UpdateTagsOnDatasourceRename = OptionState.NotSet;
            KeepPodBinOpen = false;
            UsePodStylesWhenInserting = true;
            UseOfficeForOutput = false;
        }

        public static UIOptions Instance
        {
            get
            {
                // The lock makes the first load happen once even with concurrent callers; later
                // calls return the cached instance and do not reread the file.
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        OptionsSaver saver = OptionsSaver.Default();
                        instance = (UIOptions)saver.Load(typeof(UIOptions), SETTINGS_FILE);
                    }
                }
                return instance;
            }
        }

        protected override string SettingsFile
        {
            get { return UIOptions.SETTINGS_FILE; }
        }
    }
}
