using System;

namespace MelvaRa.Web.Dto
{
    /// <summary>
    /// Информация о файле
    /// </summary>
    public class RemoteFileInfoDto
    {
        /// <summary>
        /// Имя файла
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Дата-время создания
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Расширение
        /// </summary>
        public string Extension { get; set; }

        /// <summary>
        /// Имя файла без расширения
        /// </summary>
        public string NameWithoutExtension { get; set; }
    }
}
