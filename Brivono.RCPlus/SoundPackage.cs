/*
 * Defines the JSON shapes of sound entries: a short SoundItem for category listings, and
 * SoundItemDetails with description, publisher, revision, timestamp, supported vehicle types,
 * tracks, file data and visibility. Guids and vehicle flags are kept in typed properties that JSON
 * ignores, and are serialized through string-valued companion properties.
 */
using Newtonsoft.Json;
using System;

namespace Brivono.RCPlus {
	/// <summary>
	/// 表示声音项目。
	/// </summary>
	public class SoundItem {
		/// <summary>
		/// 获取或设置声音项目的标识。
		/// </summary>
		[JsonIgnore]
		public Guid Id { get; set; }

		/// <summary>
		/// 获取或设置声音项目标识的字符串表示。
		/// </summary>
		[JsonProperty("id")]
		public string IdString {
			get {
				// Written as 32 lower-case hex digits without hyphens.
				return this.Id.ToString("N").ToLower();
			}
			set {
				Guid id;
				// Malformed or missing ids become Guid.Empty instead of failing deserialization;
				// dictionaries keyed by Id then merge such items into one.
				this.Id = Guid.TryParse(value, out id) ? id : Guid.Empty;
			}
		}

		/// <summary>
		/// 获取或设置声音的名称。
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }
	}

	/// <summary>
	/// 表示声音包的详细信息。
	/// </summary>
	public class SoundItemDetails {
		/// <summary>
		/// 获取或设置声音项目的标识。
		/// </summary>
		[JsonIgnore]
		public Guid Id { get; set; }

		/// <summary>
		/// 获取或设置声音项目标识的字符串表示。
		/// </summary>
		[JsonProperty("id")]
		public string IdString {
			get {
				return this.Id.ToString("N").ToLower();
			}
			set {
				Guid id;
				// Same handling as SoundItem.IdString: an unparsable id becomes Guid.Empty.
				this.Id = Guid.TryParse(value, out id) ? id : Guid.Empty;
			}
		}

		/// <summary>
		/// 获取或设置声音的名称。
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// 获取或设置声音包描述。
		/// </summary>
		[JsonProperty("description")]
		public string Description { get; set; }

		/// <summary>
		/// 获取或设置发送者。
		/// </summary>
		[JsonProperty("publisher")]
		public string Publisher { get; set; }

		/// <summary>
		/// 获取或设置声音包版本号。
		/// </summary>
		[JsonProperty("revision")]
		public int Revision { get; set; }

		/// <summary>
		/// 获取或设置声音包发布时间。
		/// </summary>
		[JsonProperty("timestamp")]
		public DateTime Timestamp { get; set; }

		/// <summary>
		/// 获取或设置支持的车辆类型，为各类型的组合标记。
		/// </summary>
		[JsonIgnore]
		public VehicleTypes VehicleTypes { get; set; }

		/// <summary>
		/// 获取或设置支持的车辆类型数组。
		/// </summary>
		[JsonProperty("vehicleTypes")]
		public string[] VehicleTypesArray {
			get {
				// Serialized as an array of type names from VehicleTypeData and parsed back into
				// the combined flags on read.
				return VehicleTypeData.FormatToArray(this.VehicleTypes);
			}
			set {
				this.VehicleTypes = VehicleTypeData.Parse(value);
			}
		}

        /// <summary>
        /// 获取或设置声音支持的载体磁道，为各磁道的物理索引的字符串数组（“*”表示全部，从“0”开始）。
        /// </summary>
        [JsonProperty("tracks")]
        public string[] Tracks { get; set; }

		/// <summary>
		/// 获取或设置声音文件的信息。
		/// </summary>
		[JsonProperty("file")]
		public SoundFile File { get; set; }

		/// <summary>
		/// 获取或设置是否在界面上显示。
		/// </summary>
		[JsonProperty("visible")]
		public bool Visible { get; set; }

		
		/// <summary>
		/// 表示声音文件。
		/// </summary>
		public class SoundFile {
			/// <summary>
			/// 获取或设置文件名称。
			/// </summary>
			[JsonProperty("name")]
			public string Name { get; set; }

			/// <summary>
			/// 获取或设置文件大小（字节）。
			/// </summary>
			[JsonProperty("length")]
			public long Length { get; set; }

			/// <summary>
			/// 获取或设置整个文件的哈希值（SHA1）。
			/// </summary>
			[JsonProperty("sha1")]
			public string Hash { get; set; }
		}
	}
}
