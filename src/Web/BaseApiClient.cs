using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MelvaRa.ViewModels;

namespace MelvaRa.Web
{
    /// <summary>Represents base API client</summary>
    public abstract class BaseApiClient : IDisposable 
    {
        /// <summary>Initializes a new instance of the <see cref="BaseApiClient" /> class.</summary>
        /// <param name="mainViewModel"><see cref="MainViewModel"/> instance</param>
        /// <param name="url">Base api URL</param>
        /// <param name="timeout">HTTP request timeout (in seconds)</param>
        protected BaseApiClient(MainViewModel mainViewModel, string url, int timeout)
        {
            // use proxy
            var handler = new HttpClientHandler();
            // The proxy is applied to the handler before the HttpClient takes ownership of it,
            // because handler settings cannot be changed once a request has been sent.
            Helpers.Proxy.SetProxy(handler, mainViewModel, false);

            // http client
            if (!url.EndsWith("/"))
                url += "/";

            // A trailing slash is forced on the base address so relative routes append to it;
            // without it the last path segment of the base address would be replaced.
            HttpClient = new HttpClient(handler)
            {
                BaseAddress = new Uri(url),
                Timeout = TimeSpan.FromSeconds(timeout)
            };
        }

        internal HttpClient HttpClient { get; }

        /// <summary>This code added to correctly implement the <see cref="IDisposable"/> pattern.</summary>
        public void Dispose()
        {
            HttpClient?.Dispose();
        }

        /// <summary>The ping.</summary>
        /// <returns>The <see cref="Task"/>.</returns>
        public async Task<bool> Ping()
        {
            try
            {
                // An empty relative path requests the base address itself.
                var response = await HttpClient.GetAsync(string.Empty);
                // Any reply other than 502 or 500 counts as reachable, including 404 and 503; a
                // thrown exception or timeout counts as down.
                return response.StatusCode !=0 && 
                       response.StatusCode != HttpStatusCode.BadGateway &&
                       response.StatusCode != HttpStatusCode.InternalServerError;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>Make request with retry</summary>
        protected static async Task<T> RetryRequest<T>(
            Func<Task<T>> func, 
            int retryCount = 3, 
            int retryTimeout = 1000)
        {
            // Every failure, including a non-retryable one such as a 404, waits retryTimeout
            // milliseconds and is retried. With the defaults that means 3 attempts, and a final 1
            // second delay before the last exception is rethrown.
            var tryCount = 0;
            Exception lastException = null;
            while (tryCount < retryCount)
            {
                tryCount++;
                try
                {
                    return await func.Invoke();
                }
                catch (Exception exception)
                {
                    lastException = exception;
                    await Task.Delay(retryTimeout);
                }
            }

            // The HttpRequestException below is only reached when retryCount is zero or less,
            // since then no attempt ever runs.
            if (lastException != null)
                throw lastException;

            throw new HttpRequestException("Can't get request after retrying");
        }
    }
}
