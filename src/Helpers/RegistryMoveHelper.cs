namespace MelvaRa.Helpers
{
    using System;

    /// <summary>Moves the old registry key</summary>
    public static class RegistryMoveHelper
    {
        /// <summary>Moves HKCU\LanleTro</summary>
        public static void Move() => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");
    }
}
