namespace mpConfig.Helpers
{
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Principal;

    /// <summary>Rights of the current user</summary>
    public class CurrentUserSecurity
    {
        private readonly WindowsIdentity _identity = WindowsIdentity.GetCurrent();

        /// <summary>Whether the folder's access rules give the current user (or a group of theirs) the rights</summary>
        /// <param name="directory">Folder</param>
        /// <param name="right">Rights</param>
        /// <returns>True - allowed and not denied</returns>
        public bool HasAccess(DirectoryInfo directory, FileSystemRights right)
        {
            try
            {
                var allow = false;
                var rules = directory.GetAccessControl().GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (FileSystemAccessRule rule in rules)
                {
                    if (!_identity.User.Equals(rule.IdentityReference) &&
                        !_identity.Groups.Contains(rule.IdentityReference))
                        continue;

                    if (rule.AccessControlType == AccessControlType.Deny)
                    {
                        if ((rule.FileSystemRights & right) != 0)
                            return false;
                    }
                    else if ((rule.FileSystemRights & right) == right)
                    {
                        allow = true;
                    }
                }

                return allow;
            }
            catch
            {
                return false;
            }
        }
    }
}
