/*
 * Queries the update service for component, plugin and data-file lists, the general version, and
 * individual files, using routes relative to a fixed base address. Most methods wrap their request
 * in RetryRequest, so a failure is attempted three times with a 1000 ms pause after each attempt,
 * about 3 s of waiting, before the last exception propagates. Each request calls HandleErrorAsync
 * before reading the body, so error statuses also cause a retry. DownloadMenuFile instead makes a
 * single attempt and returns null on any error. Instances come only from CreateClientAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelvaRa.ViewModels;
using MelvaRa.Web.Dto;

namespace MelvaRa.Web
{
    /// <summary>Клиент обновлений</summary>
    public class UpdateApiClient : BaseApiClient
    {
        /// <summary>
        /// Route prefixes resolve beneath the base address because the base ends with a slash, e.g.
        /// "components/generalversion".
        /// </summary>
        private const string ExtGeneralDataRoute = "extgeneraldata";
        private const string InstallationFilesRoute = "installationfiles";
        private const string MenuRoute = "menu";
        private const string ComponentsRoute = "components";
        private const string Url = "https://update.lanletro.example/";

        private UpdateApiClient(MainViewModel mainViewModel, string url, int timeout) 
            : base(mainViewModel, url, timeout)
        {
        }

        /// <summary>Create client</summary>
        /// <param name="timeout">Timeout in seconds</param>
        public static async Task<UpdateApiClient> CreateClientAsync(MainViewModel mainViewModel, int timeout = 60)
        {
            // The one-millisecond delay makes the method complete asynchronously. The client
            // itself is built synchronously on the next line.
            await Task.Delay(1);
            return new UpdateApiClient(mainViewModel, Url, timeout);
        }

        /// <summary>Получение всех компонентов таблицы, без повторений и CLO.exe</summary>
        public async Task<List<ComponentDto>> GetAllComponents() => 
            await RetryRequest(async () =>
            {
                var response = await HttpClient.GetAsync($"{ComponentsRoute}/components");
                await response.HandleErrorAsync();
                var components = await response.GetDataAsync<List<ComponentDto>>();
                // Entries the converter could not recognize arrive as Unknown and are dropped from
                // the returned list.
                return components.Where(c => c.ComponentType != Dto.Enums.ComponentType.Unknown).ToList();
            });

        /// <summary>Получение данных о всех плагинах</summary>
        public async Task<List<PluginDto>> GetAllPlugins() => 
            await RetryRequest(async () =>
            {
                var response = await HttpClient.GetAsync($"{ComponentsRoute}/functions");
                await response.HandleErrorAsync();
                return await response.GetDataAsync<List<PluginDto>>();
            });
        
        /// <summary>Get data files from ExtGeneralFiles</summary>
        public async Task<List<RemoteFileInfoDto>> GetExtGeneralFileInfos() => 
            await RetryRequest(async () =>
            {
                var response = await HttpClient.GetAsync($"{ExtGeneralDataRoute}/fileinfos");
                await response.HandleErrorAsync();
                return await response.GetDataAsync<List<RemoteFileInfoDto>>();
            });

        /// <summary>Download file from ExtGeneralFiles</summary>
        /// <returns>File stream</returns>
        public async Task<System.IO.Stream> DownloadExtGeneralFile(string fileName) =>
            await RetryRequest(async () =>
            {
                var qs = new
                {
                    fileName
                };
                // The anonymous object becomes the query string, e.g. fileName "a b.dat" requests
                // download?fileName=a%20b.dat.
                var response = await HttpClient.GetAsync($"{ExtGeneralDataRoute}/download{qs.ToQueryString()}");
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            });

        /// <summary>
        /// Url-to download installation package (for show progress in form)
        /// </summary>
        /// <returns>Relative url</returns>
        public string GetUrlForDownloadInstallationPackageWithProgress() => $"{InstallationFilesRoute}/package";

        /// <summary>Получение требуемого файла для загрузки (без прогресса)</summary>
        /// <param name="fileName">Только имя файла</param>
        /// <returns>Stream</returns>
        public async Task<System.IO.Stream> DownloadInstallationFile(string fileName) =>
            await RetryRequest(async () =>
            {
                var response = await HttpClient.GetAsync($"{InstallationFilesRoute}/mpif?fileName={fileName}");
                await response.HandleErrorAsync();
                return await response.Content.ReadAsStreamAsync();
            });

        /// <summary>Получение общей версии по главному файлу Core в StorageBox</summary>
        /// <returns>Версия или null - если не найдено (будет сгенерирована ошибка)</returns>
        public async Task<Version> GetGeneralVersion() =>
            await RetryRequest(async () =>
            {
                var response = await HttpClient.GetAsync($"{ComponentsRoute}/generalversion");
                await response.HandleErrorAsync();
                // The body is a JSON string, so quotes are stripped before parsing, e.g.
                // "\"2.1.0\"" becomes version 2.1.0. Unparseable text returns null without a
                // retry, because no exception is thrown.
                return Version.TryParse((await response.Content.ReadAsStringAsync()).Replace("\"", string.Empty), out var result) ? result : null;
            });

        /// <summary>Получение стандартного меню</summary>
        /// <param name="product">Продукт</param>
        public async Task<string> DownloadMenuFile(string product)
        {
            // Not retried: the first failure, including an error status, gives null.
            try
            {
                // The product is the last path segment of the menu route, and unlike the storage
                // client's DownloadMenuFile there is no backoff check.
                var response = await HttpClient.GetAsync($"{MenuRoute}/{product}").ConfigureAwait(false);
                await response.HandleErrorAsync().ConfigureAwait(false);
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch
            {
                return null;
            }
        }
    }
}
