/*
 * Downloads one resource package to a temp file named after its package Id, then verifies and
 * registers it. The constructor turns a cookie string into a container and builds a WebClientEx.
 * That client copies the package length, hash and timestamp from the response headers into the
 * job. Start begins the asynchronous download once. Progress is forwarded to the owning
 * DownloadManager. On completion the handler maps network errors, checks the file, records the
 * package and the current user's ownership, and always reports one result through
 * owner.FireDownloadCompleted.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 下载任务。
    /// </summary>
    public class DownloadJob : IDisposable
    {
        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string downloadTempFileName;
        private volatile bool started;
        private volatile bool isFinished;
        private readonly WebClient client;
        private readonly DownloadManager owner;
        /// <summary>
        /// 下载任务。
        /// </summary>
        /// <param name="owner">下载管理器。</param>
        /// <param name="packageId">资源包标识。</param>
        /// <param name="title">标题。</param>
        /// <param name="url">下载地址。</param>
        /// <param name="cookieString">Cookie 字符串。</param>
        /// <param name="userAgent">用户代理。</param>
        public DownloadJob(DownloadManager owner, Guid packageId, string title, Uri url, string cookieString, string userAgent)
        {
            this.owner = owner;
            this.PackageId = packageId;
            this.Title = title;
            this.Url = url;
            this.CookieContainer = new CookieContainer();
            // Splits on ';' and then each item on its first '=' only, so "a=1; t=x=y" gives a=1
            // and t=x=y. Items without '=' are skipped, names and values are trimmed, each cookie
            // is scoped to the URL's host, and cookies that fail to build are logged and left out.
            string[] cookieItems = cookieString == null ? null : cookieString.Split(new char[] { ';' });
            if (cookieItems != null)
            {
                foreach (string item in cookieItems)
                {
                    string[] valueItems = item.Split(new char[] { '=' }, 2);
                    if (valueItems.Length >= 2)
                    {
                        try
                        {
                            Cookie cookie = new Cookie(valueItems[0].Trim(), valueItems[1].Trim());
                            cookie.Domain = url.Host;
                            this.CookieContainer.Add(cookie);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                    }
                }
            }

            // The package Id is written as 32 lowercase hex digits without hyphens plus ".rcx", so
            // a repeated download of the same package targets the same path.
            this.downloadTempFileName = Path.Combine(GlobalSettings.Default.DownloadTempPath, this.PackageId.ToString("N").ToLower() + ".rcx");

            // The client shares this job's container, so the parsed cookies go with the request
            // and response cookies are added to the same container.
            this.client = new WebClientEx(this, this.CookieContainer);
            this.client.Headers.Add("user-agent", userAgent);
            this.client.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
            // Both handlers are attached here once; Start only begins the transfer.
            this.client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);

            this.client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
        }

        /// <summary>
        /// -1 means the length is unknown, and CheckFile then skips the length test.
        /// </summary>
        private int packageLength = -1;
        /// <summary>
        /// Replaced from the response header when the response arrives; it becomes the downloaded
        /// file's last write time.
        /// </summary>
        private DateTime packageTimestamp = DateTime.Now;
        private class WebClientEx: WebClient
        {
            private readonly DownloadJob job;
            private readonly CookieContainer container = new CookieContainer();
            /// <summary>
            /// In seconds; the request timeouts below multiply it by 1000.
            /// </summary>
            private readonly int Timeout = 10;// 超时设置 10秒。
            public WebClientEx(DownloadJob job, CookieContainer container, int timeout = 10)
            {
                this.job = job;
                this.container = container;
                Timeout = timeout;
            }

            protected override WebRequest GetWebRequest(Uri address)
            {
                // The base request is created first, then a 10 s timeout becomes 10000 ms for both
                // the connection and read/write, and the shared container is attached.
                WebRequest result = base.GetWebRequest(address); // 重要。
                HttpWebRequest httpWebRequest = result as HttpWebRequest;
                if (httpWebRequest != null)
                {
                    httpWebRequest.Timeout = 1000 * Timeout;
                    httpWebRequest.ReadWriteTimeout = 1000 * Timeout;
                    httpWebRequest.CookieContainer = this.container;// 设置Cookies便于自动保存cookies。
                }
                return result;
            }

            protected override WebResponse GetWebResponse(WebRequest request, IAsyncResult result)
            {
                WebResponse r = base.GetWebResponse(request, result);
                HttpWebResponse httpWebResponse = r as HttpWebResponse;
                if (httpWebResponse != null)
                {
                    // ContentLength is -1 when the server sends none, which keeps the length check
                    // off.
                    job.packageLength = (int)httpWebResponse.ContentLength;
                    // The hash header is converted by CommonMethods.HashStringToBytes; when
                    // packageHash stays null, CheckFile skips the hash test.
                    job.packageHash = CommonMethods.HashStringToBytes(httpWebResponse.Headers["x-oss-meta-PackageHash"]);
                    DateTime timestamp;
                    if (!DateTime.TryParse(httpWebResponse.Headers["x-oss-meta-PackageTimestamp"], out timestamp))
                    {
                        // A missing or unparseable timestamp header falls back to the current
                        // local time cut to whole seconds through the "s" format, for example
                        // 10:15:30.742 becomes 10:15:30.
                        timestamp = DateTime.Parse(DateTime.Now.ToString("s"));
                    }
                    job.packageTimestamp = timestamp;
                }
                ReadCookies(r);
                return r;
            }
            /// <summary>
            /// Only the overload taking an IAsyncResult records package metadata; this one only
            /// collects cookies.
            /// </summary>
            protected override WebResponse GetWebResponse(WebRequest request)
            {
                WebResponse r = base.GetWebResponse(request);
                ReadCookies(r);
                return r;
            }

            private void ReadCookies(WebResponse r)
            {
                HttpWebResponse response = r as HttpWebResponse;
                if (response != null)// 设置Cookies便于自动保存cookies。
                {
                    CookieCollection cookies = response.Cookies;
                    // Response cookies are added to the shared container so later requests on this
                    // client send them.
                    this.container.Add(cookies);
                }
            }
        }

        private byte[] packageHash;
        /// <summary>
        /// Sets the file's last write time first, then reads the whole file into memory to hash it.
        /// A FormatException is thrown when a known length differs or when a supplied hash differs;
        /// the hash is compared byte by byte over the computed hash's length.
        /// </summary>
        private static void CheckFile(string fileName, int packageLength, byte[] packageHash, DateTime packageTimestamp)
        {
            FileInfo fi = new FileInfo(fileName);
            fi.LastWriteTime = packageTimestamp;

            int fileLength = (int)fi.Length;
            byte[] fileHash = CommonMethods.ComputeHash(File.ReadAllBytes(fileName));
            // 检查长度。
            if (packageLength > -1 && fileLength != packageLength)
            {
                throw new FormatException("文件长度不一致。");
            }
            // 检查哈希值。
            if (packageHash != null)
            {
                bool equals = true;
                for (int i = 0; i < fileHash.Length; i++)
                {
                    if (packageHash[i] != fileHash[i])
                    {
                        equals = false;
                        break;
                    }
                }
                if (!equals)
                {
                    throw new FormatException("文件哈希值不正确。");
                }
            }
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress is only forwarded; the owner turns it into its own events.
            this.owner.FireDownloadProgressChanged(this, e);
        }

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // finalEventArgs starts as the client's own arguments; every return inside the try
            // still passes through the finally, so exactly one completion is reported per
            // download.
            AsyncCompletedEventArgs finalEventArgs = e;
            try
            {
                if (e.Error != null)
                {
                    WebException webException = e.Error as WebException;
                    if (webException != null)
                    {
                        switch (webException.Status)
                        {
                            case WebExceptionStatus.NameResolutionFailure:
                                // Name resolution failures are reported with a plain Exception
                                // carrying a fixed message instead of the WebException.
                                finalEventArgs = new AsyncCompletedEventArgs(new Exception("无法连接到服务器。"), false, e.UserState);
                                return;
                            case WebExceptionStatus.RequestCanceled:
                                // A canceled request is reported as cancelled with no error.
                                finalEventArgs = new AsyncCompletedEventArgs(null, true, e.UserState);
                                return;
                        }
                    }
                    // Other errors are passed on unchanged in a fresh argument object.
                    finalEventArgs = new AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState);
                    return;

                }
                if (e.Cancelled)
                {
                    // A cancellation without an error is reported as it came, with no file checks.
                    return;
                }

                try
                {
                    // Length, hash and timestamp are checked before the file is parsed or
                    // registered; a failure reports the exception and skips registration.
                    CheckFile(this.downloadTempFileName, this.packageLength, this.packageHash, this.packageTimestamp);

                    Guid packageId;
                    string type;
                    int revision;
                    DateTime timestamp;
                    // Its outputs are not used here; any exception it throws becomes the
                    // download's reported error.
                    ResourcePackage.ParseZipComment(this.downloadTempFileName, out packageId, out type, out revision, out timestamp);
                    // The owner's package table entry for this Id is set to whatever
                    // DownloadManager.Default.AddPackageFile returns for the temp file.
                    this.owner.Packages[this.PackageId] = DownloadManager.Default.AddPackageFile(this.PackageId, this.downloadTempFileName, true);
                    // Only when a user is signed in and does not yet list the package; user data
                    // is saved right after the add.
                    if (LocalUserManager.Default.CurrentUser != null && !LocalUserManager.Default.CurrentUser.Resources.Contains(this.PackageId))
                    {
                        LocalUserManager.Default.CurrentUser.Resources.Add(this.PackageId);
                        LocalUserManager.Default.SaveUserData();
                    }
                }
                catch (Exception ex)
                {
                    finalEventArgs = new AsyncCompletedEventArgs(ex, false, e.UserState);
                }
            }
            finally
            {
                // Set before the event fires, so handlers already see IsFinished as true.
                this.isFinished = true;
                this.owner.FireDownloadCompleted(this, finalEventArgs);
            }
        }
        /// <summary>
        /// 标题。
        /// </summary>
        public string Title { get; private set; }
        /// <summary>
        /// 标识。
        /// </summary>
        public Guid PackageId { get; private set; }
        /// <summary>
        /// URL。
        /// </summary>
        public Uri Url { get; private set; }
        /// <summary>
        /// Cookie 容器。
        /// </summary>
        public CookieContainer CookieContainer { get; private set; }
        /// <summary>
        /// 开始下载。
        /// </summary>
        public void Start()
        {
            // A job starts once: later calls, even after completion, do nothing because started
            // stays true.
            if(this.started)return;
            if (this.client.IsBusy)
            {
                return;
            }
            this.started = true;
            // The download runs on the client's asynchronous path; completion arrives through
            // client_DownloadFileCompleted.
            this.client.DownloadFileAsync(this.Url, this.downloadTempFileName);
        }
        /// <summary>
        /// 取消下载。
        /// </summary>
        public void Cancel()
        {
            // A cancelled download still ends in client_DownloadFileCompleted and is reported as
            // cancelled.
            this.client.CancelAsync();
        }

        /// <summary>
        /// 释放。
        /// </summary>
        public void Dispose()
        {
            if (client != null)
            {
                // A running transfer is cancelled before the client is disposed.
                if (client.IsBusy)
                {
                    client.CancelAsync();
                }
                client.Dispose();
            }
        }
        /// <summary>
        /// 开始下载。
        /// </summary>
        public bool IsStarted { get { return this.started; } }
        /// <summary>
        /// 完成。
        /// </summary>
        public bool IsFinished { get { return this.isFinished; } }
    }
}
