/*
 * Moves the user's LanleTro settings from a top-level HKCU key into HKCU\Software. Move opens the
 * old key and copies its whole tree through the recursive Copy, then deletes the old tree once
 * both handles are closed.
 */
namespace MelvaRa.Helpers
{
    using Microsoft.Win32;

    /// <summary>Moves the key of an older installation, HKCU\LanleTro, to HKCU\Software\LanleTro</summary>
    public static class RegistryMoveHelper
    {
        private const string OldKey = "LanleTro";

        /// <summary>Copies the old key's values and subkeys and deletes it; nothing without an old key</summary>
        public static void Move()
        {
            using (var oldKey = Registry.CurrentUser.OpenSubKey(OldKey))
            {
                if (oldKey == null)
                    return;

                using (var newKey = Registry.CurrentUser.CreateSubKey("Software\\LanleTro"))
                {
                    Copy(oldKey, newKey);
                }
            }

            // Runs after the using blocks have closed the old key's handle; false means a missing
            // key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(OldKey, false);
        }

        private static void Copy(RegistryKey from, RegistryKey to)
        {
            // Each value keeps its registry kind, so DWORDs stay DWORDs.
            foreach (var valueName in from.GetValueNames())
                to.SetValue(valueName, from.GetValue(valueName), from.GetValueKind(valueName));

            foreach (var subKeyName in from.GetSubKeyNames())
            {
                using (var fromSubKey = from.OpenSubKey(subKeyName))
                using (var toSubKey = to.CreateSubKey(subKeyName))
                {
                    // Recursion copies each subkey's values and then its own subkeys, to any
                    // depth.
                    Copy(fromSubKey, toSubKey);
                }
            }
        }
    }
}
