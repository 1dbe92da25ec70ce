namespace SupportedProducts.Products
{
    using System.IO;
    using System.Xml.Linq;
    using mpConfig.Helpers;

    /// <summary>An installed Revit: LanleTro is an add-in of the current user for that version</summary>
    public class RevitProduct : SupportedProduct
    {
        /// <summary>LanleTro's Revit module in the installation folder</summary>
        public const string ModuleFileName = "LanleTro.Revit.dll";

        private const string AddInId = "6C0E5B3A-92D4-4F1B-8E57-3A1D2B9C4E70";
        private const string FullClassName = "LanleTro.Revit.Application";

        /// <summary>Initializes a new instance of the <see cref="RevitProduct"/> class.</summary>
        /// <param name="externalVersion">External version (such as "2024")</param>
        public RevitProduct(string externalVersion)
            : base(externalVersion)
        {
        }

        private string AddinFile => Path.Combine(RevitAddinsLocation.Get(true), ExternalVersion, "LanleTro.addin");

        /// <inheritdoc />
        protected override bool GetIsConnected() => File.Exists(AddinFile);

        /// <inheritdoc />
        protected override void Connect()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(AddinFile));
            new XElement(
                    "RevitAddIns",
                    new XElement(
                        "AddIn",
                        new XAttribute("Type", "Application"),
                        new XElement("Name", "LanleTro"),
                        new XElement("Assembly", Path.Combine(InstallationFolder, ModuleFileName)),
                        new XElement("AddInId", AddInId),
                        new XElement("FullClassName", FullClassName),
                        new XElement("VendorId", "LanleTro")))
                .Save(AddinFile);
        }

        /// <inheritdoc />
        protected override void Disconnect()
        {
            if (File.Exists(AddinFile))
                File.Delete(AddinFile);
        }
    }
}
