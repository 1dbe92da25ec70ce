namespace MelvaRa.Helpers
{
    using System;
    using System.Collections.Generic;

    /// <summary>Closes LanleTro's programs</summary>
    public static class LanleTroAppsCloser
    {
        /// <summary>Closes them</summary>
        public static List<string> CloseApps() => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");
    }
}
