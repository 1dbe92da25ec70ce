namespace mpConfig.Helpers
{
    using System;

    /// <summary>User configuration file</summary>
    public static class UserConfigFile
    {
        /// <summary>User data folder</summary>
        public static string UserDataDirectory => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");

        /// <summary>Creates the file</summary>
        public static void InitConfigFile() => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");
    }
}
