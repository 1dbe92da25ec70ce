namespace mpConfig.Helpers
{
    using System;
    using System.IO;

    /// <summary>Revit's add-ins folder of the current user</summary>
    public static class RevitAddinsLocation
    {
        /// <summary>%AppData%\Autodesk\Revit\Addins</summary>
        /// <param name="create">True - the folder is created when it is missing</param>
        public static string Get(bool create)
        {
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins");
            if (create)
                Directory.CreateDirectory(folder);

            return folder;
        }
    }
}
