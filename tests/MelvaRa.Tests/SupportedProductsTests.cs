/*
 * Tests product discovery from the registry, turning each product's connection on and off, plug-in
 * version matching and detection of running products. Each test builds fake installations inside a
 * TestScope, which deletes the registry keys and folders it marks when disposed. InstallProducts
 * writes one installed version of each product to the local machine hive. SetUpInstallation points
 * the static ExtensionsDirectory into a temporary folder. That static, and the Renga messages and
 * exception hook, keep their values after a test ends.
 */
namespace MelvaRa.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.Win32;
    using mpConfig.Helpers;
    using SupportedProducts;
    using SupportedProducts.Products;
    using Xunit;

    /// <summary>Finding, connecting and watching the supported products</summary>
    public class SupportedProductsTests
    {
        /// <summary>
        /// Used in two places: under the local machine hive for discovery, and under the current
        /// user hive, where the AutoCAD loader entry is written.
        /// </summary>
        private const string AutocadProductKey = @"SOFTWARE\Autodesk\AutoCAD\R24.3\ACAD-7101:409";

        /// <summary>Registry entries of one installed version of each product</summary>
        private static string InstallProducts(TestScope scope)
        {
            // The temporary folder becomes the Renga install location written into the uninstall
            // entry, so the Renga test can find the generated rndesc file under it.
            var rengaFolder = scope.TempFolder();
            using (var key = scope.CreateKey(Registry.LocalMachine, AutocadProductKey))
                key.SetValue("ProductName", "AutoCAD 2024");
            // Revit and nanoCAD are detected from the key alone, so no values are set and each key
            // is disposed at once.
            scope.CreateKey(Registry.LocalMachine, @"SOFTWARE\Autodesk\Revit\2024").Dispose();
            scope.CreateKey(Registry.LocalMachine, @"SOFTWARE\Nanosoft\nanoCAD x64\23.0").Dispose();
            using (var key = scope.CreateKey(
                       Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\RengaTest"))
            {
                key.SetValue("DisplayName", "Renga Professional");
                // The full version 8.2.1410 is expected to be reported as 8.2 (see the Renga
                // assertion in ProductStorage_FindsEachProductFromRegistry).
                key.SetValue("DisplayVersion", "8.2.1410");
                key.SetValue("InstallLocation", rengaFolder);
            }

            return rengaFolder;
        }

        private static string SetUpInstallation(TestScope scope)
        {
            // Only the Extensions subfolder is created. The tests expect product DLL paths in this
            // parent folder, one level above ExtensionsDirectory.
            var installationFolder = Path.Combine(scope.TempFolder(), "LanleTro");
            SupportProductInteraction.ExtensionsDirectory = Path.Combine(installationFolder, "Extensions");
            Directory.CreateDirectory(SupportProductInteraction.ExtensionsDirectory);
            return installationFolder;
        }

        [Fact]
        public void ProductStorage_FindsEachProductFromRegistry()
        {
            // Asserted before any keys are written, so the test needs a machine where none of
            // these products is installed.
            Assert.True(new ProductStorage().IsEmpty());
            using (var scope = new TestScope())
            {
                InstallProducts(scope);

                var storage = new ProductStorage();

                Assert.False(storage.IsEmpty());
                Assert.Equal(new[] { "2024" }, storage.GetExternalVersions("autocad"));
                Assert.Equal(new[] { "2024" }, storage.GetExternalVersions("revit"));
                Assert.Equal(new[] { "8.2" }, storage.GetExternalVersions("renga"));
                Assert.Equal(new[] { "23.0" }, storage.GetExternalVersions("nanocad"));
            }
        }

        [Fact]
        public void Autocad_IsConnected_WritesReadsAndRemovesLoader()
        {
            using (var scope = new TestScope())
            {
                InstallProducts(scope);
                var installationFolder = SetUpInstallation(scope);
                var applicationKey = AutocadProductKey + @"\Applications\LanleTro";
                // Creates the current user's product key that the loader entry is written beneath,
                // and marks it for removal.
                scope.CreateKey(Registry.CurrentUser, AutocadProductKey).Dispose();
                var autocad = new ProductStorage().Autocad.Single();

                Assert.False(autocad.IsConnected);
                autocad.IsConnected = true;

                // The loader is expected to point to LanleTro.AutoCAD.dll in the installation
                // folder.
                using (var key = Registry.CurrentUser.OpenSubKey(applicationKey))
                    Assert.Equal(Path.Combine(installationFolder, "LanleTro.AutoCAD.dll"), key.GetValue("LOADER"));
                Assert.True(autocad.IsConnected);

                autocad.IsConnected = false;

                // Disconnecting must delete the whole Applications\LanleTro key, not just the
                // LOADER value.
                Assert.Null(Registry.CurrentUser.OpenSubKey(applicationKey));
                Assert.False(autocad.IsConnected);
            }
        }

        [Fact]
        public void Revit_IsConnected_WritesAddinWithAssembly()
        {
            using (var scope = new TestScope())
            {
                InstallProducts(scope);
                var installationFolder = SetUpInstallation(scope);
                // Marks the per-user Revit add-ins folder, so the manifest written during the test
                // is deleted with it.
                scope.Folder(RevitAddinsLocation.Get(false));
                var revit = new ProductStorage().Revit.Single();

                revit.IsConnected = true;

                // The manifest is expected in a subfolder named by the external version, 2024.
                var addin = XElement.Load(Path.Combine(RevitAddinsLocation.Get(false), "2024", "LanleTro.addin"));
                Assert.Equal(
                    Path.Combine(installationFolder, "LanleTro.Revit.dll"),
                    addin.Element("AddIn").Element("Assembly").Value);
                Assert.True(revit.IsConnected);
            }
        }

        [Fact]
        public void Renga_IsConnected_NeedsConnectorModuleAndSdk()
        {
            var shown = new List<string>();
            // Errors are collected here instead of being shown, and the three messages are set to
            // short strings so the order of failures can be compared.
            SupportProductInteraction.ShowExceptionActionWithoutLog = e => shown.Add(e.Message);
            SupportProductInteraction.RengaConnectionApplicationNotFound = "no connector";
            SupportProductInteraction.RengaConnectionLanleTroModuleNotFound = "no module";
            SupportProductInteraction.RengaConnectionSdkNotFound = "no sdk";
            using (var scope = new TestScope())
            {
                var rengaFolder = InstallProducts(scope);
                SetUpInstallation(scope);
                var extensions = SupportProductInteraction.ExtensionsDirectory;
                // The module folder is named by the major version, 8, of the installed Renga 8.2.
                var versionFolder = Path.Combine(extensions, "Renga", "8");
                Directory.CreateDirectory(versionFolder);
                var renga = new ProductStorage().Renga.Single();
                var rndesc = Path.Combine(rengaFolder, "Plugins", "LanleTro", "LanleTro.rndesc");

                // Each attempt is expected to stop at the first missing file, in this order: the
                // connector in Extensions, the LanleTro.Renga.dll module in the version folder,
                // then the SDK. Only the files' existence matters, so they are left empty.
                renga.IsConnected = true;
                File.WriteAllText(Path.Combine(extensions, "LanleTro.RengaConnector.dll"), string.Empty);
                renga.IsConnected = true;
                File.WriteAllText(Path.Combine(versionFolder, "LanleTro.Renga.dll"), string.Empty);
                renga.IsConnected = true;

                Assert.Equal(new[] { "no connector", "no module", "no sdk" }, shown);
                // No failed attempt may leave an rndesc file.
                Assert.False(File.Exists(rndesc));

                File.WriteAllText(Path.Combine(versionFolder, "Renga.NET.PluginUtility.dll"), string.Empty);
                // Once all three files exist, connecting must add no message and write an rndesc
                // whose PluginFilename is the connector in Extensions.
                renga.IsConnected = true;

                Assert.Equal(3, shown.Count);
                Assert.Equal(
                    Path.Combine(extensions, "LanleTro.RengaConnector.dll"),
                    XElement.Load(rndesc).Element("PluginFilename").Value);
            }
        }

        /// <summary>
        /// For Renga, 8 matches 8.2 but 1 must not match 18.0, so a plain string prefix is not
        /// enough. For Revit, 2024 must not match 2024.1.
        /// </summary>
        [Theory]
        [InlineData("8", "8.2", "renga", true)]
        [InlineData("1", "18.0", "renga", false)]
        [InlineData("2024", "2024.1", "revit", false)]
        public void IsPluginVersionMatchProductVersion(string plugin, string installed, string product, bool expected)
        {
            Assert.Equal(
                expected,
                ProductHelpers.IsPluginVersionMatchProductVersion(plugin, new List<string> { installed }, product));
        }

        [Fact]
        public void DependencyAppsWorkStatus_SeesRunningProduct()
        {
            Assert.False(DependencyAppsWorkStatus.GetInfo().IsAnyOpen);
            using (var scope = new TestScope())
            {
                var revit = Path.Combine(scope.TempFolder(), "Revit");
                // Copies /bin/sleep under the name Revit, so that a process with that name runs.
                // This needs a system that has /bin/sleep.
                File.Copy("/bin/sleep", revit);
                using (var process = Process.Start(revit, "30"))
                {
                    try
                    {
                        var status = DependencyAppsWorkStatus.GetInfo();

                        Assert.True(status.IsAnyOpen);
                        Assert.Equal("Revit", status.GetNames());
                    }
                    finally
                    {
                        // Runs even when an assertion fails, so the process ends before the scope
                        // deletes its temporary folder.
                        process.Kill();
                        process.WaitForExit();
                    }
                }
            }
        }
    }
}
