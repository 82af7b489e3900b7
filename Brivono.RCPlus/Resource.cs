/*
 * Describes a resource package by id, name, type, publisher, revision, timestamp and description,
 * with string metadata and two sets of named contents. Attachments are always written; sources are
 * written only on request. FromXml reads a package element, choosing AudioResource when the type
 * calls for it. ToXml writes the same structure back, with attachments under content elements and
 * sources under none elements. All three tables compare keys without regard to case.
 */
using Brivono.RCPlus.Devices;
using Brivono.Utils;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using Common.Logging;

namespace Brivono.RCPlus {
	/// <summary>
	/// 表示一个资源包。
	/// </summary>
	public class Resource : IDisposable {
		/// <summary>
		/// “包描述文件”的名称。
		/// </summary>
		public const string KEY_PACKAGE = "package.xml";

		/// <summary>
		/// “图标”的名称。
		/// </summary>
		public const string KEY_ICON = "icon";

		/// <summary>
		/// Keyed by content name without case, so Icon and icon are the same entry.
		/// </summary>
		private readonly Dictionary<string, ResourceContent> attachments;
        /// <summary>
        /// Filled from none elements and written only when ToXml is asked to include sources.
        /// </summary>
        private readonly Dictionary<string, ResourceContent> sources;
		private readonly Dictionary<string, string> metadata;
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// 获取或设置资源包的唯一标识。
		/// </summary>
		public Guid Id { get; set; }

		/// <summary>
		/// 获取或设置资源包的名称。
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// 获取或设置资源包的类型。
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		/// 获取或设置资源发载机构的名称。
		/// </summary>
		public string Publisher { get; set; }

		/// <summary>
		/// 获取或设置资源包的版本号。
		/// </summary>
		public int Revision { get; set; }

		/// <summary>
		/// 获取或设置资源包的发布时间。
		/// </summary>
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// 获取或设置资源包的详细描述。
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// 获取附件（二进制原始包）的集合。
		/// </summary>
		public Dictionary<string, ResourceContent> Attachments {
			get {
				return this.attachments;
			}
		}

		/// <summary>
		/// 获取附加数据的集合。
		/// </summary>
		public Dictionary<string, string> Metadata {
			get {
				return this.metadata;
			}
		}

		/// <summary>
		/// 初始化资源包对象。
		/// </summary>
		/// <param name="id">资源包的唯一标识。</param>
		/// <param name="name">资源包的名称。</param>
		/// <param name="type">资源包的类型。</param>
		/// <param name="author">资源发布者。</param>
		/// <param name="revision">版本号。</param>
		/// <param name="timestamp">发布时间。</param>
		/// <param name="desc">资源包的详细描述。</param>
		/// <param name="contents">属于资源包的资源。</param>
		public Resource(Guid id, string name, string type, string author, int revision, DateTime timestamp, string desc, params ResourceContent[] contents) {
			this.Id = id;
			this.Name = name;
			this.Type = type;
			this.Publisher = author;
			this.Revision = revision;
			this.Timestamp = timestamp;
			this.Description = desc;
			this.attachments = new Dictionary<string, ResourceContent>(StringComparer.OrdinalIgnoreCase);
			this.sources = new Dictionary<string, ResourceContent>(StringComparer.OrdinalIgnoreCase);
			this.metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			// Contents go to attachments, never to sources. Null entries are skipped by
			// AddOrUpdate, and for a repeated name the last one wins.
			if(contents != null) {
				foreach(var content in contents)
					this.AddOrUpdate(content);
			} // end if
		}

		/// <summary>
		/// 添加或更新资源项。
		/// </summary>
		/// <param name="content"></param>
		public void AddOrUpdate(ResourceContent content) {
			// Null content is ignored; a name already present is replaced.
			if(content == null)
				return;
			if(attachments.ContainsKey(content.Name))
				attachments[content.Name] = content;
			else
				attachments.Add(content.Name, content);
		}

        /// <summary>
        /// 添加或更新更新资源源项。
        /// </summary>
        /// <param name="content"></param>
        public void AddOrUpdateSource(ResourceContent content)
        {
            if (content == null)
                return;
            if (sources.ContainsKey(content.Name))
                sources[content.Name] = content;
            else
                sources.Add(content.Name, content);
        }

		/// <summary>
		/// 添加或更新附加数据。
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void AddOrUpdateMeta(string key, string value) {
			if(metadata.ContainsKey(key))
				metadata[key] = value;
			else
				metadata.Add(key, value);
		}

		/// <summary>
		/// 更新包资源项。
		/// </summary>
		public void UpdateContent(string name, string contentType, byte[] data) {
			// Length and hash are computed from data, so they always match the stored bytes; null
			// data throws at data.Length.
			var content = new ResourceContent(name, contentType, data.Length, CommonMethods.ComputeHash(data));
			content.Data = data;
			if(attachments.ContainsKey(name))
				attachments[name] = content;
			else
				attachments.Add(name, content);
		}

		/// <summary>
		/// 获取资源包的唯一标识。
		/// </summary>
		public string IdString {
			get {
				// Format N gives 32 hex digits with no hyphens; this is the form written as the id
				// attribute.
				return this.Id.ToString("N").ToLower();
			}
		}

		/// <summary>
		/// 获取资源包图标资源项。
		/// </summary>
		public ResourceContent Icon {
			get {
				// The icon is the attachment named icon, matched without case.
				if(this.Attachments.ContainsKey(KEY_ICON))
					return this.Attachments[KEY_ICON];
				return null;
			}
		}

		public void Dispose() {
			attachments.Clear();
		}

		/// <summary>
		/// 从XML节点中解析资源。
		/// </summary>
		/// <param name="elemResource"></param>
		/// <returns></returns>
		public static Resource FromXml(XmlElement elemResource) {
			// Binds the prefix m to the element's own namespace, so packages parse under whatever
			// namespace their document declares.
			var nsmgr = new XmlNamespaceManager(elemResource.OwnerDocument.NameTable);
			nsmgr.AddNamespace("m", elemResource.NamespaceURI);

			Guid id;
			// A missing or malformed id attribute stops parsing with FormatException.
			if(!Guid.TryParse(elemResource.GetAttribute("id"), out id))
				throw new System.FormatException("资源文件标识格式不正确，应为GUID。");
			// Missing child elements fall back to an empty string, a revision of 0 or a fixed
			// default timestamp.
			var name = Brivono.Utils.XmlHelper.GetValueByInnerText(elemResource, "m:name", nsmgr, "");
			var type = Brivono.Utils.XmlHelper.GetValueByInnerText(elemResource, "m:type", nsmgr, "");
			var author = Brivono.Utils.XmlHelper.GetValueByInnerText(elemResource, "m:publisher", nsmgr, "");
			var revision = Brivono.Utils.XmlHelper.GetValueByInnerTextInt32(elemResource, "m:revision", nsmgr, 0);
			var timestamp = Brivono.Utils.XmlHelper.GetValueByInnerTextDateTime(elemResource, "m:timestamp", nsmgr, new DateTime(1970, 1, 1));
			var desc = Brivono.Utils.XmlHelper.GetValueByInnerText(elemResource, "m:description", nsmgr, "");
			Resource resource = null;
            // Packages of the audio type are created as AudioResource; every other type becomes a
            // plain Resource.
            if (type == AudioResource.PackageType)
            {
                resource = new AudioResource(id, name, author, revision, timestamp, desc);
            }
            else
            {
                resource = new Resource(id, name, type, author, revision, timestamp, desc);
            }

			// Only meta elements directly under the resource are read; for a repeated key the last
			// value wins.
			foreach(XmlElement elemMeta in elemResource.SelectNodes("m:meta", nsmgr)) {
				resource.AddOrUpdateMeta(elemMeta.GetAttribute("key"), elemMeta.GetAttribute("value"));
			}

			var elemAttachments = elemResource.SelectSingleNode("m:attachments", nsmgr) as System.Xml.XmlElement;
			if(elemAttachments != null) {
				// Elements are matched by qualified name, so other names are ignored, and contents
				// that ResourceContent.FromXml returns as null are skipped.
				foreach(System.Xml.XmlElement elemContent in elemAttachments.SelectNodes("*")) {
					switch(elemContent.Name) {
						case "content":
							var content = ResourceContent.FromXml(elemContent, nsmgr);
							if(content == null)
								break;
							resource.AddOrUpdate(content);
							break;
                        // None elements hold sources, the counterpart of ToXml writing sources
                        // when includeSources is set.
                        case "none":
							var source = ResourceContent.FromXml(elemContent, nsmgr);
							if (source != null) {
								resource.AddOrUpdateSource(source);
							}
							break;
					} // end switch
				} // end foreach
			} // end if

			return resource;
		}

		/// <summary>
		/// 保存到XML节点中。
		/// </summary>
		/// <param name="elemResource"></param>
		public void ToXml(XmlElement elemResource, bool includeSources = false) {
			var doc = elemResource.OwnerDocument;
			// Written in the IdString form, which Guid.TryParse in FromXml accepts.
			elemResource.SetAttribute("id", this.IdString);
			Brivono.Utils.XmlHelper.SetValueByInnerText(elemResource, "name", this.Name);
			Brivono.Utils.XmlHelper.SetValueByInnerText(elemResource, "type", this.Type);
			Brivono.Utils.XmlHelper.SetValueByInnerText(elemResource, "publisher", this.Publisher);
			Brivono.Utils.XmlHelper.SetValueByInnerText(elemResource, "revision", this.Revision.ToString());
			// Format s is the sortable ISO 8601 form without a time zone.
			Brivono.Utils.XmlHelper.SetValueByInnerText(elemResource, "timestamp", this.Timestamp.ToString("s"));
			Brivono.Utils.XmlHelper.SetValueByInnerText(elemResource, "description", this.Description);

			foreach(var kv in this.Metadata) {
				// Each call appends new meta and attachments elements to the given element.
				var elemMeta = elemResource.AppendChild(doc.CreateElement("meta", elemResource.NamespaceURI)) as XmlElement;
				elemMeta.SetAttribute("key", kv.Key);
				elemMeta.SetAttribute("value", kv.Value);
			}
			var elemAttachments = elemResource.AppendChild(doc.CreateElement("attachments", elemResource.NamespaceURI)) as XmlElement;
			foreach(var content in this.attachments) {
				if(content.Value != null)
					content.Value.AppendToXml(elemAttachments, "content");
			} // end foreach
            // Sources are left out by default, so a package written without them has no none
            // elements when read back.
            if (includeSources)
            {
                foreach (var content in this.sources)
                {
                    if (content.Value != null)
                        content.Value.AppendToXml(elemAttachments, "none");
                } // end foreach
            }
		}
	}
}
