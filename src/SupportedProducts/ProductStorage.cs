/*
 * Scans HKLM once, at construction, and builds one product object per installed AutoCAD, Revit,
 * nanoCAD or Renga version, kept in four public lists. GetExternalVersions then turns a product
 * name into its distinct version strings. SubKeys and GetValue give an empty array or string for a
 * missing key or value, so the scans never meet null.
 */
namespace SupportedProducts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Microsoft.Win32;
    using SupportedProducts.Products;

    /// <summary>The supported products installed on this machine, one object per installed version</summary>
    public class ProductStorage
    {
        private const string AutocadKey = @"SOFTWARE\Autodesk\AutoCAD";
        private const string RevitKey = @"SOFTWARE\Autodesk\Revit";
        private const string NanocadKey = @"SOFTWARE\Nanosoft\nanoCAD x64";
        /// <summary>
        /// Renga is found among the Programs and Features entries by its DisplayName.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Finds the installed versions where each product registers itself: AutoCAD under its release
        /// and product keys (the year is in ProductName), Revit under a key per year, nanoCAD under a key
        /// per version, and Renga in Programs and Features, which gives its folder.
        /// </summary>
        public ProductStorage()
        {
            foreach (var release in SubKeys(AutocadKey).Where(k => k.StartsWith("R", StringComparison.OrdinalIgnoreCase)))
            {
                // Every ACAD- product key becomes its own AutocadProduct, so several can share one
                // year.
                foreach (var product in SubKeys($@"{AutocadKey}\{release}").Where(k => k.StartsWith("ACAD-", StringComparison.OrdinalIgnoreCase)))
                {
                    var productKey = $@"{AutocadKey}\{release}\{product}";
                    // The first standalone 20xx in ProductName is taken, e.g. "AutoCAD 2024 -
                    // English" gives 2024. A missing ProductName reads as empty, so that product
                    // is skipped.
                    var year = Regex.Match(GetValue(productKey, "ProductName"), @"\b20\d\d\b");
                    if (year.Success)
                        Autocad.Add(new AutocadProduct(year.Value, productKey));
                }
            }

            // Only names that are exactly 20xx are kept, e.g. 2024 but not 2024.1.
            foreach (var year in SubKeys(RevitKey).Where(k => Regex.IsMatch(k, @"^20\d\d$")))
                Revit.Add(new RevitProduct(year));

            // Keys must be major.minor, e.g. 23.0. The full key path is kept for the product's
            // registration.
            foreach (var version in SubKeys(NanocadKey).Where(k => Regex.IsMatch(k, @"^\d+\.\d+$")))
                Nanocad.Add(new NanocadProduct(version, $@"{NanocadKey}\{version}"));

            foreach (var entry in SubKeys(UninstallKey))
            {
                var entryKey = $@"{UninstallKey}\{entry}";
                // An entry without a DisplayName reads as empty and never matches.
                if (!GetValue(entryKey, "DisplayName").StartsWith("Renga"))
                    continue;

                // Only the leading major.minor is kept, e.g. 8.2.15 gives 8.2.
                var version = Regex.Match(GetValue(entryKey, "DisplayVersion"), @"^\d+\.\d+");
                var folder = GetValue(entryKey, "InstallLocation");
                // An entry without an InstallLocation is skipped.
                if (version.Success && folder.Length > 0)
                    Renga.Add(new RengaProduct(version.Value, folder));
            }
        }

        /// <summary>AutoCAD versions</summary>
        public List<AutocadProduct> Autocad { get; } = new List<AutocadProduct>();

        /// <summary>Revit versions</summary>
        public List<RevitProduct> Revit { get; } = new List<RevitProduct>();

        /// <summary>Renga versions</summary>
        public List<RengaProduct> Renga { get; } = new List<RengaProduct>();

        /// <summary>nanoCAD versions</summary>
        public List<NanocadProduct> Nanocad { get; } = new List<NanocadProduct>();

        /// <summary>True - no supported product is installed</summary>
        public bool IsEmpty() => !Autocad.Any() && !Revit.Any() && !Renga.Any() && !Nanocad.Any();

        /// <summary>External versions of the installed product</summary>
        /// <param name="productName">"autocad", "revit", "renga" or "nanocad"</param>
        public IEnumerable<string> GetExternalVersions(string productName)
        {
            IEnumerable<SupportedProduct> products;
            // Names compare case-insensitively; an unknown name gives an empty sequence, not an
            // exception.
            switch (productName.ToLowerInvariant())
            {
                case "autocad":
                    products = Autocad;
                    break;
                case "revit":
                    products = Revit;
                    break;
                case "renga":
                    products = Renga;
                    break;
                case "nanocad":
                    products = Nanocad;
                    break;
                default:
                    products = Enumerable.Empty<SupportedProduct>();
                    break;
            }

            // Distinct drops repeats, e.g. two AutoCAD 2024 product keys give one 2024.
            return products.Select(p => p.ExternalVersion).Distinct();
        }

        private static string[] SubKeys(string keyName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }

        private static string GetValue(string keyName, string valueName)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                // A non-string value becomes text through ToString.
                return key?.GetValue(valueName)?.ToString() ?? string.Empty;
            }
        }
    }
}
