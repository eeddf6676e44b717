/*
 * Provides a base for settings objects that persist themselves through OptionsSaver, plus
 * extension methods converting between bool and OptionState.
 */
using log4net;
using System;

namespace ElraNo.net.obteren.arrow.utils.options
{
    public abstract class BaseOptions
    {
        protected static ILog log = LogManager.GetLogger(typeof(BaseOptions));
        protected string settingsFile;

        protected abstract String SettingsFile { get; }

        public BaseOptions() { }

        public void SaveSettings()
        {
            try
            {
                // Saves under the settingsFile field, which subclasses must assign, and does not
                // read the abstract SettingsFile property; failures are logged, not thrown.
                OptionsSaver.Default().Save(this, this.settingsFile);
            }
            catch (Exception e)
            {
                log.Error("Failed to save AutoTag settings to: " + this.settingsFile + " Message: " + e.Message);
            }
        }
    }

    public static class OptionStateMethods
    {
        public static OptionState ToOption(this bool boolValue)
        {
            return boolValue ? OptionState.True : OptionState.False;
        }

        public static bool ToBool(this OptionState option)
        {
            // Any value other than True, including NotSet, maps to false.
            return option == OptionState.True;
        }
    }
}
