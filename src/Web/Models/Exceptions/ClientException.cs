using System;

namespace MelvaRa.Web.Models.Exceptions
{
    /// <summary>
    /// Ошибка, преобразованная из ошибки сервера
    /// </summary>
    public class ClientException : Exception
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="exception">Ошибка, полученная с сервера</param>
        /// <param name="statusCode">Код возврата</param>
        public ClientException(ApiException exception, string statusCode = null)
        {
            // Message and StackTrace come from the server payload, not from this process.
            Message = exception.Message;
            StackTrace = exception.StackTrace;
            StatusCode = statusCode;

            // The server's inner error chain is copied recursively, one level per nested object.
            if (exception.InnerError != null)
                InnerException = new ClientException(exception.InnerError);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="exception">Внутренняя ошибка, полученная с сервера</param>
        public ClientException(ApiInnerException exception)
        {
            Message = exception.Message;
            StackTrace = exception.StackTrace;

            // Inner exceptions built from the inner error chain carry no StatusCode.
            if (exception.InnerError != null)
                InnerException = new ClientException(exception.InnerError);
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="statusCode">Код ответа</param>
        public ClientException(string message, string statusCode)
        {
            Message = message;
            StatusCode = statusCode;
        }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public override string Message { get; }
        
        /// <summary>
        /// Трассировка стека
        /// </summary>
        public override string StackTrace { get; }

        /// <summary>
        /// Код статуса
        /// </summary>
        public string StatusCode { get; }

        /// <summary>
        /// Внутренняя ошибка сервера
        /// </summary>
        public new ClientException InnerException { get; }
    }
}
