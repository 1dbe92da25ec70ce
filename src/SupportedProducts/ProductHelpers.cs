namespace SupportedProducts
{
    using System;
    using System.Collections.Generic;

    /// <summary>Product helpers</summary>
    public static class ProductHelpers
    {
        /// <summary>Whether the plug-in version fits an installed version</summary>
        public static bool IsPluginVersionMatchProductVersion(
            string pluginVersion, IEnumerable<string> productVersions, string productName) =>
            throw new NotImplementedException("Supported products: find, connect and watch AutoCAD, Revit, Renga and nanoCAD");
    }
}
