namespace mpAutoUpdater.Utils
{
    using System;
    using System.IO.Compression;

    /// <summary>Entry of a zip archive</summary>
    public class ZipEntry
    {
        /// <summary>Initializes a new instance of the <see cref="ZipEntry"/> class.</summary>
        /// <param name="archiveEntry">Entry of the archive</param>
        internal ZipEntry(ZipArchiveEntry archiveEntry)
        {
            ArchiveEntry = archiveEntry;
        }

        /// <summary>Path inside the archive</summary>
        public string FullName => ArchiveEntry.FullName;

        /// <summary>File name; empty for a folder</summary>
        public string Name => ArchiveEntry.Name;

        /// <summary>True - the entry is a folder</summary>
        public bool IsDirectory => FullName.EndsWith("/") || FullName.EndsWith("\\");

        /// <summary>Last write time of the file</summary>
        public DateTime LastWriteTime => ArchiveEntry.LastWriteTime.DateTime;

        internal ZipArchiveEntry ArchiveEntry { get; }
    }
}
