namespace MelvaRa.Utils
{
    using System.IO;
    using System.Threading.Tasks;
    using MelvaRa.ViewModels;
    using MelvaRa.Web;
    using MelvaRa.Web.Dto.Enums;

    /// <summary>Standard menus of the products</summary>
    public static class MenuUtils
    {
        /// <summary>
        /// Downloads the product's standard menu into the installation's Data folder, and makes it the
        /// user's menu when the user has none of that product yet. A failed download changes nothing.
        /// </summary>
        /// <param name="product">Product</param>
        /// <param name="installationFolder">LanleTro's folder</param>
        /// <param name="userDataDirectory">The user's data folder</param>
        /// <param name="mainViewModel">Main VM (proxy)</param>
        public static async Task SetStandardMenu(
            ProductFor product, string installationFolder, string userDataDirectory, MainViewModel mainViewModel)
        {
            string menu;
            using (var storageClient = StorageApiClient.CreateClient(mainViewModel))
            {
                menu = await storageClient.DownloadMenuFile(product.ToString());
            }

            if (menu == null)
            {
                using (var apiClient = await UpdateApiClient.CreateClientAsync(mainViewModel))
                {
                    menu = await apiClient.DownloadMenuFile(product.ToString());
                }
            }

            if (menu == null)
                return;

            var dataFolder = Path.Combine(installationFolder, "Data");
            Directory.CreateDirectory(dataFolder);
            File.WriteAllText(Path.Combine(dataFolder, $"{product} standard menu.xml"), menu);

            var userMenu = Path.Combine(userDataDirectory, $"{product} menu.xml");
            if (File.Exists(userMenu))
                return;

            Directory.CreateDirectory(userDataDirectory);
            File.WriteAllText(userMenu, menu);
        }
    }
}
