/*
 * Downloads the speaker list as XML from a fixed update folder and turns it into
 * SoundBoxInformation records keyed by Guid. ConfigService is one lazily created instance.
 * GetSoundBoxs downloads the file, checks the root element and its version attribute, then reads
 * every soundbox entry. GetLastedVersion looks up a single Guid in a fresh result. Nothing is
 * cached, so every call goes back to the network and repeats the parse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Xml;
using Common.Logging;

namespace Brivono.RCPlus.Services
{
    /// <summary>
    /// 音箱类信息
    /// </summary>
    public class SoundBoxInformation
    {
        /// <summary>
        /// 唯一标识
        /// </summary>
        public Guid Guid { get; private set; }
        /// <summary>
        /// 生产商
        /// </summary>
        public string Manufacturer { get; private set; }
        /// <summary>
        /// 型号
        /// </summary>
        public string Model { get; private set; }
        /// <summary>
        /// 左声道校正值
        /// </summary>
        public float LeftChannel { get; private set; }
        /// <summary>
        /// 右声道校正值
        /// </summary>
        public float RightChannel { get; private set; }

        /// <summary>
        /// Stores the values exactly as given. The setters are private, so callers cannot change a
        /// record after it is built.
        /// </summary>
        public SoundBoxInformation(Guid id, string manufacturer, string model, float leftChannel, float rightChannel)
        {
            Guid = id;
            Manufacturer = manufacturer;
            Model = model;
            LeftChannel = leftChannel;
            RightChannel = rightChannel;
        }

        /// <summary>
        /// Display text. For example, manufacturer "A" and model "B" give "A B".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}", Manufacturer, Model);
        }

    }
    /// <summary>
    /// 资源类服务
    /// </summary>
    public class ConfigService
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        const string NamespaceURI = "http://schemas.belvotec.com/rcplus/2014";

        private static ConfigService instance = null;
        private static readonly Uri BaseUrl = new Uri("https://update.example/rcplus/config/");

        public static ConfigService Default
        {
            get
            {
                // The instance is created on first access, and every later caller gets that same
                // object.
                if (instance == null)
                {
                    instance = new ConfigService();
                }
                return instance;
            }
        }

        private ConfigService()
        {
        }

        public void RemoveVersion(FirmwareId productId, Version version)
        {
        }

        public IDictionary<Guid, SoundBoxInformation> GetSoundBoxs()
        {
            // BaseUrl ends in a slash, so the file name is appended inside the config folder
            // rather than replacing its last path segment.
            Uri url = new Uri(BaseUrl, "soundboxs.xml");
            Byte[] data;
            using (WebClient wc = new WebClient())
            {
                // Download failures leave this method as the WebClient's own exception; only the
                // XML load below is wrapped.
                data = wc.DownloadData(url);
            }

            XmlDocument xmldoc = new XmlDocument();
            // With a null resolver, loading never fetches external DTDs or entities.
            xmldoc.XmlResolver = null;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
            // Elements are matched in the schema namespace through the m prefix. Elements outside
            // that namespace are not found.
            nsmgr.AddNamespace("m", NamespaceURI);

            log.DebugFormat("载入 {0} ...", url);
            try
            {
                using (var stm = new System.IO.MemoryStream(data))
                {
                    xmldoc.Load(stm);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("载入 {0} 失败：" + e.Message, url);
                // Only the caught exception's message text goes into the new generic Exception; it
                // is not attached as the inner exception.
                throw new Exception("载入资源文件失败：" + e.Message);
            }

            XmlElement root = xmldoc.DocumentElement;
            // Name is the qualified name, so the root must be exactly soundboxs with no prefix.
            if (root == null || root.Name != "soundboxs")
            {
                throw new Exception("版本描述文件格式不正确。");
            }

            String versionString = root.GetAttribute("version");
            // Only the exact text "1.0" is accepted. A missing attribute reads as empty text and
            // is rejected, and so is "1.00".
            if (versionString != "1.0")
            {
                throw new FormatException("配置文件版本不正确。");
            }
            Dictionary<Guid, SoundBoxInformation> list = new Dictionary<Guid, SoundBoxInformation>();
            foreach (XmlElement elem in root.SelectNodes("m:soundbox", nsmgr))
            {
                String _id = elem.GetAttribute("id");
                // The manufacturer, model, leftChannel and description children are required. If
                // one is missing, SelectSingleNode returns null and reading InnerText throws
                // NullReferenceException.
                String _manufacturer = elem.SelectSingleNode("m:manufacturer", nsmgr).InnerText;
                String _model = elem.SelectSingleNode("m:model", nsmgr).InnerText;
                String _leftChannel = elem.SelectSingleNode("m:leftChannel", nsmgr).InnerText;
                XmlNode rightNode = elem.SelectSingleNode("m:rightChannel", nsmgr);
                // The rightChannel child is optional. For example, leftChannel 1.5 with no
                // rightChannel gives 1.5 for both channels.
                String _rightChannel = rightNode == null ? _leftChannel : rightNode.InnerText;
                String _desc = elem.SelectSingleNode("m:description", nsmgr).InnerText;
                Guid id;
                float leftChannel, rightChannel;
                // An id that is not a valid Guid becomes Guid.Empty. All such entries then share
                // one key, and the last of them is kept.
                if (!Guid.TryParse(_id, out id))
                {
                    id = Guid.Empty;
                }
                // Parsing uses the invariant culture, so "0.5" reads the same under any system
                // locale. Text that does not parse gives 0.
                if (!float.TryParse(_leftChannel, NumberStyles.Float, CultureInfo.InvariantCulture, out leftChannel))
                {
                    leftChannel = 0;
                }
                if (!float.TryParse(_rightChannel, NumberStyles.Float, CultureInfo.InvariantCulture, out rightChannel))
                {
                    rightChannel = 0;
                }
                SoundBoxInformation soundbox = new SoundBoxInformation(
                    id, _manufacturer, _model, leftChannel, rightChannel);
                // A repeated id does not throw; the entry that comes later in the file replaces
                // the earlier one.
                if (list.ContainsKey(id))
                {
                    list[id] = soundbox;
                }
                else
                {
                    list.Add(id, soundbox);
                }
            }

            return list;
        }

        public SoundBoxInformation GetLastedVersion(Guid soundboxId)
        {
            // Each lookup downloads and parses the whole list, so any exception from GetSoundBoxs
            // reaches the caller. An id that is not in the list returns null.
            IDictionary<Guid, SoundBoxInformation> versions = GetSoundBoxs();
            if (versions.ContainsKey(soundboxId))
                return versions[soundboxId];
            else
                return null;
        }
    }
}
