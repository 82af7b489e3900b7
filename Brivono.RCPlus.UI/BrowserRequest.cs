using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using Brivono.Utils;

namespace Brivono.RCPlus.UI
{
    /// <summary>
    /// Runs one request in a hidden WebBrowser on its own STA thread and blocks the caller until
    /// the page loads or the timeout passes. The result, error and callback are held in fields, so
    /// an instance serves one request at a time.
    /// </summary>
    public class BrowserRequest
    {
        public const string PostlHeaders = "Content-Type: application/x-www-form-urlencoded";

        private AutoResetEvent eventDocumentCompleted = new AutoResetEvent(false);
        private object requestResult;
        private Exception error;
        private BrowserCallBack callback;
        private ApplicationContext browserLoop;

        public BrowserRequest()
        {
        }

        /// <summary>
        /// WebBrowser is a COM control that needs an STA thread with a message loop.
        /// Application.Run supplies the loop so DocumentCompleted can fire, and it runs until the
        /// handler calls ExitThread or the request times out; the browser is then disposed.
        /// </summary>
        private void runBrowserThread(Uri url, string targetFrameName, byte[] postData, string additionalHeaders)
        {
            var loop = browserLoop = new ApplicationContext();
            var thread = new Thread(() =>
            {
                var browser = new WebBrowser();
                browser.DocumentCompleted += browser_DocumentCompleted;
                browser.Navigate(url, targetFrameName, postData, additionalHeaders);
                Application.Run(loop);
                browser.Dispose();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            var browser = sender as WebBrowser;
            // DocumentCompleted also fires for frames inside the page. Only the event whose Url
            // matches the browser's own runs the callback.
            if (browser.Url == e.Url)
            {
                try
                {
                    requestResult = callback(browser);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    // The caller is signalled before the loop ends, so it resumes whether the
                    // callback returned or threw.
                    eventDocumentCompleted.Set();
                    Application.ExitThread();
                }
            }
        }

        protected object Request(BrowserCallBack callback, string urlString, IDictionary<string, string> post, string additionalHeaders, int timeout = 10000)
        {
            return Request(callback, new Uri(urlString), post, additionalHeaders, timeout);
        }

        protected object Request(BrowserCallBack callback, Uri url, IDictionary<string, string> post, string additionalHeaders, int timeout = 10000)
        {
            this.callback = callback;
            this.requestResult = null;
            this.error = null;
            // A request that timed out may have signalled since.
            this.eventDocumentCompleted.Reset();

            byte[] postData;

            // With no pairs, postData stays null and Navigate issues a GET. Any pair turns the
            // request into a POST.
            if (post == null || post.Count < 1)
            {
                postData = null;
            }
            else
            {
                var postBuilder = new StringBuilder();
                foreach (var pair in post)
                {
                    if (postBuilder.Length > 0)
                    {
                        postBuilder.Append("&");
                    }
                    // Keys are joined as given and values URL-encoded; for example,
                    // {a:1, b:"x&y"} gives "a=1&b=x%26y".
                    postBuilder.AppendFormat("{0}={1}", pair.Key, System.Web.HttpUtility.UrlEncode(pair.Value));
                }
                postData = Encoding.UTF8.GetBytes(postBuilder.ToString());
            }

            runBrowserThread(url, null, postData, additionalHeaders);

            // On timeout the browser thread's loop is ended and the exception is thrown at once,
            // without waiting for the browser thread.
            if (!eventDocumentCompleted.WaitOne(timeout))
            {
                browserLoop.ExitThread();
                throw new TimeoutException("RCPlus server connection timeout.");
            }

            if (error != null)
            {
                // An exception raised by the callback on the browser thread is rethrown here, on
                // the calling thread.
                throw error;
            }

            return requestResult;
        }

        private object GetHtml(WebBrowser browser)
        {
            return browser.DocumentText;
        }

        protected string PostHtml(string urlString, IDictionary<string, string> items, int timeout = 10000)
        {
            return Request(GetHtml, urlString, items, PostlHeaders, timeout) as string;
        }
    }
}
