namespace MelvaRa.Helpers
{
    using System.Net;
    using System.Net.Http;
    using MelvaRa.ViewModels;

    /// <summary>The proxy that the user set on the no-connection page</summary>
    public static class Proxy
    {
        /// <summary>Sets the proxy for <see cref="HttpClientHandler"/></summary>
        /// <param name="handler">Handler</param>
        /// <param name="mainViewModel">Main VM with the proxy settings</param>
        /// <param name="useDefaultCredentials">True - the user's credentials when no login is given</param>
        public static void SetProxy(HttpClientHandler handler, MainViewModel mainViewModel, bool useDefaultCredentials)
        {
            var proxy = GetProxy(mainViewModel, useDefaultCredentials);
            if (proxy == null)
                return;

            handler.Proxy = proxy;
            handler.UseProxy = true;
        }

        /// <summary>Sets the proxy for <see cref="WebClient"/></summary>
        /// <param name="webClient">Web client</param>
        /// <param name="mainViewModel">Main VM with the proxy settings</param>
        /// <param name="useDefaultCredentials">True - the user's credentials when no login is given</param>
        public static void SetProxy(WebClient webClient, MainViewModel mainViewModel, bool useDefaultCredentials)
        {
            var proxy = GetProxy(mainViewModel, useDefaultCredentials);
            if (proxy != null)
                webClient.Proxy = proxy;
        }

        /// <summary>Sets the proxy for <see cref="WebRequest"/></summary>
        /// <param name="webRequest">Web request</param>
        /// <param name="mainViewModel">Main VM with the proxy settings</param>
        /// <param name="useDefaultCredentials">True - the user's credentials when no login is given</param>
        public static void SetProxy(WebRequest webRequest, MainViewModel mainViewModel, bool useDefaultCredentials)
        {
            var proxy = GetProxy(mainViewModel, useDefaultCredentials);
            if (proxy != null)
                webRequest.Proxy = proxy;
        }

        private static WebProxy GetProxy(MainViewModel mainViewModel, bool useDefaultCredentials)
        {
            if (!mainViewModel.SetUpProxy)
                return null;

            var address = string.IsNullOrEmpty(mainViewModel.ProxyPort)
                ? mainViewModel.ProxyAddress
                : $"{mainViewModel.ProxyAddress}:{mainViewModel.ProxyPort}";
            var proxy = new WebProxy(address);
            if (!string.IsNullOrEmpty(mainViewModel.ProxyLogin))
                proxy.Credentials = new NetworkCredential(mainViewModel.ProxyLogin, mainViewModel.ProxyPassword);
            else
                proxy.UseDefaultCredentials = useDefaultCredentials;

            return proxy;
        }
    }
}
