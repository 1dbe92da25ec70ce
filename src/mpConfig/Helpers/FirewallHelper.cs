namespace mpConfig.Helpers
{
    using System;

    /// <summary>Windows Firewall, through its COM manager</summary>
    public class FirewallHelper
    {
        private readonly dynamic _manager;

        private FirewallHelper()
        {
            try
            {
                var managerType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);
                if (managerType != null)
                    _manager = Activator.CreateInstance(managerType);
            }
            catch
            {
                _manager = null;
            }
        }

        /// <summary>Instance</summary>
        public static FirewallHelper Instance { get; } = new FirewallHelper();

        /// <summary>True - Windows Firewall's manager exists</summary>
        public bool IsFirewallInstalled => _manager != null && _manager.LocalPolicy?.CurrentProfile != null;

        /// <summary>True - the firewall of the current profile is on</summary>
        public bool IsFirewallEnabled => IsFirewallInstalled && (bool)_manager.LocalPolicy.CurrentProfile.FirewallEnabled;

        /// <summary>Allows the program through the firewall</summary>
        /// <param name="applicationFullPath">Program file</param>
        /// <param name="appName">Name in the firewall's list</param>
        public void GrantAuthorization(string applicationFullPath, string appName)
        {
            dynamic application = Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwAuthorizedApplication", true));
            application.Name = appName;
            application.ProcessImageFileName = applicationFullPath;
            application.Enabled = true;
            _manager.LocalPolicy.CurrentProfile.AuthorizedApplications.Add(application);
        }
    }
}
