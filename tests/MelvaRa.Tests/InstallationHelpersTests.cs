namespace MelvaRa.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Text;
    using MelvaRa.Helpers;
    using Microsoft.Win32;
    using mpAutoUpdater.Utils;
    using mpConfig.Helpers;
    using Xunit;

    /// <summary>Unpacking, the registry, user files and LanleTro's programs</summary>
    public class InstallationHelpersTests
    {
        [Fact]
        public void ZipReader_ListsEntriesAndExtractsOverExistingFile()
        {
            using (var scope = new TestScope())
            using (var archiveStream = new MemoryStream())
            {
                using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Create, true))
                {
                    archive.CreateEntry("Functions/");
                    var file = archive.CreateEntry("Functions/Revit/mpPlugin.dll");
                    file.LastWriteTime = new DateTimeOffset(new DateTime(2020, 5, 6, 7, 8, 10));
                    using (var writer = new StreamWriter(file.Open()))
                        writer.Write("new");
                }

                archiveStream.Position = 0;
                var reader = new ZipReader(archiveStream);

                Assert.Equal(2, reader.Entries.Count);
                Assert.True(reader.Entries[0].IsDirectory);
                Assert.Equal("Functions/Revit/mpPlugin.dll", reader.Entries[1].FullName);
                Assert.Equal("mpPlugin.dll", reader.Entries[1].Name);
                Assert.False(reader.Entries[1].IsDirectory);

                var target = Path.Combine(scope.TempFolder(), "mpPlugin.dll");
                File.WriteAllText(target, "old content");
                reader.ExtractToFile(reader.Entries[1], target, true);

                Assert.Equal("new", File.ReadAllText(target));
                Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 10), File.GetLastWriteTime(target));
            }
        }

        [Fact]
        public void RegistryMoveHelper_MovesOldKeyOrChangesNothing()
        {
            using (var scope = new TestScope())
            {
                scope.Key(Registry.CurrentUser, @"Software\LanleTro");
                RegistryMoveHelper.Move();
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\LanleTro"));

                using (var oldKey = scope.CreateKey(Registry.CurrentUser, "LanleTro"))
                {
                    oldKey.SetValue("TopDir", @"C:\LanleTro");
                    using (var updater = oldKey.CreateSubKey("AutoUpdater"))
                        updater.SetValue("UpdateCheckTime", 3, RegistryValueKind.DWord);
                }

                RegistryMoveHelper.Move();

                Assert.Null(Registry.CurrentUser.OpenSubKey("LanleTro"));
                using (var key = Registry.CurrentUser.OpenSubKey(@"Software\LanleTro"))
                {
                    Assert.Equal(@"C:\LanleTro", key.GetValue("TopDir"));
                    using (var updater = key.OpenSubKey("AutoUpdater"))
                        Assert.Equal(3, updater.GetValue("UpdateCheckTime"));
                }
            }
        }

        [Fact]
        public void UserConfigFile_CreatesFileAndKeepsExistingOne()
        {
            using (var scope = new TestScope())
            {
                scope.Folder(UserConfigFile.UserDataDirectory);
                var configFile = Path.Combine(UserConfigFile.UserDataDirectory, "UserConfig.xml");

                UserConfigFile.InitConfigFile();

                Assert.True(File.Exists(configFile));
                File.WriteAllText(configFile, "<UserConfig><Theme>Dark</Theme></UserConfig>");

                UserConfigFile.InitConfigFile();

                Assert.Equal("<UserConfig><Theme>Dark</Theme></UserConfig>", File.ReadAllText(configFile));
            }
        }

        [Fact]
        public void VersionUtils_GetSize_GivesTopDirSizeInKilobytes()
        {
            using (var scope = new TestScope())
            {
                var topDir = scope.TempFolder();
                Directory.CreateDirectory(Path.Combine(topDir, "Data"));
                File.WriteAllBytes(Path.Combine(topDir, "mpAutoUpdater.exe"), new byte[2048]);
                File.WriteAllBytes(Path.Combine(topDir, "Data", "Data.db"), new byte[3072]);
                using (var key = scope.CreateKey(Registry.CurrentUser, @"Software\LanleTro"))
                    key.SetValue("TopDir", topDir);

                Assert.Equal(5, VersionUtils.GetSize());
            }
        }

        [Fact]
        public void LanleTroAppsCloser_EndsRunningUpdater()
        {
            using (var scope = new TestScope())
            {
                var updater = Path.Combine(scope.TempFolder(), "mpAutoUpdater");
                File.Copy("/bin/sleep", updater);
                using (var process = Process.Start(updater, "30"))
                {
                    var stillRunning = LanleTroAppsCloser.CloseApps();

                    Assert.True(process.WaitForExit(5000));
                    Assert.DoesNotContain("mpAutoUpdater", stillRunning);
                }
            }
        }
    }
}
