/*
 * Holds one API request: an HTTP method, a URL and a parameters object of any shape. Json.NET
 * serializes these under the keys method, url and params.
 */
using System;
using Newtonsoft.Json;

namespace Brivono.RCPlus.Services.API
{
    class Operation
    {
        [JsonProperty("method")]
        public String Method { get; set; }
        [JsonProperty("url")]
        public String Url { get; set; }
        [JsonProperty("params")]
        public object Parameters { get; set; }

        public Operation()
        {
            // constructor
        }

        public Operation(String method, String url)
        {
            this.Method = method;
            this.Url = url;
        }

    }
}
