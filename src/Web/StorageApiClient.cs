/*
 * Downloads files from the storage server as streams or text and returns null instead of throwing
 * on any failure. Each download first checks a shared backoff deadline and skips the request while
 * it lies in the future. When a request fails with an error classed as unavailability (timeout,
 * transport or I/O error, or a status of 500 and above), RegisterFailure moves that deadline ten
 * minutes ahead. Other errors such as 404 do not. The deadline is static, so one failure pauses
 * every instance. Responses pass through HandleErrorAsync, which turns error statuses into the
 * ClientException or WebException that IsUnavailability inspects.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelvaRa.ViewModels;
using MelvaRa.Web.Models.Exceptions;

namespace MelvaRa.Web
{
    /// <summary>Клиент хранилища файлов</summary>
    public class StorageApiClient : BaseApiClient
    {
        /// <summary>
        /// Base address for every relative storage path in this class. The trailing slash keeps
        /// paths such as "Data/x" beneath it.
        /// </summary>
        private const string StorageBaseUrl = "https://storage.lanletro.example/";
        /// <summary>
        /// Length of the pause applied after a failure counted as unavailability.
        /// </summary>
        private static readonly TimeSpan UnavailablePeriod = TimeSpan.FromMinutes(10);
        private bool _disable;
        /// <summary>
        /// UTC tick count before which all storage requests are skipped. It is read and written
        /// through Interlocked because 64-bit reads and writes are not guaranteed atomic in 32-bit
        /// processes.
        /// </summary>
        private static long _unavailableUntilTicks;

        /// <summary>
        /// Private, so instances come from CreateClient. Requests time out after 60 seconds, and
        /// such a timeout counts as unavailability.
        /// </summary>
        private StorageApiClient(MainViewModel mainViewModel, string url)
            : base(mainViewModel, url, 60)
        {
        }

        /// <summary>Create instance</summary>
        public static StorageApiClient CreateClient(MainViewModel mainViewModel)
        {
            return new StorageApiClient(mainViewModel, StorageBaseUrl);
        }
        
        /// <summary>Получение файлов MPIF для автообновления</summary>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Stream</returns>
        public async Task<System.IO.Stream> DownloadAutoUpdaterMpif(string fileName)
        {
            if (_disable)
                return null;

            // Inside the backoff window this returns null without a network call, the same result
            // a failed download gives.
            if (SkipBecauseUnavailable())
                return null;

            try
            {
                var response = await HttpClient.GetAsync("AutoUpdater/" + fileName);
                // HandleErrorAsync throws on statuses of 400 and up, so only successful bodies
                // reach ReadAsStreamAsync. The content stream is handed to the caller and the
                // response is not disposed here.
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch (Exception exception)
            {
                // Every exception is swallowed and reported as null. RegisterFailure only decides
                // whether it also starts the ten-minute backoff.
                RegisterFailure(exception);
                return null;
            }
        }

        /// <summary>Получение файла данных ExtGeneralFiles.mpif</summary>
        public async Task<System.IO.Stream> DownloadExtGeneralFilesMpif()
        {
            if (_disable)
                return null;

            if (SkipBecauseUnavailable())
                return null;

            try
            {
                var response = await HttpClient.GetAsync("ExtGeneralData/ExtGeneralFiles.mpif");
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch (Exception exception)
            {
                RegisterFailure(exception);
                return null;
            }
        }
        
        /// <summary>Получение файла компонентов по имени файла</summary>
        /// <param name="fileName">Только имя файла</param>
        public async Task<System.IO.Stream> DownloadComponentMpif(string fileName)
        {
            if (_disable)
                return null;

            // The folder is chosen from the file name. The checks run in order and a later match
            // overwrites an earlier one, so "ExtData_1.mpif" goes to ExtDlls/ because the Ext
            // prefix is tested last. A name matching none keeps the empty path, which requests the
            // base address itself.
            var url = string.Empty;
            if (fileName.Contains("DwgBase_")) 
                url = "DwgBase/" + fileName;
            if (fileName.Contains("Data_")) 
                url = "Data/" + fileName;
            if (fileName.Contains("Configurator_")) 
                url = "Configurator/" + fileName;
            if (fileName.StartsWith("Ext")) 
                url = "ExtDlls/" + fileName;

            if (SkipBecauseUnavailable())
                return null;

            try
            {
                var response = await HttpClient.GetAsync(url);
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch (Exception exception)
            {
                RegisterFailure(exception);
                return null;
            }
        }

        /// <summary>Получение файла плагина</summary>
        /// <param name="product">Имя продукта</param>
        /// <param name="productVersion">Версия продукта</param>
        /// <param name="pluginName">Имя плагина</param>
        /// <param name="version">Версия плагина</param>
        public async Task<System.IO.Stream> DownloadPluginMpif(string product, string productVersion, string pluginName, string version)
        {
            if (_disable)
                return null;

            if (SkipBecauseUnavailable())
                return null;

            try
            {
                // Without a product version the file is {plugin}_{version}.mpif, otherwise
                // {plugin}_{productVersion}_{version}.mpif. For example, product "A", plugin "P",
                // productVersion "2" and version "1.0" give Plugins/A/P/P_2_1.0.mpif.
                var url = string.IsNullOrEmpty(productVersion) ? 
                    $"Plugins/{product}/{pluginName}/{pluginName}_{version}.mpif" :
                    $"Plugins/{product}/{pluginName}/{pluginName}_{productVersion}_{version}.mpif";
                var response = await HttpClient.GetAsync(url);
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch (Exception exception)
            {
                RegisterFailure(exception);
                return null;
            }
        }

        /// <summary>Загрузка файла базы данных (без расширения)</summary>
        public async Task<System.IO.Stream> DownloadDataBase(string fileName)
        {
            if (_disable)
                return null;

            if (SkipBecauseUnavailable())
                return null;

            try
            {
                var url = "Data/" + fileName;
                var response = await HttpClient.GetAsync(url);
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch (Exception exception)
            {
                RegisterFailure(exception);
                return null;
            }
        }

        /// <summary>Загрузка файла базы данных (без расширения)</summary>
        public async Task<System.IO.Stream> DownloadDwgBase(string fileName)
        {
            if (_disable)
                return null;

            if (SkipBecauseUnavailable())
                return null;

            try
            {
                var url = "DwgBase/" + fileName;
                var response = await HttpClient.GetAsync(url);
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch (Exception exception)
            {
                RegisterFailure(exception);
                return null;
            }
        }

        /// <summary>
        /// Downloads the core zip archive from the storage root, under the same backoff and
        /// null-on-failure rules as the other downloads.
        /// </summary>
        public async Task<System.IO.Stream> DownloadCore()
        {
            if (_disable)
                return null;

            if (SkipBecauseUnavailable())
                return null;

            try
            {
                var response = await HttpClient.GetAsync("LanleTro.zip");
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            }
            catch (Exception exception)
            {
                RegisterFailure(exception);
                return null;
            }
        }

        /// <summary>
        /// Returns the product's standard menu XML as text, or null on any failure or during
        /// backoff.
        /// </summary>
        public async Task<string> DownloadMenuFile(string product)
        {
            if (_disable)
                return null;

            if (SkipBecauseUnavailable())
                return null;

            try
            {
                // The product name is joined with a fixed suffix, e.g. product "A" requests
                // "Menu/A standard menu.xml".
                var url = "Menu/" + product + " standard menu.xml";
                // ConfigureAwait(false) lets the continuations run off the caller's
                // synchronization context, such as the WPF dispatcher.
                var response = await HttpClient.GetAsync(url).ConfigureAwait(false);
                await response.HandleErrorAsync().ConfigureAwait(false);
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                RegisterFailure(exception);
                return null;
            }
        }

        private static bool SkipBecauseUnavailable()
        {
            // The initial value 0 is always in the past, so no request is skipped until a failure
            // has been registered.
            var unavailableUntilTicks = Interlocked.Read(ref _unavailableUntilTicks);
            return DateTime.UtcNow.Ticks < unavailableUntilTicks;
        }

        private static bool IsUnavailability(Exception exception)
        {
            // Walks the exception and its inner exceptions, and the first recognized type decides.
            // An unrecognized one, such as a JSON parsing error, falls through to its inner
            // exception.
            for (var current = exception; current != null; current = current.InnerException)
            {
                switch (current)
                {
                    // Timeouts (HttpClient raises TaskCanceledException, a subclass of
                    // OperationCanceledException), connection and socket errors, and I/O errors
                    // all count as the server being unavailable.
                    case OperationCanceledException _:
                    case HttpRequestException _:
                    case SocketException _:
                    case System.IO.IOException _:
                        return true;
                    case ClientException clientException:
                        // A ClientException counts only for a status of 500 and above, so a 404
                        // for one missing file does not block other downloads.
                        return GetStatusCode(clientException) >= 500;
                    case WebException webException:
                        // A WebException built from a message alone, as HandleErrorAsync builds
                        // it, has status UnknownError. Its last word is parsed as a status name:
                        // e.g. "Error with code: BadGateway" gives 502, which counts. Any other
                        // WebException status means a transport failure and counts.
                        if (webException.Status == WebExceptionStatus.UnknownError)
                        {
                            return Enum.TryParse(webException.Message.Substring(webException.Message.LastIndexOf(' ') + 1), out HttpStatusCode statusCode) &&
                                   (int)statusCode >= 500;
                        }

                        return true;
                }
            }

            // If no recognized type appears anywhere in the chain, the failure does not start the
            // backoff.
            return false;
        }

        private static int GetStatusCode(ClientException clientException)
        {
            // Accepts both forms HandleErrorAsync produces: digits such as "503" from an
            // ErrorModel, or a name such as "ServiceUnavailable" from an HTML page. Anything else
            // gives 0, which stays below 500.
            if (int.TryParse(clientException.StatusCode, out var statusCode))
                return statusCode;

            return Enum.TryParse(clientException.StatusCode, out HttpStatusCode status) ? (int)status : 0;
        }

        private static void RegisterFailure(Exception exception)
        {
            if (!IsUnavailability(exception))
                return;

            // Sets the deadline to now plus ten minutes rather than extending it, so a failure at
            // time T skips requests until T+10 min. A request already in flight that fails later
            // moves the deadline again.
            Interlocked.Exchange(ref _unavailableUntilTicks, (DateTime.UtcNow + UnavailablePeriod).Ticks);
        }
    }
}
