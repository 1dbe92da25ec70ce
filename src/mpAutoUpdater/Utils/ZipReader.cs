namespace mpAutoUpdater.Utils
{
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    /// <summary>Reads a zip archive (the installer's .mpif and .zip packages)</summary>
    public class ZipReader
    {
        /// <summary>Initializes a new instance of the <see cref="ZipReader"/> class.</summary>
        /// <param name="stream">Archive stream; the caller keeps and disposes it</param>
        public ZipReader(Stream stream)
        {
            Entries = new ZipArchive(stream, ZipArchiveMode.Read, true).Entries
                .Select(e => new ZipEntry(e))
                .ToList();
        }

        /// <summary>Entries of the archive, in its order</summary>
        public List<ZipEntry> Entries { get; }

        /// <summary>Extracts a file entry, keeping its last write time</summary>
        /// <param name="entry">Entry of this archive</param>
        /// <param name="path">Target file</param>
        /// <param name="overwrite">True - an existing file is replaced</param>
        public void ExtractToFile(ZipEntry entry, string path, bool overwrite)
        {
            using (var source = entry.ArchiveEntry.Open())
            using (var target = new FileStream(path, overwrite ? FileMode.Create : FileMode.CreateNew))
            {
                source.CopyTo(target);
            }

            File.SetLastWriteTime(path, entry.LastWriteTime);
        }
    }
}
