namespace SupportedProducts
{
    using System;
    using System.Collections.Generic;
    using SupportedProducts.Products;

    /// <summary>Installed products</summary>
    public class ProductStorage
    {
        /// <summary>Finds the installed products</summary>
        public ProductStorage()
        {
            throw new NotImplementedException("Supported products: find, connect and watch AutoCAD, Revit, Renga and nanoCAD");
        }

        /// <summary>AutoCAD versions</summary>
        public List<AutocadProduct> Autocad { get; } = new List<AutocadProduct>();

        /// <summary>Revit versions</summary>
        public List<RevitProduct> Revit { get; } = new List<RevitProduct>();

        /// <summary>Renga versions</summary>
        public List<RengaProduct> Renga { get; } = new List<RengaProduct>();

        /// <summary>nanoCAD versions</summary>
        public List<NanocadProduct> Nanocad { get; } = new List<NanocadProduct>();

        /// <summary>True - nothing found</summary>
        public bool IsEmpty() => throw new NotImplementedException("Supported products: find, connect and watch AutoCAD, Revit, Renga and nanoCAD");

        /// <summary>External versions of the product</summary>
        public IEnumerable<string> GetExternalVersions(string productName) => throw new NotImplementedException("Supported products: find, connect and watch AutoCAD, Revit, Renga and nanoCAD");
    }
}
