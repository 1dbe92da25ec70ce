namespace MelvaRa.Web.Dto.Enums
{
    /// <summary>
    /// Продукт, для которого предназначен плагин. Имя - папка и часть адреса плагинов
    /// </summary>
    public enum ProductFor
    {
        /// <summary>
        /// AutoCAD
        /// </summary>
        AutoCAD,

        /// <summary>
        /// Revit
        /// </summary>
        Revit,

        /// <summary>
        /// Renga
        /// </summary>
        Renga,

        /// <summary>
        /// nanoCAD
        /// </summary>
        nanoCAD
    }
}
