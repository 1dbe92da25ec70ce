/*
 * Checks that RegistryData.SavePluginData stores a plug-in's OnOff and CanAddToRibbon values in
 * the current user's registry: under a subkey named by the external version when one is given, and
 * directly under the plug-in key when it is empty.
 */
namespace MelvaRa.Tests
{
    using MelvaRa.Helpers;
    using Microsoft.Win32;
    using Xunit;

    /// <summary>Plug-in data for the ribbon</summary>
    public class RegistryDataTests
    {
        private const string PluginsKey = @"Software\LanleTro\Plugins";

        [Fact]
        public void SavePluginData_WritesUnderExternalVersionOrPluginKey()
        {
            using (var scope = new TestScope())
            {
                // Marks the plug-ins key with the scope before the code under test writes it, so
                // that whatever part of the path was missing is deleted on dispose.
                scope.Key(Registry.CurrentUser, PluginsKey);
                RegistryData.SavePluginData("mpTestPlugin", "2024", "True", null);
                RegistryData.SavePluginData("mpTestPlugin2", string.Empty, "False", "True");

                using (var key = Registry.CurrentUser.OpenSubKey(PluginsKey + @"\mpTestPlugin\2024"))
                {
                    Assert.Equal("True", key.GetValue("OnOff"));
                    // A null CanAddToRibbon argument is expected to come back as an empty string.
                    Assert.Equal(string.Empty, key.GetValue("CanAddToRibbon"));
                }

                using (var key = Registry.CurrentUser.OpenSubKey(PluginsKey + @"\mpTestPlugin2"))
                {
                    Assert.Equal("False", key.GetValue("OnOff"));
                    Assert.Equal("True", key.GetValue("CanAddToRibbon"));
                    // An empty external version must leave the plug-in key with no version subkey.
                    Assert.Empty(key.GetSubKeyNames());
                }
            }
        }
    }
}
