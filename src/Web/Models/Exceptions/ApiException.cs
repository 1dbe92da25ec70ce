using System;
using System.Collections.Generic;

namespace MelvaRa.Web.Models.Exceptions
{
    /// <summary>
    /// Ошибка сервера
    /// </summary>
    public class ApiException
    {
        /// <summary>
        /// Код ошибки
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Сообщение ошибки
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Трассировка стека
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Цель, в которой была обнаружена ошибка
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// Дополнительные данные об обнаруженной ошибке
        /// </summary>
        public IEnumerable<Exception> Details { get; set; }

        /// <summary>
        /// Описание внутренней ошибки
        /// </summary>
        public ApiInnerException InnerError { get; set; }
    }
    
    /// <summary>
    /// Внутренняя ошибка сервера
    /// </summary>
    public class ApiInnerException
    {
        /// <summary>
        /// Код ошибки
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Сообщение ошибки
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Трассировка стека
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// Описание внутренней ошибки
        /// </summary>
        public ApiInnerException InnerError { get; set; }
    }
}
