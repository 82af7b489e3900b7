/*
 * Sends each server operation as a JSON request, one at a time per instance, spaced at least the
 * configured interval apart. A public call builds an Operation from a method, a relative address
 * and a body object. Execute serializes the body, waits out the interval, uploads it and returns
 * the response text.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Brivono.RCPlus.Services.API
{
    /// <summary>
    /// 服务器接口：每个操作是一个 JSON 请求（方法、相对地址、参数为正文）
    /// </summary>
    public class ServiceAPI
    {
        private readonly Uri baseUrl;
        private readonly ServiceConfiguration config;
        /// <summary>
        /// MinValue makes the first computed wait negative, so the first request goes out at once.
        /// </summary>
        private DateTime lastRequest = DateTime.MinValue;

        public ServiceAPI(Uri baseUrl, ServiceConfiguration config)
        {
            this.baseUrl = baseUrl;
            this.config = config;
        }

        /// <summary>
        /// PUT devices/&lt;isn&gt;/events，正文为事件的 JSON
        /// </summary>
        public void PutDeviceEvent(string deviceIsn, DeviceEvent value)
        {
            // Escaping keeps an ISN containing '/' or '?' inside its own path segment.
            Execute(new Operation("PUT", string.Format("devices/{0}/events", Uri.EscapeDataString(deviceIsn))) { Parameters = value });
        }

        private string Execute(Operation op)
        {
            lock (this)
            {
                // With an interval of 500 ms and the last request 200 ms ago this waits 300 ms;
                // the sleep happens inside the lock, so concurrent callers queue behind it.
                double wait = config.RequestInterval - (DateTime.Now - lastRequest).TotalMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
                try
                {
                    using (var wc = new WebClient())
                    {
                        wc.Encoding = Encoding.UTF8;
                        wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                        if (config.UserAgent != null)
                            wc.Headers[HttpRequestHeader.UserAgent] = config.UserAgent;
                        return wc.UploadString(new Uri(baseUrl, op.Url), op.Method, JsonConvert.SerializeObject(op.Parameters));
                    }
                }
                finally
                {
                    // Set in finally, so a failed request still delays the next one; the gap is
                    // measured from completion, not from start.
                    lastRequest = DateTime.Now;
                }
            }
        }
    }
}
