namespace MelvaRa.Helpers
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>Closes LanleTro's own programs, which hold the files of the installation folder</summary>
    public static class LanleTroAppsCloser
    {
        private static readonly string[] AppNames = { "mpAutoUpdater", "mpConfig" };

        /// <summary>Closes them in this user's session</summary>
        /// <returns>Names of those still running</returns>
        public static List<string> CloseApps()
        {
            var sessionId = Process.GetCurrentProcess().SessionId;
            var stillRunning = new List<string>();
            foreach (var appName in AppNames)
            {
                foreach (var process in Process.GetProcessesByName(appName))
                {
                    using (process)
                    {
                        if (process.SessionId != sessionId)
                            continue;

                        try
                        {
                            process.Kill();
                            if (process.WaitForExit(5000))
                                continue;
                        }
                        catch
                        {
                            // no rights: it stays running
                        }

                        stillRunning.Add(appName);
                    }
                }
            }

            return stillRunning.Distinct().ToList();
        }
    }
}
