namespace SupportedProducts
{
    using System;

    /// <summary>Running products</summary>
    public class DependencyAppsWorkStatus
    {
        /// <summary>True - a product runs</summary>
        public bool IsAnyOpen { get; private set; }

        /// <summary>Reads the running products</summary>
        public static DependencyAppsWorkStatus GetInfo() => throw new NotImplementedException("Supported products: find, connect and watch AutoCAD, Revit, Renga and nanoCAD");

        /// <summary>Names of the running products</summary>
        public string GetNames() => throw new NotImplementedException("Supported products: find, connect and watch AutoCAD, Revit, Renga and nanoCAD");
    }
}
