namespace SupportedProducts.Products
{
    using System.IO;
    using Microsoft.Win32;

    /// <summary>
    /// An installed AutoCAD: LanleTro is an application that the product loads at start, under the
    /// product's key of the current user
    /// </summary>
    public class AutocadProduct : SupportedProduct
    {
        /// <summary>LanleTro's loader in the installation folder</summary>
        public const string LoaderFileName = "LanleTro.AutoCAD.dll";

        private readonly string _productKey;

        /// <summary>Initializes a new instance of the <see cref="AutocadProduct"/> class.</summary>
        /// <param name="externalVersion">External version (such as "2024")</param>
        /// <param name="productKey">The product's key, such as SOFTWARE\Autodesk\AutoCAD\R24.3\ACAD-7101:409</param>
        public AutocadProduct(string externalVersion, string productKey)
            : base(externalVersion)
        {
            _productKey = productKey;
        }

        /// <summary>The file that the product loads</summary>
        protected virtual string Loader => Path.Combine(InstallationFolder, LoaderFileName);

        private string ApplicationKey => _productKey + "\\Applications\\LanleTro";

        /// <inheritdoc />
        protected override bool GetIsConnected()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(ApplicationKey))
            {
                return !string.IsNullOrEmpty(key?.GetValue("LOADER") as string);
            }
        }

        /// <inheritdoc />
        protected override void Connect()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(ApplicationKey))
            {
                key.SetValue("DESCRIPTION", "LanleTro", RegistryValueKind.String);
                key.SetValue("LOADER", Loader, RegistryValueKind.String);
                // 2 - load at start of the product
                key.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                key.SetValue("MANAGED", 1, RegistryValueKind.DWord);
            }
        }

        /// <inheritdoc />
        protected override void Disconnect()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ApplicationKey, false);
        }
    }
}
