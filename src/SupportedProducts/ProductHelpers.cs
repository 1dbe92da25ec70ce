namespace SupportedProducts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>Product helpers</summary>
    public static class ProductHelpers
    {
        /// <summary>Whether a plug-in built for a product version fits one of the installed versions</summary>
        /// <param name="pluginVersion">The product version that the plug-in is built for</param>
        /// <param name="productVersions">External versions of the installed product</param>
        /// <param name="productName">"autocad", "revit", "renga" or "nanocad"</param>
        /// <returns>True - fits. For Renga a plug-in of a major version ("8") fits its minor versions ("8.2")</returns>
        public static bool IsPluginVersionMatchProductVersion(
            string pluginVersion, IEnumerable<string> productVersions, string productName)
        {
            if (string.Equals(productName, "renga", StringComparison.OrdinalIgnoreCase))
                return productVersions.Any(v => v == pluginVersion || v.StartsWith(pluginVersion + "."));

            return productVersions.Contains(pluginVersion);
        }
    }
}
