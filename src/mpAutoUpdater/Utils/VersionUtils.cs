namespace mpAutoUpdater.Utils
{
    using System;
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;

    /// <summary>Versions and size of the installation</summary>
    public static class VersionUtils
    {
        private const string LanleTroKey = "Software\\LanleTro";

        /// <summary>Keeps the version of ExtGeneralFiles where the auto-updater reads it</summary>
        /// <param name="version">Version</param>
        public static void SetExtGeneralFilesVersion(Version version)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(LanleTroKey))
            {
                key?.SetValue("ExtGeneralFilesVersion", version.ToString(), RegistryValueKind.String);
            }
        }

        /// <summary>Size of the installation folder (TopDir) in kilobytes, for Programs and Features</summary>
        /// <returns>Size, 0 when there is no folder</returns>
        public static int GetSize()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(LanleTroKey))
            {
                var folder = key?.GetValue("TopDir") as string;
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                    return 0;

                return (int)(Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                    .Sum(f => new FileInfo(f).Length) / 1024);
            }
        }
    }
}
