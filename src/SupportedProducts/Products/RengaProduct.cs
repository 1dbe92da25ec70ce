namespace SupportedProducts.Products
{
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// An installed Renga: LanleTro's connector is a plug-in described in the product's Plugins folder
    /// </summary>
    public class RengaProduct : SupportedProduct
    {
        /// <summary>LanleTro-Renga connector in the Extensions folder</summary>
        public const string ConnectorFileName = "LanleTro.RengaConnector.dll";

        /// <summary>LanleTro's module for a Renga version, in Extensions\Renga\{major version}</summary>
        public const string ModuleFileName = "LanleTro.Renga.dll";

        /// <summary>Renga's SDK file for a Renga version, in Extensions\Renga\{major version}</summary>
        public const string SdkFileName = "Renga.NET.PluginUtility.dll";

        private readonly string _rengaFolder;

        /// <summary>Initializes a new instance of the <see cref="RengaProduct"/> class.</summary>
        /// <param name="externalVersion">External version (such as "8.2")</param>
        /// <param name="rengaFolder">The product's installation folder</param>
        public RengaProduct(string externalVersion, string rengaFolder)
            : base(externalVersion)
        {
            _rengaFolder = rengaFolder;
        }

        private string PluginDirectory => Path.Combine(_rengaFolder, "Plugins", "LanleTro");

        private string Rndesc => Path.Combine(PluginDirectory, "LanleTro.rndesc");

        /// <inheritdoc />
        protected override bool GetIsConnected() => File.Exists(Rndesc);

        /// <inheritdoc />
        protected override void Connect()
        {
            var connector = Path.Combine(SupportProductInteraction.ExtensionsDirectory, ConnectorFileName);
            var versionDirectory = Path.Combine(
                SupportProductInteraction.ExtensionsDirectory, "Renga", ExternalVersion.Split('.')[0]);
            var missing =
                !File.Exists(connector) ? SupportProductInteraction.RengaConnectionApplicationNotFound :
                !File.Exists(Path.Combine(versionDirectory, ModuleFileName)) ? SupportProductInteraction.RengaConnectionLanleTroModuleNotFound :
                !File.Exists(Path.Combine(versionDirectory, SdkFileName)) ? SupportProductInteraction.RengaConnectionSdkNotFound :
                null;
            if (missing != null)
            {
                SupportProductInteraction.ShowExceptionActionWithoutLog?.Invoke(new FileNotFoundException(missing));
                return;
            }

            Directory.CreateDirectory(PluginDirectory);
            new XElement(
                    "RengaPlugin",
                    new XElement("Name", "LanleTro"),
                    new XElement("Vendor", "LanleTro"),
                    new XElement("PluginFilename", connector),
                    new XElement("Type", "net"))
                .Save(Rndesc);
        }

        /// <inheritdoc />
        protected override void Disconnect()
        {
            if (Directory.Exists(PluginDirectory))
                Directory.Delete(PluginDirectory, true);
        }
    }
}
