// Stand-in for the Heijden.DNS resolver library, written for this project: the members
// ServerRecord uses, the lookup itself handed on to the DnsClient package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using DnsClient;
using DnsClient.Protocol;

namespace Heijden.DNS
{
    /// <summary>
    /// Asks DNS. The server is taken from the environment variable RCPLUS_DNS_SERVER
    /// (host:port) when set, else the system's resolvers as DnsClient finds them.
    /// </summary>
    public class Resolver
    {
        public const string DnsServerVariable = "RCPLUS_DNS_SERVER";

        private readonly NameServer[] servers;

        public Resolver()
        {
            string setting = Environment.GetEnvironmentVariable(DnsServerVariable);
            if (!string.IsNullOrEmpty(setting))
            {
                int colon = setting.LastIndexOf(':');
                string host = setting.Substring(0, colon);
                IPAddress address;
                if (!IPAddress.TryParse(host, out address))
                {
                    address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
                }
                servers = new[] { new NameServer(address, int.Parse(setting.Substring(colon + 1))) };
            }
        }

        public bool Recursion { get; set; } = true;

        public bool UseCache { get; set; } = true;

        /// <summary>Timeout of one attempt, in seconds.</summary>
        public int TimeOut { get; set; } = 1;

        public int Retries { get; set; } = 3;

        /// <summary>Sends the question; a failure comes back in Response.Error with no answers.</summary>
        public Response Query(string name, QType qtype, QClass qclass)
        {
            var response = new Response();
            try
            {
                var options = servers == null ? new LookupClientOptions() : new LookupClientOptions(servers);
                options.Recursion = Recursion;
                options.UseCache = UseCache;
                options.Timeout = TimeSpan.FromSeconds(TimeOut);
                options.Retries = Retries;
                var result = new LookupClient(options).Query(name, (QueryType)qtype, (QueryClass)qclass);
                if (result.HasError)
                {
                    response.Error = result.ErrorMessage;
                }
                foreach (DnsResourceRecord answer in result.Answers)
                {
                    var srv = answer as SrvRecord;
                    response.Answers.Add(new AnswerRR
                    {
                        RECORD = srv == null ? new Record() : new RecordSRV
                        {
                            TARGET = srv.Target.Value,
                            PORT = srv.Port,
                            PRIORITY = srv.Priority,
                            WEIGHT = srv.Weight
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                response.Error = ex.Message;
                response.Answers.Clear();
            }
            return response;
        }
    }
}
