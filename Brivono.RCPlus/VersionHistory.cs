/*
 * Models firmware release entries and loads them from either an XML history file or a JSON package
 * message. The XML path runs FromUrl, then FromXml(XmlDocument), then the private
 * FromXml(XmlElement) for each historyItem. The JSON path runs through
 * VersionDocument.FromJsonString. Both paths return a SortedList keyed and ordered by Version.
 * VersionString is the JSON form of Version, which is why the serializer ignores Version itself.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using Common.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 版本历史
    /// </summary>
    public class VersionHistory
    {
        /// <summary>
        /// 获取版本字符串
        /// </summary>
        [JsonProperty("version")]
        public string VersionString
        {
            get
            {
                return Version?.ToString(4);
            }
            set
            {
                Version version;
                // Text that does not parse sets Version to null, and FromJsonString later drops
                // those entries.
                if (System.Version.TryParse(value, out version))
                {
                    Version = version;
                }
                else 
                {
                    Version = null;
                }
            }
        }

        /// <summary>
        /// 获取版本
        /// </summary>
        [JsonIgnore]
        public Version Version { get; set; }

        /// <summary>
        /// 获取产品阶段
        /// </summary>
        [JsonProperty("stage")]
        [JsonConverter(typeof(StringEnumConverter))]
        public VersionStage Stage { get; set; }
        
        /// <summary>
        /// 获取描述
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// 获取文件名
        /// </summary>
        [JsonProperty("file")]
        public string FileName { get; set; }

        /// <summary>
        /// 获取时间戳
        /// </summary>
        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// 获取更改记录
        /// </summary>
        [JsonProperty("logs")]
        public List<ChangeLog> Logs { get; set; }

        /// <summary>
        /// Needed for JSON deserialization. Unlike the other constructor, it leaves Logs null
        /// unless the JSON supplies the logs.
        /// </summary>
        public VersionHistory()
        {
        }

        /// <summary>
        /// Logs starts empty so the XML reader can append change entries directly.
        /// </summary>
        public VersionHistory(Version version, VersionStage stage, string desc, string fileName, DateTime timestamp)
        {
            this.Version = version;
            this.Stage = stage;
            this.Description = desc;
            this.FileName = fileName;
            this.Timestamp = timestamp;
            this.Logs = new List<ChangeLog>();
        }

        public override string ToString()
        {
            // Uses the default format, which prints only the defined parts, unlike the fixed four
            // parts of VersionString.
            return this.Version?.ToString();
        }

        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const string NamespaceURI = "http://schemas.belvotec.com/rcplus/2014";

        /// <summary>
        /// 以XML格式载入版本信息
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static IDictionary<Version, VersionHistory> FromXmlString(String xmlString)
        {
            XmlDocument xmldoc = new XmlDocument();
            // With a null resolver, loading never fetches external DTDs or entities.
            xmldoc.XmlResolver = null;
            try
            {
                xmldoc.LoadXml(xmlString);
            }
            catch (Exception e)
            {
                // The parser exception is kept as the inner exception.
                throw new Exception("载入失败：" + e.Message, e);
            }

            return FromXml(xmldoc);
        }

        /// <summary>
        /// 以XML格式载入版本信息
        /// </summary>
        /// <param name="xmldoc"></param>
        /// <returns></returns>
        public static IDictionary<Version, VersionHistory> FromXml(XmlDocument xmldoc)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            nsmgr.AddNamespace("m", NamespaceURI);
            XmlElement root = xmldoc.DocumentElement;
            // The root's qualified name must be exactly histories, and its version attribute must
            // be exactly "1.0".
            if (root == null || root.Name != "histories")
            {
                throw new Exception("版本描述文件格式不正确。");
            }

            String versionString = root.GetAttribute("version");
            if (versionString != "1.0")
            {
                throw new FormatException("版本描述文件版本不正确。");
            }

            // Entries are kept in ascending Version order, which GetLastedVersion relies on to
            // take the last one as newest. A repeated version number makes Add throw
            // ArgumentException, so the whole file fails to load.
            SortedList<Version, VersionHistory> versions = new SortedList<Version, VersionHistory>();
            foreach (XmlElement elem in root.SelectNodes("m:historyItem", nsmgr))
            {
                VersionHistory info = VersionHistory.FromXml(elem, nsmgr);
                versions.Add(info.Version, info);
            }
            return versions;
        }

        private static VersionHistory FromXml(XmlElement elem, XmlNamespaceManager nsmgr)
        {
            // 载入
            XmlElement node = null;
            // Every child element is optional at this step; a missing one becomes an empty string.
            node = elem.SelectSingleNode("m:version", nsmgr) as XmlElement;
            String versionString = node == null ? "" : node.InnerText;
            node = elem.SelectSingleNode("m:stage", nsmgr) as XmlElement;
            String stageString = node == null ? "" : node.InnerText;
            node = elem.SelectSingleNode("m:description", nsmgr) as XmlElement;
            String desc = node == null ? "" : node.InnerText;
            node = elem.SelectSingleNode("m:fileName", nsmgr) as XmlElement;
            String fileName = node == null ? "" : node.InnerText;
            node = elem.SelectSingleNode("m:timestamp", nsmgr) as XmlElement;
            String timestampS = node == null ? "" : node.InnerText;

            // 处理
            VersionStage stage;
            // This is the generic Enum.TryParse, which is case-sensitive. An empty or unknown
            // stage falls back to Release.
            if (!VersionStage.TryParse(stageString, out stage))
            {
                stage = VersionStage.Release;
            }
            DateTime timestamp;
            // Parsing uses the current culture. A missing or unreadable timestamp falls back to
            // the start of the Unix epoch.
            if (!DateTime.TryParse(timestampS, out timestamp))
            {
                timestamp = new DateTime(1970, 1, 1);
            }
            // The Version constructor throws on empty or malformed text, so each historyItem needs
            // a valid version element even though its other children are optional.
            VersionHistory info = new VersionHistory(new Version(versionString), stage, desc, fileName, timestamp);

            // 读取节点
            var logs = elem.SelectNodes("m:changeLogs/m:log", nsmgr);
            foreach (XmlElement logElement in logs)
            {
                String logType = logElement.GetAttribute("type");
                String logContent = logElement.InnerText;
                ChangeType changeType;
                // A missing or unknown type attribute gives ChangeType.NoData instead of failing.
                if (!ChangeType.TryParse(logType, out changeType))
                {
                    changeType = ChangeType.NoData;
                }
                info.Logs.Add(new ChangeLog(changeType, logContent));
            }
            return info;
        }

        /// <summary>
        /// 下载指定地址的版本信息
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public static IDictionary<Version, VersionHistory> FromUrl(Uri baseUrl, CultureInfo cultureInfo = null)
        {
            // The culture name picks a localized file; for example, en-US requests
            // history.en-US.xml.
            var lang = cultureInfo == null ? null : cultureInfo.Name;
            Uri url = null;
            WebClient wc = new WebClient();
            Byte[] data = null;

            if (lang != null)
            {
                try
                {
                    url = new Uri(baseUrl, String.Format("history.{0}.xml", lang));
                    log.DebugFormat("正在下载 {0} ...", url);
                    // Any WebException on the localized file, including a missing file, drops to
                    // the default file below.
                    data = wc.DownloadData(url);
                }
                catch (WebException)
                {
                    // 如果下载地区文件失败，使用默认文件
                    data = null;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }

            // data is null in two cases: no culture was given, or the localized download failed.
            if (data == null)
            {
                url = new Uri(baseUrl, "history.xml");
                log.DebugFormat("正在下载 {0} ...", url);
                try
                {
                    data = wc.DownloadData(url);
                }
                catch (WebException e)
                {
                    // When the server responded, its HTTP status code and description are
                    // reported. Otherwise the WebExceptionStatus number and name are reported.
                    if (e.Response != null)
                    {
                        var rep = e.Response as HttpWebResponse;
                        throw new Exception(String.Format("Response error ({0} {1}).", rep.StatusCode, rep.StatusDescription));
                    }
                    else
                    {
                        throw new Exception(String.Format("Network error ({0} {1}).", (int)e.Status, e.Status));
                    }
                }
            }

            XmlDocument xmldoc = new XmlDocument();
            xmldoc.XmlResolver = null;
            log.DebugFormat("载入 {0} ...", url);
            try
            {
                using (var stm = new MemoryStream(data))
                    xmldoc.Load(stm);
            }
            catch (Exception e)
            {
                log.ErrorFormat("载入 {0} 失败：" + e.Message, url);
                // Only the URL and the message text are carried on; the inner exception is not
                // kept.
                throw new Exception(String.Format("载入 {0} 失败：" + e.Message, url));
            }

            // Both the localized file and the default file pass the same root and version checks.
            return FromXml(xmldoc);
        }
    }

    /// <summary>
    /// 版本历史文档，继承自 List 泛型类
    /// </summary>
    public class VersionDocument : List<VersionHistory>, Quadevo.ConnectedHome.MessagePayload
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Registers VersionDocument as a payload type on the shared factory each time it is
        /// called. It then wraps this list in a message with the given header fields and formats it
        /// as indented JSON.
        /// </summary>
        public string ToJsonString(
            Guid packageId,
            string name,
            string desc,
            string publisher,
            int revision,
            DateTime timestamp)
        {
            var factory = Packaging.MessageFactory.Default;
            factory.AddPayloadType(typeof(VersionDocument));
            var msg = factory.CreateMessage(
                packageId,
                this,
                null,
                name,
                desc,
                publisher,
                revision,
                timestamp
                );
            return factory.FormatMessage(msg, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Reverses ToJsonString: the header fields come back through the out parameters and the
        /// payload becomes a SortedList keyed by Version.
        /// </summary>
        public static IDictionary<Version, VersionHistory> FromJsonString(
            String jsonString,
            out Guid packageId,
            out string name,
            out string desc,
            out string publisher,
            out int revision,
            out DateTime timestamp)
        {
                var factory = Packaging.MessageFactory.Default;
                factory.AddPayloadType(typeof(VersionDocument));
                var msg = factory.ParseMessage(jsonString);

                packageId = msg.Header.MessageId;
                name = msg.Header.Name;
                desc = msg.Header.Description;
                publisher = msg.Header.Publisher;
                revision = msg.Header.Revision;
                timestamp = msg.Header.Timestamp;

                VersionDocument doc = msg.Payload as VersionDocument;
                SortedList<Version, VersionHistory> versions = new SortedList<Version, VersionHistory>();
                foreach (VersionHistory info in doc)
                {
                    // Entries whose version text did not parse have a null Version and are
                    // skipped.
                    if (info.Version == null)
                    {
                        continue;
                    }
                    // Unlike the XML path, a repeated version does not throw; the later entry
                    // replaces the earlier one.
                    if (versions.ContainsKey(info.Version))
                    {
                        versions[info.Version] = info;
                    }
                    else
                    {
                        versions.Add(info.Version, info);
                    }
                }
                return versions;
        }
    }
}
