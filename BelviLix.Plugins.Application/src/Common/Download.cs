/*
 * Downloads a URL either into a file or into a string on a separate worker thread, and caps the
 * wait with a timeout. A subclass hands one of the two worker methods to RunDownloadWithTimeout,
 * which starts it on a new thread. The worker records success in DownloadStatus, and the text in
 * FileContent. The subclass reports success only if the thread ended in time and that flag is
 * true. Each constructor sets only the fields its matching worker reads: the target file name or
 * the encoding.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace BelviLix.Plugins.Application.Common
{
    public abstract class Download
    {
        protected Download(string url, string targetFileName)
        {
            FileUrl = url;
            TargetFileName = targetFileName;
        }

        protected Download(string url, Encoding encoding)
        {
            FileUrl = url;
            // A null encoding falls back to UTF-8; FileDownloadString passes null by default.
            FileDownloadEncoding = encoding == null ? Encoding.UTF8 : encoding;
        }

        public bool DownloadStatus { get; set; }

        public string FileContent { get; set; }

        private string FileUrl { get; }

        private string TargetFileName { get; }

        private Encoding FileDownloadEncoding { get; }

        public virtual bool RunDownloadWithTimeout(ThreadStart threadStart, TimeSpan timeout)
        {
            var downloadingThread = new Thread(threadStart);
            downloadingThread.Start();

            // Join returns false if the worker is still running when the timeout runs out; a zero
            // timeout only checks whether it has already ended.
            var resultJoining = downloadingThread.Join(timeout);

            if (!resultJoining)
            {
                downloadingThread.Abort();
            }

            return resultJoining;
        }

        public void WebDownloadFile()
        {
            // Reset first, so a true left by an earlier run is not reported when this attempt
            // throws; any exception is swallowed and leaves the flag false.
            DownloadStatus = false;

            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.DownloadFile(new Uri(FileUrl), TargetFileName);
                    DownloadStatus = true;
                }
            }
            catch
            {
            }
        }

        public void WebDownloadString()
        {
            // Both outputs are cleared before the attempt, so a failed call never leaves the text
            // of an earlier download behind.
            FileContent = string.Empty;
            DownloadStatus = false;

            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Encoding = FileDownloadEncoding;

                    FileContent = webClient.DownloadString(new Uri(FileUrl));
                    DownloadStatus = true;
                }
            }
            catch
            {
            }
        }
    }

    public class FileDownload : Download
    {
        public FileDownload(string url, string targetFileName, uint timeout) : base(url, targetFileName)
        {
            DownloadTimeout = timeout;
        }

        private uint DownloadTimeout { get; }

        public bool Download()
        {
            // The && reads DownloadStatus only after the worker thread has ended. The uint timeout
            // is in milliseconds, so 5000 waits at most 5 seconds.
            return RunDownloadWithTimeout(WebDownloadFile, TimeSpan.FromMilliseconds(DownloadTimeout)) && DownloadStatus;
        }
    }

    public class FileDownloadString : Download
    {
        public FileDownloadString(string url, uint timeout, Encoding encoding = null) : base(url, encoding)
        {
            DownloadTimeout = timeout;
        }

        private uint DownloadTimeout { get; }

        public bool Download(out string fileContent)
        {
            bool downloadResult = RunDownloadWithTimeout(WebDownloadString, TimeSpan.FromMilliseconds(DownloadTimeout)) && DownloadStatus;
            fileContent = downloadResult ? FileContent : string.Empty;
            return downloadResult;
        }
    }
}
