namespace mpConfig.Helpers
{
    using System;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>The user's configuration file</summary>
    public static class UserConfigFile
    {
        /// <summary>%AppData%\LanleTro Data\UserData</summary>
        public static string UserDataDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LanleTro Data", "UserData");

        /// <summary>The user's configuration file in <see cref="UserDataDirectory"/></summary>
        private static string ConfigFile => Path.Combine(UserDataDirectory, "UserConfig.xml");

        /// <summary>Creates the user data folder and the configuration file when they are missing</summary>
        public static void InitConfigFile()
        {
            Directory.CreateDirectory(UserDataDirectory);
            if (!File.Exists(ConfigFile))
                new XElement("UserConfig").Save(ConfigFile);
        }
    }
}
