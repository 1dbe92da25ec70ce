namespace SupportedProducts.Products
{
    using System;

    /// <summary>Installed version of the product</summary>
    public class RengaProduct
    {
        /// <summary>External version</summary>
        public string ExternalVersion { get; set; }

        /// <summary>True - LanleTro is connected</summary>
        public bool IsConnected
        {
            get => throw new NotImplementedException("Supported products: find, connect and watch AutoCAD, Revit, Renga and nanoCAD");
            set => throw new NotImplementedException("Supported products: find, connect and watch AutoCAD, Revit, Renga and nanoCAD");
        }
    }
}
