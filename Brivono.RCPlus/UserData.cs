/*
 * Holds one user's profile, owned resource ids and key/value settings, and reads and writes them
 * as an XML file in the NamespaceURI namespace. FromXml validates the file name, the root element
 * and its version "1.0". It then reads each field through XmlHelper with a fallback value,
 * followed by the resources list and the optional settings. WriteXml builds the same element names
 * under a "userData" root and always writes the resources and settings containers. IsDisabled is
 * not stored in the file, and loading sets it to false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.IO;
using System.Reflection;
using Brivono.Utils;
using Common.Logging;

namespace Brivono.RCPlus
{
    /// <summary>
    /// 表示一个 RCPlus 用户信息。
    /// </summary>
    public class UserData
    {
        /// <summary>
        /// Reading binds this URI to the prefix "m" for XPath, and writing uses it as the default
        /// namespace. Both sides must use the same value for a saved file to load again.
        /// </summary>
        private const string NamespaceURI = "http://schemas.example/rcplus/2014";

        /// <summary>
        /// 用户 ID。
        /// </summary>
        public long UserId { get; private set; }

        /// <summary>
        /// 用户名。
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 用户显示名。
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 返回是否已禁用。
        /// </summary>
        public bool IsDisabled { get; set; }
        
        /// <summary>
        /// 用户组 ID。
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// 用户组名。
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// 用户型号 ID。
        /// </summary>
        public int ModelId { get; set; }

        /// <summary>
        /// 用户型号名。
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// 注册日。
        /// </summary>
        public DateTime? DateRegistered { get; set; }

        /// <summary>
        /// 上次登录日期。
        /// </summary>
        public DateTime? DateLastLogon { get; set; }

        /// <summary>
        /// 注册 IP。
        /// </summary>
        public string IpRegistered { get; set; }

        /// <summary>
        /// 上次登录 IP。
        /// </summary>
        public string IpLastLogon { get; set; }

        /// <summary>
        /// 邮箱。
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// VIP 流量功能是否启用。
        /// </summary>
        public bool IsVIP { get; set; }

        /// <summary>
        /// 有效期限。
        /// </summary>
        public DateTime? DateExpiration { get; set; }

        /// <summary>
        /// 人民币金额。
        /// </summary>
        public float AmountRMB { get; set; }

        /// <summary>
        /// 美元金额。
        /// </summary>
        public float AmountUSD { get; set; }

        /// <summary>
        /// 欧元金额。
        /// </summary>
        public float AmountEUR { get; set; }

        /// <summary>
        /// 积分。
        /// </summary>
        public int Points { get; set; }

        /// <summary>
        /// The list is exposed as is through Resources, so callers add and remove ids directly.
        /// Only the reference is read-only.
        /// </summary>
        private readonly List<Guid> resources = new List<Guid>();

        /// <summary>
        /// 构造 UserData 对象。
        /// </summary>
        /// <param name="id">用户 ID。</param>
        public UserData(long id)
        {
            UserId = id;
        }

        /// <summary>
        /// 用户拥有的资源 ID 列表。
        /// </summary>
        public List<Guid> Resources
        {
            get { return resources; }
        }

        /// <summary>
        /// Keys ignore case, so "Volume" and "volume" name the same setting.
        /// </summary>
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 设置列表，一个 Key/Value 对集合。
        /// </summary>
        public Dictionary<string, string> Settings
        {
            get { return settings; }
        }

        /// <summary>
        /// 从一个 XML 文件载入。
        /// </summary>
        /// <param name="fileName">文件名。</param>
        /// <returns>加载的 XML 文件</returns>
        public static UserData FromXml(string fileName)
        {
            // The checks run in a fixed order. Null gives ArgumentNullException, blank text gives
            // ArgumentException, and a missing file gives FileNotFoundException, all before any
            // parsing.
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName", Strings.ARGUMENT_NULL);
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("文件名无效。", "fileName");
            }
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("未找到指定的数据文件。", fileName);
            }
            string basePath = Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName));
            XmlDocument doc = new XmlDocument();
            XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
            // Elements sit in a default namespace, so an unprefixed XPath name would only match
            // elements with no namespace. Every query below therefore uses the "m:" prefix.
            nsm.AddNamespace("m", NamespaceURI);
            log.DebugFormat("载入 {0} ...", fileName);
            try
            {
                doc.Load(fileName);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("载入 {0} 失败：" + ex.Message, fileName);
                // A load or parse failure is rethrown as a plain Exception carrying only the
                // original message.
                throw new Exception("载入用户文件失败：" + ex.Message);
            }
            XmlElement eleRoot = doc.DocumentElement;
            // The root must be named exactly "userData". Any other root, or an empty document, is
            // rejected as a bad format.
            if (eleRoot == null || eleRoot.Name != "userData")
            {
                throw new Exception("用户文件格式不正确。");
            }
            // The version attribute must equal the string "1.0" exactly. "1.00" or a missing
            // attribute fails.
            if (eleRoot.GetAttribute("version") != "1.0")
            {
                throw new FormatException("资源文件版本不正确。");
            }
            // When userId is missing, the user gets id -1. The group and model ids fall back to -1
            // the same way.
            UserData userData = new UserData(XmlHelper.GetValueByInnerTextInt64(eleRoot, "m:userId", nsm, -1));
            userData.UserName = XmlHelper.GetValueByInnerText(eleRoot, "m:userName", nsm, "");
            // The Unix epoch is the fallback for missing dates, so after loading the three
            // nullable date properties hold a value rather than null.
            DateTime dtBase = new DateTime(1970, 1, 1);
            userData.DisplayName = XmlHelper.GetValueByInnerText(eleRoot, "m:displayName", nsm, "");
            userData.IsDisabled = false;
            userData.GroupId = XmlHelper.GetValueByInnerTextInt32(eleRoot, "m:groupId", nsm, -1);
            userData.GroupName = XmlHelper.GetValueByInnerText(eleRoot, "m:groupName", nsm, "");
            userData.ModelId = XmlHelper.GetValueByInnerTextInt32(eleRoot, "m:modelId", nsm, -1);
            userData.ModelName = XmlHelper.GetValueByInnerText(eleRoot, "m:modelName", nsm, "");
            userData.DateRegistered = XmlHelper.GetValueByInnerTextDateTime(eleRoot, "m:dateRegistered", nsm, dtBase);
            userData.DateLastLogon = XmlHelper.GetValueByInnerTextDateTime(eleRoot, "m:dateLastLogon", nsm, dtBase);
            userData.IpRegistered = XmlHelper.GetValueByInnerText(eleRoot, "m:ipRegistered", nsm, "");
            userData.IpLastLogon = XmlHelper.GetValueByInnerText(eleRoot, "m:ipLastLogon", nsm, "");
            userData.IsVIP = XmlHelper.GetValueByInnerTextBoolean(eleRoot, "m:isVIP", nsm, false);
            userData.DateExpiration = XmlHelper.GetValueByInnerTextDateTime(eleRoot, "m:dateExpiration", nsm, dtBase);
            float amount;
            // One variable receives all three parsed amounts. Each TryParse overwrites it before
            // its value is used.
            userData.AmountRMB = float.TryParse(XmlHelper.GetValueByInnerText(eleRoot, "m:amountRMB", nsm, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out amount) ? amount : 0;
            userData.AmountUSD = float.TryParse(XmlHelper.GetValueByInnerText(eleRoot, "m:amountUSD", nsm, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out amount) ? amount : 0;
            // The amounts keep their fractional part (for example "12.5"); text that does not
            // parse falls back to 0.
            userData.AmountEUR = float.TryParse(XmlHelper.GetValueByInnerText(eleRoot, "m:amountEUR", nsm, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out amount) ? amount : 0;
            userData.Points = XmlHelper.GetValueByInnerTextInt32(eleRoot, "m:points", nsm, 0);
            userData.Email = XmlHelper.GetValueByInnerText(eleRoot, "m:email", nsm, "");

            // The resources element must exist. Without it, eleResources is null and the loop
            // throws NullReferenceException. WriteXml always writes this element.
            XmlElement eleResources = eleRoot.SelectSingleNode("m:resources", nsm) as XmlElement;
            foreach (XmlElement eleResource in eleResources.SelectNodes("m:item", nsm))
            {
                Guid resourceId = Guid.Empty;
                // An item whose id attribute is not a valid Guid is skipped without error.
                // Repeated ids are kept as separate entries.
                if (Guid.TryParse(eleResource.GetAttribute("id"),out resourceId))
                {
                    userData.Resources.Add(resourceId);
                }
            }
            // Unlike resources, the settings element is optional. A file without it loads with no
            // settings.
            var eleSettings = eleRoot.SelectSingleNode("m:settings", nsm) as XmlElement;
            if (eleSettings != null)
            {
                foreach (XmlElement item in eleSettings.SelectNodes("m:item", nsm))
                {
                    var key=item.GetAttribute("key");
                    var val = item.InnerText;
                    // A later item with the same key, compared ignoring case, replaces the earlier
                    // value instead of throwing.
                    if (userData.Settings.ContainsKey(key))
                    {
                        userData.Settings[key] = val;
                    }
                    else
                    {
                        userData.Settings.Add(key, val);
                    }
                }
            }

            return userData;
        }

        /// <summary>
        /// 生成 UserData 对象的 XML 表示并保存。
        /// </summary>
        /// <param name="fileName">文件名。</param>
        public virtual void WriteXml(string fileName)
        {
            string basePath = Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName));
            XmlDocument doc = new XmlDocument();
            XmlDeclaration decXml = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(decXml);
            // The root is created in the namespace, and the explicit xmlns attribute makes the
            // saved file declare it as the default namespace that FromXml's "m:" queries expect.
            XmlElement eleRoot = doc.CreateElement("userData", NamespaceURI);
            eleRoot.SetAttribute("version", "1.0");
            eleRoot.SetAttribute("xmlns", eleRoot.NamespaceURI);
            doc.AppendChild(eleRoot);
            XmlHelper.SetValueByInnerText(eleRoot, "userId", this.UserId.ToString());
            XmlHelper.SetValueByInnerText(eleRoot, "userName", this.UserName);
            XmlHelper.SetValueByInnerText(eleRoot, "displayName", this.DisplayName);
            XmlHelper.SetValueByInnerText(eleRoot, "groupId", this.GroupId.ToString());
            XmlHelper.SetValueByInnerText(eleRoot, "groupName", this.GroupName);
            XmlHelper.SetValueByInnerText(eleRoot, "modelId", this.ModelId.ToString());
            XmlHelper.SetValueByInnerText(eleRoot, "modelName", this.ModelName);
            // A null date is written as an empty string, since Nullable.ToString returns "" when
            // no value is present. Otherwise the date is written in the current culture's format.
            XmlHelper.SetValueByInnerText(eleRoot, "dateRegistered", this.DateRegistered.ToString());
            XmlHelper.SetValueByInnerText(eleRoot, "dateLastLogon", this.DateLastLogon.ToString());
            XmlHelper.SetValueByInnerText(eleRoot, "ipRegistered", this.IpRegistered);
            XmlHelper.SetValueByInnerText(eleRoot, "ipLastLogon", this.IpLastLogon);
            // Booleans are written as "True" or "False".
            XmlHelper.SetValueByInnerText(eleRoot, "isVIP", this.IsVIP.ToString());
            XmlHelper.SetValueByInnerText(eleRoot, "dateExpiration", this.DateExpiration.ToString());
            // Amounts are written in the invariant culture, as FromXml reads them.
            XmlHelper.SetValueByInnerText(eleRoot, "amountRMB", this.AmountRMB.ToString(CultureInfo.InvariantCulture));
            XmlHelper.SetValueByInnerText(eleRoot, "amountUSD", this.AmountUSD.ToString(CultureInfo.InvariantCulture));
            XmlHelper.SetValueByInnerText(eleRoot, "amountEUR", this.AmountEUR.ToString(CultureInfo.InvariantCulture));
            XmlHelper.SetValueByInnerText(eleRoot, "points", this.Points.ToString());
            XmlHelper.SetValueByInnerText(eleRoot, "email", this.Email);

            // The resources container is written even for an empty list, because FromXml requires
            // it to be present.
            XmlElement eleResources = eleRoot.AppendChild(doc.CreateElement("resources", eleRoot.NamespaceURI)) as XmlElement;
            foreach (Guid resourceId in this.Resources)
            {
                // Empty ids are not written. Each remaining id is written as 32 lowercase hex
                // digits without hyphens, a form Guid.TryParse accepts when loading.
                if (resourceId==Guid.Empty)continue;
                XmlElement eleResource = eleResources.AppendChild(doc.CreateElement("item", eleResources.NamespaceURI)) as XmlElement;
                eleResource.SetAttribute("id", resourceId.ToString("N").ToLower());
            }
            // Each setting becomes an item element whose "key" attribute is the key and whose text
            // is the value, the shape FromXml reads back.
            XmlElement eleSettings = eleRoot.AppendChild(doc.CreateElement("settings", eleRoot.NamespaceURI)) as XmlElement;
            foreach (var item in this.Settings)
            {
                XmlElement eleResource = eleSettings.AppendChild(doc.CreateElement("item", eleSettings.NamespaceURI)) as XmlElement;
                eleResource.SetAttribute("key", item.Key);
                eleResource.InnerText = item.Value;
            }

            // Save replaces any existing file at that path.
            doc.Save(fileName);
        }

        /// <summary>
        /// 日志记录器。
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
