/*
 * Exercises ConfigFileUtility's typed getters and SetValue, first on the test host's own config
 * and then on the .config file of a named executable written to the temp folder. Each getter
 * returns its default when the key is missing or its text does not parse as the wanted type.
 */
using System.Configuration;
using System.IO;
using PPCMonitor;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// SetValue rewrites the test host's own config file, which the program's code reads while the
    /// database tests run, so these run in that collection rather than beside it.
    /// </summary>
    [Collection("Database")]
    public class ConfigFileUtilityTests
    {
        [Fact]
        public void OwnConfigGettersAndSetValue()
        {
            ConfigFileUtility.SetValue("TestInt", "42");
            ConfigFileUtility.SetValue("TestInt", "43"); // replaces, not appends
            ConfigFileUtility.SetValue("TestBool", "True");
            ConfigFileUtility.SetValue("TestFloat", "2.5");
            // 12.5 is neither an int nor a bool, so both the int read and the bool read below
            // return their defaults.
            ConfigFileUtility.SetValue("TestBad", "12.5");

            Assert.Equal(43, ConfigFileUtility.GetIntValue("TestInt", 0));
            Assert.Equal("43", ConfigFileUtility.GetStringValue("TestInt", "x"));
            Assert.True(ConfigFileUtility.GetBoolValue("TestBool", false));
            Assert.Equal(2.5f, ConfigFileUtility.GetFloatValue("TestFloat", 0));
            Assert.Equal(7, ConfigFileUtility.GetIntValue("TestBad", 7));
            // The default true comes back, which shows that a failed parse does not read as false.
            Assert.True(ConfigFileUtility.GetBoolValue("TestBad", true));
            Assert.Equal("none", ConfigFileUtility.GetStringValue("TestMissing", "none"));
            Assert.Equal(-1, ConfigFileUtility.GetIntValue("TestMissing", -1));
        }

        [Fact]
        public void NamedExecutableConfig()
        {
            string exe = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exe");
            // An empty file is enough for the executable path, since settings are read from the
            // file beside it with .config appended.
            File.WriteAllText(exe, "");
            File.WriteAllText(exe + ".config", "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"Port\" value=\"8080\" /><add key=\"Ratio\" value=\"abc\" /></appSettings></configuration>");

            Assert.Equal(8080, ConfigFileUtility.GetIntValue(exe, "Port", 0));
            // abc fails to parse as a float, so the default 1.5 is returned.
            Assert.Equal(1.5f, ConfigFileUtility.GetFloatValue(exe, "Ratio", 1.5f));
            Assert.False(ConfigFileUtility.GetBoolValue(exe, "Missing", false));
            Assert.True(ConfigFileUtility.SetValue(exe, "Port", "9090"));
            // SetValue can add a key that was not in the file, as well as replace one that was.
            Assert.True(ConfigFileUtility.SetValue(exe, "Enabled", "false"));

            Assert.Equal(9090, ConfigFileUtility.GetIntValue(exe, "Port", 0));
            Assert.Equal("9090", ConfigFileUtility.GetStringValue(exe, "Port", ""));
            Assert.False(ConfigFileUtility.GetBoolValue(exe, "Enabled", true));
            // A path with no config file beside it gives the default rather than throwing.
            Assert.Equal("d", ConfigFileUtility.GetStringValue(exe + ".missing", "Port", "d"));
        }
    }
}
