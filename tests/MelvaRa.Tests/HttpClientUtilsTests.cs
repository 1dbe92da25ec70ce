namespace MelvaRa.Tests
{
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using MelvaRa.Web;
    using MelvaRa.Web.Models.Exceptions;
    using Xunit;

    /// <summary>Query strings and server errors</summary>
    public class HttpClientUtilsTests
    {
        [Fact]
        public void ToQueryString_KeepsKeyOfNullValue()
        {
            Assert.Equal("?fileName=a%20b&version=", new { fileName = "a b", version = (string)null }.ToQueryString());
        }

        [Fact]
        public async Task HandleErrorAsync_JsonErrorModel_ThrowsClientException()
        {
            var response = new HttpResponseMessage(HttpStatusCode.BadRequest)
            {
                Content = new StringContent(
                    "{\"Error\":{\"Message\":\"Bad file\",\"InnerError\":{\"Message\":\"Inner\"}},\"StatusCode\":400}",
                    Encoding.UTF8,
                    "application/json")
            };

            var exception = await Assert.ThrowsAsync<ClientException>(() => response.HandleErrorAsync());

            Assert.Equal("Bad file", exception.Message);
            Assert.Equal("400", exception.StatusCode);
            Assert.Equal("Inner", exception.InnerException.Message);
        }

        [Fact]
        public async Task HandleErrorAsync_HtmlBody_ThrowsClientExceptionWithPage()
        {
            var response = new HttpResponseMessage(HttpStatusCode.BadGateway)
            {
                Content = new StringContent("<html>down</html>", Encoding.UTF8, "text/html")
            };

            var exception = await Assert.ThrowsAsync<ClientException>(() => response.HandleErrorAsync());

            Assert.Equal("<html>down</html>", exception.Message);
            Assert.Equal("BadGateway", exception.StatusCode);
        }

        [Fact]
        public async Task HandleErrorAsync_EmptyBody_ThrowsWebExceptionWithCode()
        {
            var response = new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
            {
                Content = new StringContent(string.Empty)
            };

            var exception = await Assert.ThrowsAsync<WebException>(() => response.HandleErrorAsync());

            Assert.Equal("Error with code: ServiceUnavailable", exception.Message);
        }
    }
}
