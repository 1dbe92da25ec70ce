namespace MelvaRa.Web.Dto.Enums
{
    /// <summary>
    /// Тип компонента
    /// </summary>
    public enum ComponentType
    {
        /// <summary>
        /// Не определено
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Веб-установщик
        /// </summary>
        WebInstaller,

        /// <summary>
        /// База данных
        /// </summary>
        Data,

        /// <summary>
        /// База блоков DWG
        /// </summary>
        DwgBase,

        /// <summary>
        /// Общие внешние файлы
        /// </summary>
        ExtGeneralFiles
    }
}
