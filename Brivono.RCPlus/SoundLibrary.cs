/*
 * Models the sound library as JSON: a tree of categories holding sound items, and a document
 * listing detailed items. The document travels as the payload of a message whose header stores the
 * package id, name, description, publisher, revision and timestamp. It can be saved to or loaded
 * from a UTF-8 file, or downloaded from a fixed web address, always through the shared default
 * message factory. In both classes the items live in a dictionary keyed by Guid, which the
 * serialized arrays are built from and turned back into.
 */
using Quadevo.ConnectedHome;
using Newtonsoft.Json;
using Brivono.RCPlus.Packaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Brivono.RCPlus {
	/// <summary>
	/// 表示声音分类。
	/// </summary>
	public class SoundCategory {
		/// <summary>
		/// 获取或设置分类标识。
		/// </summary>
		[JsonProperty("id")]
		public string Id { get; set; }

		/// <summary>
		/// 获取或设置分类名称。
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// 获取或设置分类在界面上显示的名称（简体英文）。
		/// </summary>
		[JsonProperty("friendlyName")]
		public string FriendlyName { get; set; }

		/// <summary>
		/// 获取或设置分类在界面上显示的名称（简体中文）。
		/// </summary>
		[JsonProperty("friendlyNameCN")]
		public string FriendlyNameCN { get; set; }

		/// <summary>
		/// 获取或设置对分类的描述。
		/// </summary>
		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// 获取或设置当前分类包含的子分类。
		/// </summary>
		[JsonProperty("categories")]
		public SoundCategory[] Categories { get; set; }

		/// <summary>
		/// 获取或设置当前分类包含的声音项目。
		/// </summary>
		[JsonProperty("items")]
		public SoundItem[] Items {
			get {
				// Builds a new array on each read, so changing the returned array leaves the
				// category unchanged.
				return this.dicItems.Values.ToArray();
			}
			set {
				// Replaces the whole set, skipping nulls and keeping one entry per Id, with later
				// duplicates winning. Items whose id failed to parse all share Guid.Empty, so only
				// the last of them survives.
				this.dicItems.Clear();
				if(value == null || value.Length < 1)
					return;
				foreach(var item in value) {
					if(item == null)
						continue;
					if(this.dicItems.ContainsKey(item.Id))
						this.dicItems[item.Id] = item;
					else
						this.dicItems.Add(item.Id, item);
				}
			}
		}

		/// <summary>
		/// 获取或设置当前分类包含的声音项目。
		/// </summary>
		[JsonIgnore]
		public Dictionary<Guid, SoundItem> DicItems {
			get {
				return this.dicItems;
			}
			set {
				// Copies the given entries into the owned dictionary instead of keeping the passed
				// instance.
				this.dicItems.Clear();
				if(value == null || value.Count < 1)
					return;
				foreach(var item in value) {
					this.dicItems.Add(item.Key, item.Value);
				}
			}
		}

		/// <summary>
		/// 获取子项结果集。
		/// </summary>
		private readonly Dictionary<Guid, SoundItem> dicItems = new Dictionary<Guid, SoundItem>();
	}

	/// <summary>
	/// 表示声音列表。
	/// </summary>
	public class SoundListDocument : MessagePayload {
		/// <summary>
		/// 获取或设置分类。
		/// </summary>
		[JsonProperty("categories")]
		public SoundCategory[] Categories { get; set; }

		/// <summary>
		/// 获取或设置声音项目。
		/// </summary>
		[JsonProperty("items")]
		public SoundItemDetails[] Items {
			get {
				// Same rules as SoundCategory.Items: a fresh array on each read, and one entry per
				// Id on write.
				return this.dicItems.Values.ToArray();
			}
			set {
				this.dicItems.Clear();
				if(value == null || value.Length < 1)
					return;
				foreach(var item in value) {
					if(item == null)
						continue;
					if(this.dicItems.ContainsKey(item.Id))
						this.dicItems[item.Id] = item;
					else
						this.dicItems.Add(item.Id, item);
				}
			}
		}

		/// <summary>
		/// 获取或设置声音项目。
		/// </summary>
		[JsonIgnore]
		public Dictionary<Guid, SoundItemDetails> DicItems {
			get {
				return this.dicItems;
			}
			set {
				this.dicItems.Clear();
				if(value == null || value.Count < 1)
					return;
				foreach(var item in value) {
					this.dicItems.Add(item.Key, item.Value);
				}
			}
		}

		/// <summary>
		/// 将当前声音清单保存为JSON格式到指定路径。
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="packageId"></param>
		/// <param name="name"></param>
		/// <param name="desc"></param>
		/// <param name="publisher"></param>
		/// <param name="revision"></param>
		/// <param name="timestamp"></param>
		public void SaveToJsonFile(string fileName, Guid packageId, string name, string desc, string publisher, int revision, DateTime timestamp) {
			var di = Path.GetDirectoryName(fileName);
			var factory = MessageFactory.Default;
			// Registers SoundListDocument with the shared default factory, then wraps this
			// document and the header values into a message written as indented JSON.
			factory.AddPayloadType(typeof(SoundListDocument));
			var formatted = factory.FormatMessage(factory.CreateMessage(packageId, this, null, name, desc, publisher, revision, timestamp), Formatting.Indented);
			// Written as UTF-8, the encoding FromJsonFile reads with.
			File.WriteAllText(fileName, formatted, System.Text.Encoding.UTF8);
		}

		/// <summary>
		/// 从指定JSON格式的文件中载入声音列表。
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static SoundListDocument FromJsonFile(string fileName, out Guid packageId, out string name, out string desc, out string publisher, out int revision, out DateTime timestamp) {
			var di = Path.GetDirectoryName(fileName);
			var buf = File.ReadAllText(fileName, System.Text.Encoding.UTF8);
			var factory = MessageFactory.Default;
			factory.AddPayloadType(typeof(SoundListDocument));
			// Header fields are copied to the out parameters. The payload comes back as null if it
			// is not a SoundListDocument.
			var msg = factory.ParseMessage(buf);
			packageId = msg.Header.MessageId;
			name = msg.Header.Name;
			desc = msg.Header.Description;
			publisher = msg.Header.Publisher;
			revision = msg.Header.Revision;
			timestamp = msg.Header.Timestamp;
			return msg.Payload as SoundListDocument;
		}

		/// <summary>
		/// 从Web服务器下载声音库。
		/// </summary>
		/// <param name="packageId"></param>
		/// <param name="name"></param>
		/// <param name="desc"></param>
		/// <param name="publisher"></param>
		/// <param name="revision"></param>
		/// <param name="timestamp"></param>
		/// <returns></returns>
		public static SoundListDocument FromWeb(out Guid packageId, out string name, out string desc, out string publisher, out int revision, out DateTime timestamp) {
            Uri uri = new Uri("https://update.vendor.example/rcplus/sound/list.json");
			string json = null;
			try {
				// Uses a WebDownload created with 10000; any download failure ends the call before
				// parsing.
				var wc = new WebDownload(10000);
				log.DebugFormat("Downloading {0} ...", uri);
				json = wc.DownloadString(uri);
			}
			catch(WebException ex) {
				// A failure with an HTTP response reports its status code and description. One
				// without a response reports the numeric and named WebExceptionStatus, for example
				// Network error (14 Timeout).
				var response = ex.Response as HttpWebResponse;
				if(response != null)
					throw new Exception(string.Format("Response error ({0} {1}).", response.StatusCode, response.StatusDescription));
				else
					throw new Exception(string.Format("Network error ({0} {1}).", (int)ex.Status, ex.Status));
			}
			catch(Exception ex) {
				throw ex;
			}
			var factory = MessageFactory.Default;
			factory.AddPayloadType(typeof(SoundListDocument));
			// Parsing matches FromJsonFile: header fields go to the out parameters, and a payload
			// of another type becomes null.
			var msg = factory.ParseMessage(json);
			packageId = msg.Header.MessageId;
			name = msg.Header.Name;
			desc = msg.Header.Description;
			publisher = msg.Header.Publisher;
			revision = msg.Header.Revision;
			timestamp = msg.Header.Timestamp;
			return msg.Payload as SoundListDocument;
		}

		private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


		/// <summary>
		/// 获取子项结果集。
		/// </summary>
		private readonly Dictionary<Guid, SoundItemDetails> dicItems = new Dictionary<Guid, SoundItemDetails>();
	}
}
