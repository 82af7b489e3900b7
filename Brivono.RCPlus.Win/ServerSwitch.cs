using System;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Common.Logging;

namespace Brivono.RCPlus.Win
{
    /// <summary>
    /// Picks the server at program start: the saved server's website document sets the site URLs,
    /// then the best server from DNS that is not the one in use is offered in SwitchServerForm.
    /// </summary>
    public static class ServerSwitch
    {
        static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Where a server keeps its website document.
        /// </summary>
        public const string DocumentPath = "website.xml";

        public static void SelectServer()
        {
            var current = GlobalSettings.Default.ServerEndPoint;
            if (current != null)
            {
                var document = LoadDocument(current);
                if (document != null)
                {
                    WebsiteUrls.Default.LoadFrom(document);
                }
            }
            foreach (var server in ServerRecord.QueryServerList())
            {
                if (current != null && string.Equals(server.EndPoint.Host, current.Host, StringComparison.OrdinalIgnoreCase) && server.EndPoint.Port == current.Port)
                {
                    continue;
                }
                var document = LoadDocument(server.EndPoint);
                if (document != null && document.Website != null)
                {
                    using (var form = new SwitchServerForm(server.EndPoint, document))
                    {
                        form.ShowDialog();
                    }
                    return;
                }
            }
        }

        private static WebsiteXmlDocument LoadDocument(DnsEndPoint endPoint)
        {
            var url = new Uri(string.Format("http://{0}:{1}/{2}", endPoint.Host, endPoint.Port, DocumentPath));
            try
            {
                return WebsiteXmlDocument.Load(url);
            }
            catch (Exception ex)
            {
                log.Error("Website document " + url + " not read.", ex);
                return null;
            }
        }
    }
}
