namespace mpConfig.Helpers
{
    using System;

    /// <summary>Revit add-ins folder</summary>
    public static class RevitAddinsLocation
    {
        /// <summary>The folder</summary>
        public static string Get(bool create) => throw new NotImplementedException("Supported products: find, connect and watch AutoCAD, Revit, Renga and nanoCAD");
    }
}
