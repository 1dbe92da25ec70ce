namespace MelvaRa.Helpers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Windows;
    using MelvaRa.ViewModels;
    using MelvaRa.Web;
    using MelvaRa.Web.Models.Exceptions;

    /// <summary>
    /// Дополнительные инструменты для работы с сетью
    /// </summary>
    public static class WebUtils
    {
        /// <summary>
        /// Проверка доступа к интернету
        /// </summary>
        /// <param name="mainViewModel">Основная VM</param>
        /// <returns>True - если есть соединение</returns>
        public static async Task<Tuple<bool, string>> CheckForInternetConnectionAsync(MainViewModel mainViewModel)
        {
            // Every failure is returned as false with a reason string, so the caller gets a result
            // instead of an exception.
            try
            {
                // проверка работоспособности прокси
                var nodeUri = new Uri("https://updates.example/checkProxy.txt");
                using var webClient = new WebClient();
                // The file is fetched through the same proxy settings that the update client uses,
                // so a wrong proxy fails here first.
                Proxy.SetProxy(webClient, mainViewModel, false);
                // This is a blocking download inside an async method, so the caller waits on the
                // network before the first await.
                var str = webClient.DownloadString(nodeUri);

                // Контрольное слово в текстовом файле, подтверждающее правильность работы прокси
                if (str.Equals("00702ce2-6084-46b6-acd8-2f4e7c2cfd5a"))
                {
                    // Проверка соединения
                    using var apiClient = await UpdateApiClient.CreateClientAsync(mainViewModel);
                    // The site can be reachable while the API is not, which is why the two checks
                    // report different reasons.
                    var pingRespond = await apiClient.Ping();

                    // Нет связи по API
                    if (!pingRespond)
                        return new Tuple<bool, string>(false, "No connection to api");
                    
                    return new Tuple<bool, string>(true, string.Empty);
                }

                // A proxy that answers with a different page, such as a login page, ends up here
                // instead of throwing.
                return new Tuple<bool, string>(false, "No connection to site");
            }
            catch (WebException exception)
            {
                return new Tuple<bool, string>(false, exception.Message);
            }
            catch (HttpRequestException exception)
            {
                return new Tuple<bool, string>(false, exception.Message);
            }
            catch (TaskCanceledException exception)
            {
                return new Tuple<bool, string>(false, exception.Message);
            }
            catch (ClientException exception)
            {
                return new Tuple<bool, string>(false, exception.Message);
            }
            catch (Exception exception)
            {
                // A cancellation wrapped in another exception is treated as a timeout and reported
                // without a message box; so is any exception in silent mode.
                if (!(exception.InnerException is TaskCanceledException) && !MessageUtils.IsSilentMode)
                    MessageBox.Show(exception.Message + Environment.NewLine + exception.StackTrace);
                return new Tuple<bool, string>(false, exception.Message);
            }
        }
    }
}
