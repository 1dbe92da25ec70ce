namespace mpAutoUpdater.Models
{
    using System.IO;

    /// <summary>Плагин для установки</summary>
    public class LanleTroPlugin
    {
        /// <summary>Имя</summary>
        public string Name { get; set; }

        /// <summary>Внешняя версия продукта, для которой устанавливается плагин</summary>
        public string AvailProductExternalVersion { get; set; }

        /// <summary>Доступно-ли добавление на ленту</summary>
        public bool CanAddToRibbon { get; set; }

        /// <summary>Версия</summary>
        public string Version { get; set; }

        /// <summary>Продукт, для которого предназначен плагин</summary>
        public string ProductFor { get; set; }

        /// <summary>Имя файла установки (.mpif)</summary>
        public string InstallationFileName { get; set; }

        /// <summary>Загруженный архив плагина</summary>
        public Stream Stream { get; set; }
    }
}
