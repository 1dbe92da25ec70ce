/*
 * Reports which supported products are running now. GetInfo checks each known process name through
 * IsRunning and keeps the display names of those found. It wraps them in an instance, which
 * IsAnyOpen and GetNames read without looking again.
 */
namespace SupportedProducts
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>Which supported products are running now</summary>
    public class DependencyAppsWorkStatus
    {
        /// <summary>Process names of the products</summary>
        private static readonly Dictionary<string, string> ProductProcesses = new Dictionary<string, string>
        {
            { "acad", "AutoCAD" },
            { "Revit", "Revit" },
            { "Renga", "Renga" },
            { "nCad", "nanoCAD" }
        };

        private readonly List<string> _names;

        private DependencyAppsWorkStatus(List<string> names)
        {
            _names = names;
        }

        /// <summary>True - a product is running</summary>
        public bool IsAnyOpen => _names.Count > 0;

        /// <summary>Looks for the products' processes</summary>
        public static DependencyAppsWorkStatus GetInfo()
        {
            // With acad and nCad running, the list holds AutoCAD and nanoCAD, and GetNames gives
            // them joined by a comma and space.
            return new DependencyAppsWorkStatus(ProductProcesses
                .Where(p => IsRunning(p.Key))
                .Select(p => p.Value)
                .ToList());
        }

        /// <summary>Names of the running products, joined</summary>
        public string GetNames() => string.Join(", ", _names);

        /// <summary>
        /// The name is matched without the .exe extension, across all sessions of the machine.
        /// </summary>
        private static bool IsRunning(string processName)
        {
            var processes = Process.GetProcessesByName(processName);
            // Only the count matters, so each Process object is disposed at once to release its
            // handle.
            foreach (var process in processes)
                process.Dispose();

            return processes.Length > 0;
        }
    }
}
