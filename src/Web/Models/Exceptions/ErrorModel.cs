namespace MelvaRa.Web.Models.Exceptions
{
    /// <summary>
    /// Модель возвращаемая для ошибки сервера
    /// </summary>
    public class ErrorModel
    {
        /// <summary>
        /// Ошибка
        /// </summary>
        public ApiException Error { get; set; }

        /// <summary>
        /// Код возврата
        /// </summary>
        public int StatusCode { get; set; }
    }
}
