namespace mpAutoUpdater.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>Zip archive reader</summary>
    public class ZipReader
    {
        /// <summary>Opens the archive</summary>
        public ZipReader(Stream stream) => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");

        /// <summary>Entries</summary>
        public List<ZipEntry> Entries { get; } = new List<ZipEntry>();

        /// <summary>Extracts the entry</summary>
        public void ExtractToFile(ZipEntry entry, string path, bool overwrite) => throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");
    }
}
