using BelsaRen.Utils;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BelsaRen.Tests
{
    public class HttpListenerUtilsTests
    {
        [Fact]
        public async Task ReturnsTheDownloadPagesRequestUrlOrEmptyWhenNoneComes()
        {
            var pending = HttpListenerUtils.GetRenleniaWebRequestUrlAsync();
            // Mono counts a port with a closed connection in TIME_WAIT as used, so the first free port may be a later one
            using (var client = await ConnectToListenerAsync())
            {
                var port = ((IPEndPoint)client.Client.RemoteEndPoint).Port;
                var request = Encoding.ASCII.GetBytes("GET /download?id=campaign-7 HTTP/1.1\r\nHost: 127.0.0.2:" + port + "\r\n\r\n");
                await client.GetStream().WriteAsync(request, 0, request.Length);
                Assert.Equal("http://127.0.0.2:" + port + "/download?id=campaign-7", await pending);
            }

            Assert.Equal(string.Empty, await HttpListenerUtils.GetRenleniaWebRequestUrlAsync());
        }

        private static async Task<TcpClient> ConnectToListenerAsync()
        {
            for (var attempt = 0; attempt < 100; attempt++)
            {
                for (var port = 10069; port >= 10060; port--)
                {
                    var client = new TcpClient();
                    try
                    {
                        await client.ConnectAsync("127.0.0.2", port);
                        return client;
                    }
                    catch (SocketException)
                    {
                        client.Close();
                    }
                }
                await Task.Delay(20);
            }
            throw new TimeoutException("Nothing listens on 127.0.0.2.");
        }
    }
}
