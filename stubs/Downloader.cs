// Stand-in for the Downloader package, which NuGet does not serve here: only the members that MainWindow uses.
// It downloads the whole file over one HTTP stream, with the user agent and the timeout of its configuration;
// the chunking and parallel settings are kept but not used.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Downloader
{
    public class RequestConfiguration
    {
        public string UserAgent { get; set; }
    }

    public class DownloadConfiguration
    {
        public int BufferBlockSize { get; set; } = 8192;
        public int ChunkCount { get; set; } = 1;
        public int MaxTryAgainOnFailover { get; set; }
        public bool ParallelDownload { get; set; }
        public int ParallelCount { get; set; }
        public int Timeout { get; set; } = 100000;
        public bool RangeDownload { get; set; }
        public long MinimumSizeOfChunking { get; set; }
        public bool ReserveStorageSpaceBeforeStartingDownload { get; set; }
        public RequestConfiguration RequestConfiguration { get; set; } = new RequestConfiguration();
    }

    public class DownloadService
    {
        private readonly DownloadConfiguration _options;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public DownloadService() : this(new DownloadConfiguration())
        {
        }

        public DownloadService(DownloadConfiguration options)
        {
            _options = options;
        }

        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        public void CancelAsync()
        {
            _cancellation.Cancel();
        }

        public Task DownloadFileTaskAsync(string address, string fileName)
        {
            var token = _cancellation.Token;
            return Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    Download(address, fileName, token);
                }
                catch (Exception e)
                {
                    error = e;
                }
                var cancelled = token.IsCancellationRequested;
                DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, null));
            });
        }

        private void Download(string address, string fileName, CancellationToken token)
        {
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.UserAgent = _options.RequestConfiguration?.UserAgent;
            request.Timeout = _options.Timeout;
            request.ReadWriteTimeout = _options.Timeout;
            using (token.Register(request.Abort))
            using (var response = request.GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(fileName))
            {
                var buffer = new byte[_options.BufferBlockSize];
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    output.Write(buffer, 0, read);
                }
            }
        }
    }
}
