/*
 * Loads a page in the browser only to confirm that it answers: Request returns true for any
 * non-empty page text and throws RequestException with ERROR_UNKNOWN otherwise, while timeouts
 * surface as TimeoutException from BrowserRequest.
 */
using System;
using System.Windows.Forms;
using Brivono.Utils;

namespace Brivono.RCPlus.UI
{
    public class GoHomeRequest : BrowserRequest
    {
        private readonly Uri url;

        public GoHomeRequest(Uri url)
            : base()
        {
            this.url = url;
        }

        private object ProcessHtml(WebBrowser browser)
        {
            return browser.DocumentText;
        }

        public bool Request()
        {
            string response = Request(ProcessHtml, url, null, BrowserRequest.PostlHeaders) as string;

            if (string.IsNullOrEmpty(response))
            {
                throw new RequestException(ResponseCode.ERROR_UNKNOWN, "Bad response.");
            }

            return true;
        }
    }
}
