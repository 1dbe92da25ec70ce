namespace MelvaRa.Models
{
    /// <summary>Страницы главного окна</summary>
    public enum PageControl
    {
        /// <summary>Приветствие и выбор языка</summary>
        Welcome,

        /// <summary>Лицензионное соглашение</summary>
        License,

        /// <summary>Выбор продуктов</summary>
        SelectProducts,

        /// <summary>Найдена установленная версия</summary>
        Update,

        /// <summary>Перемещение в AppData</summary>
        MoveToAppData,

        /// <summary>Установка</summary>
        Installation,

        /// <summary>Завершение</summary>
        End,

        /// <summary>Доступна новая версия установщика</summary>
        NewVersion,

        /// <summary>Нет соединения</summary>
        NoWebConnection
    }
}
