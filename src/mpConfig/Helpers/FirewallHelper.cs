namespace mpConfig.Helpers
{
    using System;

    /// <summary>Windows Firewall</summary>
    public class FirewallHelper
    {
        /// <summary>Instance</summary>
        public static FirewallHelper Instance => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");

        /// <summary>True - installed</summary>
        public bool IsFirewallInstalled => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");

        /// <summary>True - enabled</summary>
        public bool IsFirewallEnabled => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");

        /// <summary>Allows the program</summary>
        public void GrantAuthorization(string applicationFullPath, string appName) => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");
    }
}
