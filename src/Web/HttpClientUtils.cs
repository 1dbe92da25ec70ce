/*
 * Extension helpers shared by the API clients: Newtonsoft.Json serialization of request and
 * response bodies, turning error responses into exceptions, and building URL query strings from an
 * object's public properties. Callers use them in a fixed order: GetAsync, then HandleErrorAsync
 * to throw on a 4xx or 5xx status, then GetDataAsync or a raw content read. ToQueryString(object)
 * goes through ToNameValueCollection and then the NameValueCollection overload.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MelvaRa.Web.Models.Exceptions;
using Newtonsoft.Json;

namespace MelvaRa.Web
{
    /// <summary>Http extensions for <see cref="HttpClient"/></summary>
    public static class HttpClientUtils
    {
        /// <summary>Получение данных из <see cref="HttpResponseMessage"/></summary>
        /// <typeparam name="T">Тип получаемых данных, контроллер должен возвращать JSON определенного типа</typeparam>
        /// <returns>Инициализированные данные</returns>
        public static async Task<T> GetDataAsync<T>(this HttpResponseMessage response)
            where T : new()
        {
            // The whole body is read as text and deserialized to T. The new() constraint is not
            // used to build a fallback, so a body of null yields null.
            return (T)JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync(), typeof(T));
        }

        /// <summary>
        /// Конвертация объекта в <see cref="StringContent"/>, предназначенный для отправки на сервер в
        /// теле запроса <see cref="HttpClient.PostAsync(string,HttpContent)"/>
        /// </summary>
        /// <param name="dto">Конвертируемые данные</param>
        /// <returns>Конвертированные в StringContent данные</returns>
        public static StringContent ToStringContent(this object dto)
        {
            // Uses default Newtonsoft.Json settings and marks the body as UTF-8 application/json.
            return new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, "application/json");
        }

        /// <summary>Проверка респонза на ошибку, проверка статус кода</summary>
        /// <param name="response">Результат запроса</param>
        public static async Task HandleErrorAsync(this HttpResponseMessage response)
        {
            // Only statuses of 400 and above throw. 2xx and 3xx responses return without the body
            // being read.
            if ((int)response.StatusCode >= (int)HttpStatusCode.BadRequest)
            {
                var contentType = response.Content.Headers.ContentType;
                // An HTML error page is not JSON, so its raw text becomes the message. The status
                // is passed as the enum name, e.g. 404 gives "NotFound".
                if (contentType != null && contentType.MediaType == "text/html")
                    throw new ClientException(await response.Content.ReadAsStringAsync(), response.StatusCode.ToString());

                // Otherwise the body is read as an ErrorModel. Its numeric StatusCode becomes a
                // digit string such as "500", so consumers of ClientException.StatusCode may see
                // either a name or digits.
                var body = await response.GetDataAsync<ErrorModel>();
                if (body != null)
                    throw new ClientException(
                        body.Error,
                        body.StatusCode.ToString());

                // Reached when the body deserializes to null. The message ends with the status
                // name, e.g. "Error with code: BadGateway", and StorageApiClient parses that last
                // word back into a status.
                throw new WebException($"Error with code: {response.StatusCode}");
            }
        }

        /// <summary>Преобразование объекта в NameValueCollection</summary>
        /// <param name="queryObject">Объект</param>
        /// <returns>NameValueCollection</returns>
        public static NameValueCollection ToNameValueCollection(this object queryObject)
        {
            var result = new NameValueCollection();

            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(queryObject))
            {
                // A null property value becomes an empty string, so every property still yields a
                // key; e.g. new { fileName = (string)null } gives fileName with an empty value.
                var val = descriptor.GetValue(queryObject)?.ToString() ?? string.Empty;
                result.Add(descriptor.Name, val);
            }

            return result;
        }

        /// <summary>Преобразование в строку запроса</summary>
        /// <param name="queryObject">Класс для преобразования</param>
        /// <returns>Строка запроса</returns>
        public static string ToQueryString(this object queryObject)
        {
            var nvc = queryObject.ToNameValueCollection();
            return ToQueryString(nvc);
        }

        /// <summary>Преобразование в строку запроса</summary>
        /// <param name="nvc">NameValueCollection</param>
        /// <returns>Строка запроса</returns>
        public static string ToQueryString(this NameValueCollection nvc)
        {
            // A null collection gives an empty string, not a lone "?".
            if (nvc == null)
                return string.Empty;

            var stringBuilder = new StringBuilder();

            foreach (string key in nvc.Keys)
            {
                // Null or whitespace keys are dropped. Each value of a multi-valued key is written
                // as its own key=value pair.
                if (string.IsNullOrWhiteSpace(key)) continue;
                var values = nvc.GetValues(key);
                if (values == null) continue;
                foreach (var value in values)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // The first pair starts with "?" and later ones with "&". Key and value
                        // are percent-encoded, e.g. fileName "a b.mpif" gives
                        // "?fileName=a%20b.mpif".
                        stringBuilder.Append(stringBuilder.Length == 0 ? "?" : "&");
                        stringBuilder.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(value));
                    }
                    else
                    {
                        stringBuilder.Append(stringBuilder.Length == 0 ? "?" : "&");
                        // An empty value still writes its key, as "key=".
                        stringBuilder.AppendFormat("{0}=", Uri.EscapeDataString(key));
                    }
                }
            }

            // An empty collection returns an empty string, so callers can append the result to a
            // path unconditionally.
            return stringBuilder.ToString();
        }
    }
}
