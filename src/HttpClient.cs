/*
 * The HTTP client of the wizard: System.Net.Http's client with the WebClient-style downloads the
 * pages use. A download started on the UI thread raises its events there. Timeout bounds each
 * download; CancelAsync stops a running one, whose completion then says Cancelled; an HTTP error
 * status is an Error. num keeps the grid row of the component being downloaded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RalmeTia
{
    /// <summary>
    /// One instance runs one download at a time, since cts and cancelled are shared by all its
    /// downloads.
    /// </summary>
    public class HttpClient : System.Net.Http.HttpClient
    {
        internal int num;
        private CancellationTokenSource cts;
        private bool cancelled;

        public HttpClient()
        {
        }

        public HttpClient(int num)
        {
            this.num = num;
        }

        public bool IsBusy
        {
            // IsBusy is true from the start of Download until its finally block clears cts.
            get { return cts != null; }
        }

        public void CancelAsync()
        {
            // cancelled is set before the token fires, so the resulting exception is reported as a
            // cancellation rather than an error. Called while idle, it only sets the flag, and the
            // next Download resets it.
            cancelled = true;
            cts?.Cancel();
        }

        public delegate void DownloadDataCompletedEventHandler(object sender, DownloadDataCompletedEventArgs e);
        public event DownloadDataCompletedEventHandler DownloadDataCompleted;
        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<DownloadFileCompletedEventArgs> DownloadFileCompleted;

        public async void DownloadDataAsync(string url)
        {
            byte[] result = null;
            // Download catches every exception, so this async void method only reports through the
            // event. Result stays null after a failure or cancellation.
            Exception error = await Download(url, async (response, token) => result = await response.Content.ReadAsByteArrayAsync());
            DownloadDataCompleted?.Invoke(this, new DownloadDataCompletedEventArgs(result, error, cancelled));
        }

        public async void DownloadFileAsync(string url, string file)
        {
            Exception error = await Download(url, async (response, token) =>
            {
                // Without a Content-Length header, length is 0 and no progress event is raised.
                long length = response.Content.Headers.ContentLength ?? 0;
                using (Stream input = await response.Content.ReadAsStreamAsync())
                using (FileStream output = File.Create(file))
                {
                    byte[] buffer = new byte[65536];
                    long received = 0;
                    int n;
                    while ((n = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, n, token);
                        received += n;
                        // Integer division truncates. With 65536 of 200000 bytes received, the
                        // progress is 32 percent.
                        if (length > 0)
                            DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs((int)(received * 100 / length)));
                    }
                }
            });
            DownloadFileCompleted?.Invoke(this, new DownloadFileCompletedEventArgs(error, cancelled));
        }

        // Returns the failure of the download, null when it succeeded or was cancelled.
        private async Task<Exception> Download(string url, Func<HttpResponseMessage, CancellationToken, Task> read)
        {
            cancelled = false;
            // The token fires Timeout after the start, so it bounds the whole download, including
            // the body read, and not only the headers.
            cts = new CancellationTokenSource(Timeout);
            try
            {
                // ResponseHeadersRead lets read stream the body instead of buffering it first.
                using (HttpResponseMessage response = await GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                {
                    // A non-success status throws HttpRequestException, which is returned as the
                    // error.
                    response.EnsureSuccessStatusCode();
                    await read(response, cts.Token);
                }
                return null;
            }
            catch (Exception ex)
            {
                if (cancelled)
                    return null;
                // Without CancelAsync, a cancellation can only come from a timeout. It becomes a
                // TimeoutException whose message names the URL, which is the text Console prints.
                return ex is OperationCanceledException ? new TimeoutException("Timeout " + url) : ex;
            }
            finally
            {
                // cts is cleared before control returns to the awaiting method, so IsBusy is
                // already false when the completion event is raised.
                cts.Dispose();
                cts = null;
            }
        }

        public class DownloadDataCompletedEventArgs : AsyncCompletedEventArgs
        {
            /// <summary>
            /// Result does not check Error or Cancelled before returning. It is simply null after a
            /// failed or cancelled download.
            /// </summary>
            public byte[] Result { get; }

            public DownloadDataCompletedEventArgs(byte[] result, Exception error, bool cancelled) : base(error, cancelled, null)
            {
                Result = result;
            }
        }

        public class DownloadProgressChangedEventArgs : ProgressChangedEventArgs
        {
            public DownloadProgressChangedEventArgs(int progressPercentage) : base(progressPercentage, null)
            {
            }
        }

        public class DownloadFileCompletedEventArgs : AsyncCompletedEventArgs
        {
            public DownloadFileCompletedEventArgs(Exception error, bool cancelled) : base(error, cancelled, null)
            {
            }
        }
    }
}
