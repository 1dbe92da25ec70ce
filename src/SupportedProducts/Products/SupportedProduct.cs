namespace SupportedProducts.Products
{
    using System;
    using System.IO;
    using System.Security;

    /// <summary>An installed version of a supported product that LanleTro connects to</summary>
    public abstract class SupportedProduct
    {
        /// <summary>Initializes a new instance of the <see cref="SupportedProduct"/> class.</summary>
        /// <param name="externalVersion">External version, as a plug-in lists it (such as "2024")</param>
        protected SupportedProduct(string externalVersion)
        {
            ExternalVersion = externalVersion;
        }

        /// <summary>External version, as a plug-in lists it in AvailProductExternalVersion</summary>
        public string ExternalVersion { get; }

        /// <summary>
        /// True - LanleTro is registered with this product version. Setting it registers LanleTro or
        /// removes the registration; a failure is reported through <see cref="SupportProductInteraction"/>.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    return GetIsConnected();
                }
                catch (Exception exception)
                {
                    Report(exception);
                    return false;
                }
            }

            set
            {
                try
                {
                    if (value)
                        Connect();
                    else
                        Disconnect();
                }
                catch (Exception exception)
                {
                    Report(exception);
                }
            }
        }

        /// <summary>LanleTro's installation folder: the parent of its Extensions folder</summary>
        protected static string InstallationFolder =>
            Path.GetDirectoryName(SupportProductInteraction.ExtensionsDirectory.TrimEnd('\\', '/'));

        /// <summary>Reads the registration</summary>
        protected abstract bool GetIsConnected();

        /// <summary>Registers LanleTro</summary>
        protected abstract void Connect();

        /// <summary>Removes the registration</summary>
        protected abstract void Disconnect();

        /// <summary>
        /// No write access is a failure that the user can act on, so it is shown without the log;
        /// anything else goes through the full exception report.
        /// </summary>
        private static void Report(Exception exception)
        {
            if (exception is UnauthorizedAccessException || exception is SecurityException)
                SupportProductInteraction.ShowExceptionActionWithoutLog?.Invoke(exception);
            else
                SupportProductInteraction.ShowExceptionAction?.Invoke(exception);
        }
    }
}
