namespace MelvaRa.Helpers
{
    using Microsoft.Win32;

    /// <summary>
    /// Запись данных плагина в реестр для последующего использования в ribbon
    /// </summary>
    public static class RegistryData
    {
        /// <summary>
        /// Записать данные в реестр
        /// </summary>
        /// <param name="pluginName">Значение перечисления "LanleTroConnector.ProductNames"</param>
        /// <param name="availProductExternalVersion">Внешняя версия приложения</param>
        /// <param name="onOff">Поддержка функции (on;off;orange)</param>
        /// <param name="canAddToRibbon">Может ли быть расположено на риббоне</param>
        public static void SavePluginData(
            string pluginName, string availProductExternalVersion, string onOff, string canAddToRibbon)
        {
            // Writes under the current user's hive, so no elevation is needed. CreateSubKey opens
            // the key if it exists and creates it otherwise, so a repeated install overwrites the
            // values in place.
            using (var plugins = Registry.CurrentUser.CreateSubKey(@"Software\LanleTro"))
            using (var pluginNameKey = plugins?.CreateSubKey("Plugins"))
            using (var availVer = pluginNameKey?.CreateSubKey(pluginName))
            {
                // A null or empty version selects the plugin key itself, so the two layouts never
                // share a key for the same version.
                if (!string.IsNullOrEmpty(availProductExternalVersion))
                {
                    // Если внешняя версия не пустая - запись данных в раздел внешней версии
                    using (var productVerKey = availVer?.CreateSubKey(availProductExternalVersion))
                    {
                        // Null flags are written as empty strings, so the value always exists and
                        // is always of string kind.
                        productVerKey?.SetValue("OnOff", onOff ?? string.Empty, RegistryValueKind.String);
                        productVerKey?.SetValue("CanAddToRibbon", canAddToRibbon ?? string.Empty, RegistryValueKind.String);
                    }
                }
                else
                {
                    // Если внешняя версия - пустая строка - данные сохраняются в раздел без нее
                    availVer?.SetValue("OnOff", onOff ?? string.Empty, RegistryValueKind.String);
                    // Both values are written on every call, so a later call with a null flag
                    // clears the flag saved earlier.
                    availVer?.SetValue("CanAddToRibbon", canAddToRibbon ?? string.Empty, RegistryValueKind.String);
                }
            }
        }
    }
}
