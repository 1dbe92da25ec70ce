namespace mpAutoUpdater.Utils
{
    using System;

    /// <summary>Zip archive entry</summary>
    public class ZipEntry
    {
        /// <summary>Path in the archive</summary>
        public string FullName { get; set; }

        /// <summary>File name</summary>
        public string Name { get; set; }

        /// <summary>True - a folder</summary>
        public bool IsDirectory { get; set; }

        /// <summary>Last write time</summary>
        public DateTime LastWriteTime { get; set; }
    }
}
