/*
 * Tests the start-up server switch and ServerRecord.QueryServerList against a Python DNS server
 * process serving a zone file and a StandInWebServer that returns a document for each host. Zone
 * writes the records, starts the DNS server on port 0 and reads the address it prints into
 * RCPLUS_DNS_SERVER; Site stores the XML a host serves at ServerSwitch.DocumentPath. SelectServer
 * runs the switch while a timer answers SwitchServerForm. Settings go to a temp folder through the
 * data path variable, and Dispose clears the DNS variable and stops both servers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Brivono.RCPlus.Tests;
using Xunit;
using static Brivono.RCPlus.Win.Tests.Gui;

namespace Brivono.RCPlus.Win.Tests
{
    /// <summary>
    /// The server switch at program start against the DNS stand-in (stubs/DnsServer) and the HTTP
    /// stand-in (stubs/WebServer, reached as the http_proxy), both on free localhost ports.
    /// </summary>
    public class ServerSwitchTests : IDisposable
    {
        private static readonly string DataPath = Path.Combine(Path.GetTempPath(), "rcplus-switch-" + Guid.NewGuid().ToString("N"));
        private readonly StandInWebServer web = new StandInWebServer();
        private Process dns;
        /// <summary>
        /// Set by a test before calling Zone; it is added to the DNS server's command line.
        /// </summary>
        private string dnsOptions = "";

        public ServerSwitchTests()
        {
            Environment.SetEnvironmentVariable(GlobalSettings.DataPathVariable, DataPath);
        }

        private void Zone(params string[] lines)
        {
            // The zone file goes under DataPath with a unique name.
            string file = Path.Combine(DataPath, "zone-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, lines);
            // Port 0 lets the operating system choose a free port.
            dns = StandInWebServer.Start("DnsServer/dnsserver.py", "--port 0 " + dnsOptions + " --zone \"" + file + "\"");
            // ReadLine waits for the server's first line, so the variable is set only once the
            // server has reported its address; everything after the "listening on " prefix is used
            // as host:port.
            Environment.SetEnvironmentVariable("RCPLUS_DNS_SERVER", dns.StandardOutput.ReadLine().Substring("listening on ".Length));
        }

        private void Site(string host, string xml)
        {
            // PathOf gives the file the web server returns for that URL.
            File.WriteAllText(this.web.PathOf("http://" + host + "/" + ServerSwitch.DocumentPath), xml);
        }

        private static string WebsiteXml(string name)
        {
            // A minimal website document: a name and one relative URL.
            return "<website name=\"" + name + "\"><url name=\"WebsiteHome\">/home</url></website>";
        }

        /// <summary>Runs the start's server switch, answering the dialog; returns its title or null.</summary>
        private static string SelectServer(bool switchTo)
        {
            // Stays null when the switch shows no dialog.
            string title = null;
            // This is the WinForms timer, which ticks on this thread inside the dialog's modal
            // loop while SelectServer blocks.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    var form = Application.OpenForms.OfType<SwitchServerForm>().FirstOrDefault();
                    if (form != null && title == null)
                    {
                        title = form.Text;
                        // The buttons are looked up by control name.
                        Click(form.Controls[switchTo ? "btnSwitchTo" : "btnStayHere"]);
                    }
                };
                timer.Start();
                ServerSwitch.SelectServer();
            }
            return title;
        }

        public void Dispose()
        {
            // Cleared because the variable is process-wide and would otherwise point later tests
            // at a stopped server.
            Environment.SetEnvironmentVariable("RCPLUS_DNS_SERVER", null);
            web.Dispose();
            if (dns != null)
            {
                dns.Kill();
            }
        }

        [Fact]
        public void Start_OffersBestOtherServer_SwitchSavesItAndReloadsUrls()
        {
            // first.example has the lower priority value (10 against 20), so it is the server
            // offered from no current server.
            Zone("srv.service.example. SRV 20 5 8082 second.example.", "srv.service.example. SRV 10 5 8081 first.example.");
            Site("first.example", WebsiteXml("First Site"));
            Site("second.example", WebsiteXml("Second Site"));
            // Null means no server has been saved yet.
            GlobalSettings.Default.ServerEndPoint = null;
            int loaded = 0;
            // Counts reloads of the URL list, so the test can check that each start reloads it
            // once, whichever button is chosen.
            EventHandler onLoaded = (s, e) => loaded++;
            WebsiteUrls.Default.SettingsLoaded += onLoaded;
            try
            {
                // The dialog title includes the offered site's name from its document.
                Assert.Contains("First Site", SelectServer(true));
                Assert.Equal(1, loaded);
                Assert.Equal("first.example:8081", GlobalSettings.Default.ServerEndPoint.Host + ":" + GlobalSettings.Default.ServerEndPoint.Port);
                // The choice is also written to settings.ini under DataPath.
                Assert.Contains("ServerEndPoint=first.example:8081", File.ReadAllText(Path.Combine(DataPath, "settings.ini")));
                // The relative /home is resolved against the chosen server's base URL.
                Assert.Equal(new Uri("http://first.example:8081/home"), WebsiteUrls.Default.WebsiteHome);

                // The next start uses the saved server and offers the next one; "Stay here" keeps it.
                Assert.Contains("Second Site", SelectServer(false));
                Assert.Equal("first.example", GlobalSettings.Default.ServerEndPoint.Host);
                Assert.Equal(2, loaded);
                Assert.Equal(new Uri("http://first.example:8081/home"), WebsiteUrls.Default.WebsiteHome);
            }
            finally
            {
                // Removed because WebsiteUrls.Default is process-wide and outlives the test.
                WebsiteUrls.Default.SettingsLoaded -= onLoaded;
            }
        }

        [Fact]
        public void QueryServerList_OrdersAnswersByPriority()
        {
            // The zone lists the records out of priority order: c 30, a 10 (weight 9), b 20, d 10
            // (weight 1).
            Zone("srv.service.example. SRV 30 1 83 c.example.", "srv.service.example. SRV 10 9 81 a.example.",
                "srv.service.example. SRV 20 1 82 b.example.", "srv.service.example. SRV 10 1 84 d.example.");

            var servers = ServerRecord.QueryServerList();

            // Ascending priority gives a and d (10), then b (20), then c (30); a comes before d in
            // the expected list.
            Assert.Equal(new[] { "http://a.example:81/", "http://d.example:84/", "http://b.example:82/", "http://c.example:83/" },
                servers.Select(r => r.BaseUrl));
            // Each record keeps its own weight in the result.
            Assert.Equal(new ushort[] { 9, 1, 1, 1 }, servers.Select(r => r.Weight));
        }

        [Fact]
        public void QueryServerList_DnsAnsweringAnyMinimally_ListsServers()
        {
            // RFC 8482: many resolvers answer a question for ANY with one HINFO record.
            dnsOptions = "--minimal-any";
            Zone("srv.service.example. SRV 10 5 8081 first.example.");

            Assert.Equal(new[] { "http://first.example:8081/" }, ServerRecord.QueryServerList().Select(r => r.BaseUrl));
        }

        [Fact]
        public void Start_WithoutDnsAnswer_StaysOnCurrentServer()
        {
            // A UDP port is bound and released only to get a port number with nothing listening on
            // it, so DNS questions get no answer.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            Environment.SetEnvironmentVariable("RCPLUS_DNS_SERVER", "127.0.0.1:" + ((IPEndPoint)socket.LocalEndPoint).Port);
            socket.Close();
            var current = new DnsEndPoint("current.example", 8080);
            GlobalSettings.Default.ServerEndPoint = current;

            // Null means no dialog was shown.
            Assert.Null(SelectServer(true));
            // Same, not just Equal: the settings object must be left untouched.
            Assert.Same(current, GlobalSettings.Default.ServerEndPoint);
        }

        [Fact]
        public void Start_SkipsServerWhoseDocumentHasNoWebsite()
        {
            // nosite.example has the better priority, so it is tried first.
            Zone("srv.service.example. SRV 10 5 8081 nosite.example.", "srv.service.example. SRV 20 5 8082 third.example.");
            // Its document is HTML with no website element, so that server must be skipped.
            Site("nosite.example", "<html><body>Welcome</body></html>");
            Site("third.example", WebsiteXml("Third Site"));
            GlobalSettings.Default.ServerEndPoint = null;

            Assert.Contains("Third Site", SelectServer(false));
            // "Stay here" with no saved server leaves the setting null.
            Assert.Null(GlobalSettings.Default.ServerEndPoint);
        }
    }
}
