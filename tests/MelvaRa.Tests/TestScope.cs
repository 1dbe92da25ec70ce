namespace MelvaRa.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Win32;

    /// <summary>
    /// Registry keys and folders that a test writes, removed on dispose: each from its first
    /// ancestor that did not exist before.
    /// </summary>
    internal sealed class TestScope : IDisposable
    {
        private readonly List<Action> _cleanUps = new List<Action>();

        public RegistryKey CreateKey(RegistryKey hive, string path)
        {
            Key(hive, path);
            return hive.CreateSubKey(path);
        }

        /// <summary>Marks a registry key that the code under test creates</summary>
        public void Key(RegistryKey hive, string path)
        {
            var parts = path.Split('\\');
            for (var i = 1; i <= parts.Length; i++)
            {
                var ancestor = string.Join("\\", parts, 0, i);
                using (var existing = hive.OpenSubKey(ancestor))
                {
                    if (existing != null)
                        continue;
                }

                _cleanUps.Add(() => hive.DeleteSubKeyTree(ancestor, false));
                break;
            }
        }

        /// <summary>Marks a folder that the code under test creates</summary>
        public string Folder(string path)
        {
            var top = path;
            while (Path.GetDirectoryName(top) is { } parent && !Directory.Exists(parent))
                top = parent;

            if (!Directory.Exists(top))
                _cleanUps.Add(() => { if (Directory.Exists(top)) Directory.Delete(top, true); });

            return path;
        }

        public string TempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "MelvaRaTests_" + Guid.NewGuid().ToString("N"));
            Folder(folder);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            for (var i = _cleanUps.Count - 1; i >= 0; i--)
                _cleanUps[i]();
        }
    }
}
