namespace SupportedProducts
{
    using System;

    /// <summary>What the products report through</summary>
    public static class SupportProductInteraction
    {
        /// <summary>Shows and logs an exception</summary>
        public static Action<Exception> ShowExceptionAction { get; set; }

        /// <summary>Shows an expected failure without logging</summary>
        public static Action<Exception> ShowExceptionActionWithoutLog { get; set; }

        /// <summary>Message: no Renga connector</summary>
        public static string RengaConnectionApplicationNotFound { get; set; }

        /// <summary>Message: no LanleTro module for the Renga version</summary>
        public static string RengaConnectionLanleTroModuleNotFound { get; set; }

        /// <summary>Message: no SDK file for the Renga version</summary>
        public static string RengaConnectionSdkNotFound { get; set; }

        /// <summary>LanleTro's Extensions folder</summary>
        public static string ExtensionsDirectory { get; set; }
    }
}
