namespace mpConfig.Helpers
{
    using System;
    using System.IO;
    using System.Security.AccessControl;

    /// <summary>Rights of the current user</summary>
    public class CurrentUserSecurity
    {
        /// <summary>Whether the user has the rights</summary>
        public bool HasAccess(DirectoryInfo directory, FileSystemRights right) => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");
    }
}
