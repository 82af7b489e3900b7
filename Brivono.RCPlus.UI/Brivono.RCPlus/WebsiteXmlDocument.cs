using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace Brivono.RCPlus
{
    /// <summary>
    /// The website a server offers.
    /// </summary>
    public class Website
    {
        public string Name { get; private set; }

        public Website(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// A server's website document: the site's name and the addresses WebsiteUrls uses.
    /// <code>
    /// &lt;website name="RC+ Example" base="http://host:port/"&gt;
    ///   &lt;url name="WebsiteHome"&gt;/&lt;/url&gt;
    ///   &lt;url name="ApiUrl_MemberLogin"&gt;index.php?m=member&amp;amp;c=index&amp;amp;a=login&lt;/url&gt;
    ///   &lt;url name="CheckUserNameUrl"&gt;index.php?...&amp;amp;username={0}&lt;/url&gt;
    ///   ...
    /// &lt;/website&gt;
    /// </code>
    /// Each url name is a WebsiteUrls member (the three Check*Url entries are the GetCheck*Url
    /// templates, {0} standing for the escaped value). Addresses may be relative: they resolve
    /// against the base attribute, itself resolved against the document's own address.
    /// </summary>
    public class WebsiteXmlDocument
    {
        public Website Website { get; private set; }

        public Uri BaseUrl { get; private set; }

        /// <summary>
        /// Url name → address as written in the document.
        /// </summary>
        public IDictionary<string, string> Urls { get; private set; }

        private WebsiteXmlDocument()
        {
        }

        public static WebsiteXmlDocument Load(Uri url)
        {
            using (var client = new WebClient())
            using (var stream = new MemoryStream(client.DownloadData(url)))
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(stream);
                return FromXml(xmlDoc, url);
            }
        }

        public static WebsiteXmlDocument Load(string fileName)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(fileName);
            return FromXml(xmlDoc, new Uri(Path.GetFullPath(fileName)));
        }

        public static WebsiteXmlDocument FromXml(XmlDocument xmlDoc, Uri location)
        {
            XmlElement root = xmlDoc.DocumentElement;
            if (root == null || root.Name != "website")
            {
                throw new FormatException("Not a website document.");
            }

            var baseString = root.GetAttribute("base");
            var document = new WebsiteXmlDocument();
            document.Website = new Website(root.GetAttribute("name"));
            document.BaseUrl = string.IsNullOrEmpty(baseString) ? location : new Uri(location, baseString);
            document.Urls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlElement elemUrl in root.SelectNodes("url"))
            {
                document.Urls[elemUrl.GetAttribute("name")] = elemUrl.InnerText.Trim();
            }
            return document;
        }
    }
}
