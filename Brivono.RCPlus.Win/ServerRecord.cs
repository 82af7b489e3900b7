/*
 * Looks up the service's servers through a DNS SRV query and wraps each answer as an endpoint with
 * its priority and weight. QueryServerList builds the resolver, keeps only SRV records from the
 * answers and returns them sorted by priority. BaseUrl turns an endpoint into an http address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Common.Logging;
using Heijden.DNS;
using System.Reflection;

namespace Brivono.RCPlus.Win
{
    public class ServerRecord
    {
        static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public DnsEndPoint EndPoint { get; private set; }

        public ushort Priority { get; private set; }

        public ushort Weight { get; private set; }

        internal ServerRecord(Heijden.DNS.RecordSRV record)
        {
            // The trailing root dot is trimmed from the target, so "host.example." becomes
            // "host.example", and the endpoint is limited to IPv4.
            this.EndPoint = new DnsEndPoint(record.TARGET.TrimEnd('.'), record.PORT, AddressFamily.InterNetwork);
            this.Priority = record.PRIORITY;
            this.Weight = record.WEIGHT;
        }

        public string BaseUrl => string.Format("http://{0}:{1}/", this.EndPoint.Host, this.EndPoint.Port);

        public override string ToString()
        {
            return string.Format("{0} Priority={1} Weight={2}", this.BaseUrl, this.Priority, this.Weight);
        }

        public static ServerRecord[] QueryServerList()
        {
            var resolver = new Resolver();
            resolver.Recursion = true;
            resolver.UseCache = false;
            // Caching is off, so every call asks the DNS server again rather than reusing earlier
            // answers.
            resolver.TimeOut = 2;
            resolver.Retries = 3;
            Response response = resolver.Query("srv.service.example", QType.SRV, QClass.IN);
            // An error or an empty answer is only logged. The method still returns, giving an
            // empty array when nothing usable came back.
            if (!string.IsNullOrEmpty(response.Error) || response.Answers.Count < 1)
            {
                log.Error(response.Error);
            }
            var records = new List<ServerRecord>();
            foreach (Heijden.DNS.AnswerRR answerRR in response.Answers)
            {
                RecordSRV srvRecord = answerRR.RECORD as RecordSRV;
                if (srvRecord == null)
                {
                    continue;
                }
                records.Add(new ServerRecord(srvRecord));
            }
            // Sorted ascending, lowest priority value first. OrderBy is stable, so equal
            // priorities keep their answer order, and Weight plays no part in the order.
            return records.OrderBy(r => r.Priority).ToArray();
        }


    }
}
