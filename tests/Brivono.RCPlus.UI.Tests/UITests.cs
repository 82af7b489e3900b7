/*
 * Tests the UI-layer helpers: rendering a version history to HTML, parsing and round-tripping
 * navigation URLs, loading site URLs from a website document, reading member amounts under a
 * comma-decimal culture, and a resource check that downloads a missing package from a
 * StandInWebServer. The static constructor points the data path at a fresh temp folder before any
 * test touches GlobalSettings. The Xml helper turns a string into the root element that some of
 * the readers take.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Brivono.RCPlus.Tests;
using Xunit;

namespace Brivono.RCPlus.UI.Tests
{
    public class UITests
    {
        static UITests()
        {
            // The variable is always overwritten, so these tests never share a data folder with
            // another run.
            var dataPath = Path.Combine(Path.GetTempPath(), "rcplus-ui-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Environment.SetEnvironmentVariable(GlobalSettings.DataPathVariable, dataPath);
        }

        [Fact]
        public void VersionHistoryHtml_RendersHistoryReadFromXml()
        {
            // The third log's type, Unheard, is not a known change type; the HTML must show it as
            // NoData.
            var xml = "<histories version=\"1.0\" xmlns=\"http://schemas.belvotec.com/rcplus/2014\"><historyItem>"
                + "<version>1.2.0.7</version><stage>Release</stage><description>d</description><fileName>f.bin</fileName>"
                + "<timestamp>2020-03-04T00:00:00</timestamp><changeLogs><log type=\"BugFixed\">Fixed beep</log>"
                + "<log type=\"NewFeature\">Turbo sound</log><log type=\"Unheard\">Other</log></changeLogs></historyItem></histories>";
            var histories = VersionHistory.FromXmlString(xml);
            // The invariant UI culture makes the long-date text checked below predictable.
            GlobalSettings.Default.CurrentUICulture = CultureInfo.InvariantCulture;

            var html = VersionHistoryHtml.ToHtml(histories.Values.ToArray());

            Assert.StartsWith("<!DOCTYPE html>", html);
            // No leftover <% markers means that every template placeholder was filled.
            Assert.DoesNotContain("<%", html);
            Assert.Contains("<title>" + SR.VersionHistory_Title + "</title>", html);
            Assert.Contains(SR.VersionHistory_Version + " 1.2.0.7", html);
            Assert.Contains(new DateTime(2020, 3, 4).ToString("D", CultureInfo.InvariantCulture), html);
            Assert.Contains("<dt class=\"bugFixed\">" + SR.VersionHistory_LogType_BugFixed + "</dt><dd>Fixed beep</dd>", html);
            Assert.Contains("<dt class=\"newFeature\">" + SR.VersionHistory_LogType_NewFeature + "</dt><dd>Turbo sound</dd>", html);
            Assert.Contains("<dt class=\"nodata\">" + SR.VersionHistory_LogType_NoData + "</dt><dd>Other</dd>", html);
        }

        [Theory]
        [InlineData("rcplus://device/ess.vehicle.pro/0123456789abcdef0123456789abcdef", "ess.vehicle.pro")]
        [InlineData("rcplus://device/ess.vehicle.onex/{01234567-89ab-cdef-0123-456789abcdef}", "ess.vehicle.onex")]
        [InlineData("rcplus://device//0123456789abcdef0123456789abcdef", "")]
        public void NavigateUrl_ParsesDeviceUrl(string text, string model)
        {
            // All three inputs carry the same Guid, in plain, braced and hyphenated forms; an
            // empty model part gives an empty ModelName.
            var url = Assert.IsType<DeviceNavigateUrl>(NavigateUrl.Parse(text));
            Assert.Equal(model, url.ModelName);
            Assert.Equal(new Guid("0123456789abcdef0123456789abcdef"), url.DeviceId);
            // Printing the URL and parsing that text as a Uri must give the same text back.
            Assert.Equal(url.ToString(), NavigateUrl.Parse(new Uri(url.ToString())).ToString());
        }

        [Theory]
        [InlineData("RCPLUS://System/Settings", "settings")]
        public void NavigateUrl_ParsesSystemUrl(string text, string module)
        {
            // Scheme and host match in any case, and the module comes back in lower case.
            Assert.Equal(module, Assert.IsType<SystemNavigateUrl>(NavigateUrl.Parse(text)).Module);
        }

        [Fact]
        public void NavigateUrl_ParsesResourceAndWebUrls()
        {
            Assert.IsType<ResourceNavigateUrl>(NavigateUrl.Parse("rcplus://resource/"));
            Assert.IsType<ResourceNavigateUrl>(NavigateUrl.Parse(new ResourceNavigateUrl().ToString()));
            // An http Uri becomes a WebNavigateUrl unchanged, query included.
            var web = Assert.IsType<WebNavigateUrl>(NavigateUrl.Parse(new Uri("http://www.example/channel1.html?a=1")));
            Assert.Equal("http://www.example/channel1.html?a=1", web.Uri.ToString());
            Assert.Equal("about:blank", Assert.IsType<WebNavigateUrl>(NavigateUrl.Parse("about:blank")).Uri.ToString());
            var category = CategoryItem.FromXml("<button><category id=\"2\" name=\"cars\" url=\"/channel2.html\">Cars</category></button>", new Uri("https://www.example/x/"))[0];
            // The category url starts with a slash, so it resolves against the host root of the
            // base Uri and drops /x/.
            Assert.Equal("https://www.example/channel2.html", Assert.IsType<WebNavigateUrl>(NavigateUrl.Parse(((WebsiteCategory)category).Url)).Uri.ToString());
        }

        [Theory]
        [InlineData(null)]
        [InlineData("not a url")]
        [InlineData("file:///tmp/a.rcx")]
        [InlineData("rcplus://device/ess.vehicle.pro/not-a-guid")]
        [InlineData("rcplus://system/unknown")]
        [InlineData("rcplus://resource/extra")]
        [InlineData("rcplus://elsewhere/home")]
        public void NavigateUrl_BadInputGivesNull(string text)
        {
            // Bad input of every kind yields null instead of an exception: no text, no URL,
            // another scheme, an id that is not a Guid, an unknown system module, an extra
            // resource path, an unknown host.
            Assert.Null(NavigateUrl.Parse(text));
        }

        [Fact]
        public void WebsiteUrls_LoadFromWebsiteDocument()
        {
            // A fixed name in the temp folder, so a file left by an earlier run is overwritten.
            var file = Path.Combine(Path.GetTempPath(), "rcplus-website.xml");
            File.WriteAllText(file, "<website name=\"Test Site\" base=\"http://localhost:8081/cms/\">"
                + "<url name=\"ApiUrl_MemberLogin\">login.php</url><url name=\"ApiUrl_MemberAccount\">http://localhost:8082/account</url>"
                + "<url name=\"CheckEmailUrl\">check.php?email={0}</url></website>");
            var document = WebsiteXmlDocument.Load(file);
            int loaded = 0;
            // Counts SettingsLoaded so that the test can show LoadFrom raises it exactly once.
            EventHandler handler = (s, e) => loaded++;
            WebsiteUrls.Default.SettingsLoaded += handler;
            try
            {
                WebsiteUrls.Default.LoadFrom(document);
            }
            finally
            {
                // Unsubscribed in finally because WebsiteUrls.Default is shared by all tests.
                WebsiteUrls.Default.SettingsLoaded -= handler;
            }

            Assert.Equal("Test Site", document.Website.Name);
            Assert.Equal(1, loaded);
            // A relative url is resolved against the base attribute, while an absolute one is kept
            // as written.
            Assert.Equal("http://localhost:8081/cms/login.php", WebsiteUrls.Default.ApiUrl_MemberLogin.AbsoluteUri);
            Assert.Equal("http://localhost:8082/account", WebsiteUrls.Default.ApiUrl_MemberAccount.AbsoluteUri);
            // The argument is escaped before it fills {0}: & becomes %26 and @ becomes %40.
            Assert.Equal("http://localhost:8081/cms/check.php?email=a%26b%40c", WebsiteUrls.Default.GetCheckEmailUrl("a&b@c").AbsoluteUri);
            // ApiUrl_LicenseGet is absent from the document but still starts at the base's host
            // and port.
            Assert.StartsWith("http://localhost:8081/", WebsiteUrls.Default.ApiUrl_LicenseGet.AbsoluteUri);
            Assert.Throws<FormatException>(() => WebsiteXmlDocument.FromXml(Xml("<site/>").OwnerDocument, new Uri(file)));
        }

        [Fact]
        public void MemberInfo_ReadsDecimalAmounts()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // With de-DE a culture-dependent parse would read 12.50 as 1250; the expected 12.5
            // proves invariant parsing.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            MemberInfo member;
            try
            {
                member = MemberInfo.FromXml(Xml("<data><UserId>5</UserId><AmountRMB>12.50</AmountRMB><AmountUSD>x</AmountUSD><Points>30</Points></data>"));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Equal(5, member.UserId);
            Assert.Equal(12.5f, member.AmountRMB);
            // The unparsable AmountUSD becomes 0 instead of failing the whole read.
            Assert.Equal(0f, member.AmountUSD);
            Assert.Equal(30, member.Points);
        }

        /// <summary>
        /// The resource server is the stand-in stubs/WebServer on a free localhost port, reached as
        /// the http_proxy; a package missing locally is downloaded by the job the action creates.
        /// </summary>
        [Fact]
        public void CheckResourceRevision_DownloadsMissingPackage()
        {
            var id = Guid.NewGuid();
            var done = new ManualResetEvent(false);
            DownloadJobCompletedEventArgs result = null;
            // Filtered by id because DownloadManager.Default is shared and may complete other
            // jobs.
            EventHandler<DownloadJobCompletedEventArgs> onCompleted = (s, e) => { if (e.PackageId == id) { result = e; done.Set(); } };
            DownloadManager.Default.DownloadCompleted += onCompleted;
            using (var server = new StandInWebServer())
            {
                try
                {
                    // Writes a revision 2 sound where the server answers the package's download
                    // URL.
                    TestFiles.Sound(id, "Check", server.PathOf(ResourceService.GetDownloadUrl(id)), 2);

                    // DoWork only starts the download job; completion arrives on the event, so the
                    // test waits for it.
                    new CheckResourceRevisionAction(id).DoWork(new DoWorkContext());

                    // Waits up to 20 seconds, so a lost job fails the test instead of hanging it.
                    Assert.True(done.WaitOne(20000));
                }
                finally
                {
                    DownloadManager.Default.DownloadCompleted -= onCompleted;
                }
            }
            // result is set before done.Set, so after a successful wait it is never null here.
            Assert.Null(result.Error);
            Assert.Equal(2, DownloadManager.Default.GetResource(id).Resource.Revision);
        }

        private static XmlElement Xml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }
    }
}
