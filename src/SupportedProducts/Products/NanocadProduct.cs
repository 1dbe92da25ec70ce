namespace SupportedProducts.Products
{
    using System.IO;

    /// <summary>
    /// An installed nanoCAD: the same kind of application key as AutoCAD, under nanoCAD's key of the
    /// current user
    /// </summary>
    public class NanocadProduct : AutocadProduct
    {
        /// <summary>LanleTro's loader for nanoCAD in the installation folder</summary>
        public new const string LoaderFileName = "LanleTro.nanoCAD.dll";

        /// <summary>Initializes a new instance of the <see cref="NanocadProduct"/> class.</summary>
        /// <param name="externalVersion">External version (such as "23.0")</param>
        /// <param name="productKey">The product's key, such as SOFTWARE\Nanosoft\nanoCAD x64\23.0</param>
        public NanocadProduct(string externalVersion, string productKey)
            : base(externalVersion, productKey)
        {
        }

        /// <inheritdoc />
        protected override string Loader => Path.Combine(InstallationFolder, LoaderFileName);
    }
}
