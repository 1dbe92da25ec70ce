namespace MelvaRa.Web.Dto.Enums
{
    /// <summary>
    /// Модули Ренги
    /// </summary>
    public enum RengaProduct
    {
        /// <summary>
        /// Не определено
        /// </summary>
        None = 0,

        /// <summary>
        /// Для любых модулей
        /// </summary>
        Any,

        /// <summary>
        /// Архитектура
        /// </summary>
        Architecture,

        /// <summary>
        /// Конструкция
        /// </summary>
        Structure,

        /// <summary>
        /// Инженерия
        /// </summary>
        MEP
    }
}
