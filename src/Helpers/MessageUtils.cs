namespace MelvaRa.Helpers
{
    using System;
    using System.IO;
    using MelvaRa.View;

    /// <summary>
    /// Messages to the user: a <see cref="LanleTroMessageBox"/> in the window, the log in silent mode
    /// </summary>
    public static class MessageUtils
    {
        /// <summary>True - the installer runs with "-s": nothing is shown, everything goes to the log</summary>
        public static bool IsSilentMode { get; set; }

        /// <summary>Log file, or null when nothing is logged</summary>
        public static string LogFile { get; set; }

        /// <summary>Appends a dated line to <see cref="LogFile"/>; never throws</summary>
        /// <param name="message">Text</param>
        public static void WriteToLog(string message)
        {
            if (string.IsNullOrEmpty(LogFile))
                return;

            try
            {
                File.AppendAllText(LogFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>Logs the exception and shows its message</summary>
        /// <param name="exception">Exception</param>
        public static void ShowException(Exception exception)
        {
            WriteToLog(exception.ToString());
            if (!IsSilentMode)
                LanleTroMessageBox.Show(exception.Message, LanleTroMessageBoxButtons.Ok, LanleTroMessageBoxIcon.Error);
        }

        /// <summary>Shows an error</summary>
        /// <param name="message">Text</param>
        public static void ShowError(string message)
        {
            Show(message, LanleTroMessageBoxButtons.Ok, LanleTroMessageBoxIcon.Error);
        }

        /// <summary>Shows an information</summary>
        /// <param name="message">Text</param>
        public static void ShowInfo(string message)
        {
            Show(message, LanleTroMessageBoxButtons.Ok, LanleTroMessageBoxIcon.Information);
        }

        /// <summary>Asks a question</summary>
        /// <param name="message">Text</param>
        /// <returns>True - the answer is Yes; always false in silent mode</returns>
        public static bool ShowQuestion(string message)
        {
            return Show(message, LanleTroMessageBoxButtons.YesNo, LanleTroMessageBoxIcon.Question) ==
                   LanleTroMessageBoxResult.Yes;
        }

        /// <summary>Offers to retry</summary>
        /// <param name="message">Text</param>
        /// <returns>True - the answer is Retry; always false in silent mode</returns>
        public static bool ShowRetryCancel(string message)
        {
            return Show(message, LanleTroMessageBoxButtons.RetryCancel, LanleTroMessageBoxIcon.Warning) ==
                   LanleTroMessageBoxResult.Retry;
        }

        private static LanleTroMessageBoxResult Show(
            string message, LanleTroMessageBoxButtons buttons, LanleTroMessageBoxIcon icon)
        {
            if (!IsSilentMode)
                return LanleTroMessageBox.Show(message, buttons, icon);

            WriteToLog(message);
            return LanleTroMessageBoxResult.None;
        }
    }
}
