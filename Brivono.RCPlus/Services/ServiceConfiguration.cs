/*
 * Keeps process-wide settings for service calls in one lazily created instance. The application
 * id, secret and user agent stay null until someone sets them, and RequestInterval sets the delay
 * between requests.
 */
using System;

namespace Brivono.RCPlus.Services
{
    public class ServiceConfiguration
    {
        private static ServiceConfiguration instance;
        public static ServiceConfiguration Default
        {
            get
            {
                if (instance == null)
                    instance = new ServiceConfiguration();
                return instance;
            }
        }

        public String AppId { get; set; }
        public String AppSecret { get; set; }

        public String UserAgent { get; set; }


        public int RequestInterval { get; set; } // millisecond

        private ServiceConfiguration()
        {
            this.AppId = null;
            this.AppSecret = null;
            this.UserAgent = null;
            // The default is 1000 ms, which means one second between requests.
            this.RequestInterval = 1000; // reqsend interval
        }

    }
}
