namespace MelvaRa.Utils
{
    using System;
    using System.Threading.Tasks;
    using MelvaRa.ViewModels;
    using MelvaRa.Web.Dto.Enums;

    /// <summary>Standard menus</summary>
    public static class MenuUtils
    {
        /// <summary>Saves the product's standard menu</summary>
        public static Task SetStandardMenu(
            ProductFor product, string installationFolder, string userDataDirectory, MainViewModel mainViewModel) =>
            throw new NotImplementedException("Installation helpers: unpacking, rights, versions, user files, menus, firewall, the old registry key, closing LanleTro's programs");
    }
}
