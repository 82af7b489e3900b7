using System;
using System.Net;

namespace Brivono.RCPlus
{
    /// <summary>
    /// A WebClient whose requests time out after the given milliseconds.
    /// </summary>
    public class WebDownload : WebClient
    {
        public WebDownload(int timeout)
        {
            this.Timeout = timeout;
        }

        public int Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = this.Timeout;
            }
            return request;
        }
    }
}
