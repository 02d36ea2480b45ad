using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace BelsaRen.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that records each request and answers with the given statuses in turn, the last one repeating.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        internal sealed class Received
        {
            public string Method;
            public string Path;
            public NameValueCollection Headers;
            public string Body;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly BlockingCollection<Received> _requests = new BlockingCollection<Received>();
        private readonly int[] _statuses;

        public TestServer(params int[] statuses)
        {
            _statuses = statuses;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Serve);
        }

        public int Port { get; }

        public string Url => "http://127.0.0.1:" + Port + "/";

        /// <summary>
        /// The next request, or null when none comes within the wait.
        /// </summary>
        public Received Next(int waitMilliseconds = 10000)
        {
            _requests.TryTake(out var received, waitMilliseconds);
            return received;
        }

        private async Task Serve()
        {
            for (var count = 0; ; count++)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    _requests.Add(new Received
                    {
                        Method = context.Request.HttpMethod,
                        Path = context.Request.Url.AbsolutePath,
                        Headers = context.Request.Headers,
                        Body = reader.ReadToEnd()
                    });
                }
                context.Response.StatusCode = _statuses[Math.Min(count, _statuses.Length - 1)];
                var answer = Encoding.UTF8.GetBytes("{\"message\":\"success\",\"sc\":1}");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
