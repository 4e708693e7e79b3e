/*
 * Reads and writes appSettings entries in either the running executable's own configuration or one
 * opened from a given path. The two private GetValue overloads fetch the raw string and return
 * null for a missing key, and the path form also returns null when the file cannot be opened. Each
 * public typed getter turns that null, or a value it cannot parse, into the caller's default. The
 * SetValue overloads replace an entry, save it and refresh the appSettings section. Every call
 * opens the configuration afresh, and the class keeps no state.
 */
using System;
using System.Configuration;

namespace PPCMonitor
{
    public static class ConfigFileUtility
    {
        private static String GetValue(String key)
        {
            Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

            String value;
            try
            {
                // The indexer gives null for an absent key, so reading Value throws
                // NullReferenceException, which is caught below and turned into null.
                value = configuration.AppSettings.Settings[key].Value;
            }
            catch (NullReferenceException)
            {
                return null;
            }

            return value;
        }
        private static String GetValue(String configFilePath, String key)
        {
            Configuration configuration;
            try
            {
                // Any exception while opening is swallowed, so callers cannot tell a bad path
                // apart from a missing key: both come back as null.
                configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(configFilePath);
            }
            catch
            {
                return null;
            }

            String value;
            try
            {
                value = configuration.AppSettings.Settings[key].Value;
            }
            catch (NullReferenceException)
            {
                return null;
            }

            return value;
        }
        public static String GetStringValue(String key, String defaultValue)
        {
            String value = ConfigFileUtility.GetValue(key);

            // Only a missing key falls back here; an entry present with an empty value is returned
            // as an empty string.
            if (value == null)
                return defaultValue;

            return value;
        }
        public static String GetStringValue(String configFilePath, String key, String defaultValue)
        {
            String value = ConfigFileUtility.GetValue(configFilePath, key);

            if (value == null)
                return defaultValue;

            return value;
        }
        public static Boolean GetBoolValue(String key, Boolean defaultValue)
        {
            String value = ConfigFileUtility.GetValue(key);

            if (value == null)
                return defaultValue;

            // The comparison ignores case, so "True" and "FALSE" are accepted, but "yes", "1" or a
            // padded " true" all return the default.
            if (value.ToLower().Equals("true"))
            {
                return true;
            }
            else if (value.ToLower().Equals("false"))
            {
                return false;
            }
            else
            {
                return defaultValue;
            }
        }
        public static Boolean GetBoolValue(String configFilePath, String key, Boolean defaultValue)
        {
            String value = ConfigFileUtility.GetValue(configFilePath, key);

            if (value == null)
                return defaultValue;

            if (value.ToLower().Equals("true"))
            {
                return true;
            }
            else if (value.ToLower().Equals("false"))
            {
                return false;
            }
            else
            {
                return defaultValue;
            }
        }
        public static Int32 GetIntValue(String key, Int32 defaultValue)
        {
            String value = ConfigFileUtility.GetValue(key);

            if (value == null)
                return defaultValue;

            try
            {
                // Parsing follows the current culture; "42" gives 42, while "4.2" or "3000000000",
                // which overflows Int32, throws and yields the default.
                return Int32.Parse(value);
            }
            catch
            {
                return defaultValue;
            }
        }
        public static Int32 GetIntValue(String configFilePath, String key, Int32 defaultValue)
        {
            String value = ConfigFileUtility.GetValue(configFilePath, key);

            if (value == null)
                return defaultValue;

            try
            {
                return Int32.Parse(value);
            }
            catch
            {
                return defaultValue;
            }
        }
        public static Single GetFloatValue(String key, Single defaultValue)
        {
            String value = ConfigFileUtility.GetValue(key);

            if (value == null)
                return defaultValue;

            try
            {
                // The decimal and group separators come from the current culture, so the same text
                // can parse differently on another machine; any parse failure yields the default.
                return Single.Parse(value);
            }
            catch
            {
                return defaultValue;
            }
        }
        public static Single GetFloatValue(String configFilePath, String key, Single defaultValue)
        {
            String value = ConfigFileUtility.GetValue(configFilePath, key);

            if (value == null)
                return defaultValue;

            try
            {
                return Single.Parse(value);
            }
            catch
            {
                return defaultValue;
            }
        }
        public static void SetValue(String key, String value)
        {
            // Unlike the path overload, this one has no try block, so failures to open or save
            // reach the caller.
            Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
		    // Removing before adding makes this a replacement, so the key ends up holding exactly
		    // the given value whether or not it already existed.
		    configuration.AppSettings.Settings.Remove(key);
		    configuration.AppSettings.Settings.Add(key, value);
		    // Modified writes only the changed settings back to the file.
		    configuration.Save(ConfigurationSaveMode.Modified);
		    // Forces ConfigurationManager.AppSettings to reread the section, so later reads
		    // through it see the saved value instead of a cached copy.
		    System.Configuration.ConfigurationManager.RefreshSection("appSettings");
        }
        /// <summary>
        /// Returns false when the file cannot be opened or when any step of the update or save
        /// fails, and true only after the save and refresh both complete.
        /// </summary>
        public static Boolean SetValue(String configFilePath, String key, String value)
        {
            Configuration configuration;
            try
            {
                configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(configFilePath);
            }
            catch
            {
                return false;
            }

            try
            {
                configuration.AppSettings.Settings.Remove(key);
                configuration.AppSettings.Settings.Add(key, value);
                configuration.Save(ConfigurationSaveMode.Modified);
                System.Configuration.ConfigurationManager.RefreshSection("appSettings");
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
