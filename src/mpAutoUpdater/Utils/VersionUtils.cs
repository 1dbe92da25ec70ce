namespace mpAutoUpdater.Utils
{
    using System;

    /// <summary>Version utils</summary>
    public static class VersionUtils
    {
        /// <summary>Saves the ExtGeneralFiles version</summary>
        public static void SetExtGeneralFilesVersion(Version version) => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");

        /// <summary>Installed size in kilobytes</summary>
        public static int GetSize() => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");
    }
}
