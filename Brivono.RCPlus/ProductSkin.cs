/*
 * Loads, holds and saves a phone skin: a background image, positioned buttons and a shared table
 * of bitmaps keyed by file name relative to the layout. A skin comes from a layout.xml, either
 * directly or out of a zip unpacked into a temporary directory. The XML names image keys, which
 * are first registered with null values and then filled from files inside the layout directory.
 * Buttons store their bounds relative to the background, so reading subtracts the background
 * offset and writing adds it back. Buttons resolve their images through the owner's table, and
 * Dispose releases every bitmap in it.
 */
using Brivono.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Drawing.Drawing2D;
using System.Xml;
using Common.Logging;

namespace Brivono.RCPlus {
	/// <summary>
	/// 用于表示手机外观的类。
	/// </summary>
	public class ProductSkin : IDisposable {
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		private readonly List<ProductSkinButton> buttons;
		/// <summary>
		/// Maps image keys to bitmaps. A key maps to null when its file was missing, unreadable or
		/// outside the layout directory. Dispose releases these bitmaps, so the skin owns them.
		/// </summary>
		private readonly Dictionary<string, Bitmap> images;

		/// <summary>
		/// 获取XML名称空间。
		/// </summary>
		public const string NamespaceURI = "http://schemas.sensehobby.com/rcplus/2014";

		/// <summary>
		/// 获取或设置剪裁区域。
		/// </summary>
		public Rectangle ScreenClip { get; set; }

		/// <summary>
		/// 获取或设置可用的触摸屏控制。
		/// </summary>
		public Rectangle Display { get; set; }

		/// <summary>
		/// 初始化对象。
		/// </summary>
		public ProductSkin() {
			this.ScreenClip = Rectangle.Empty;
			// Default touch area of 240 by 320 pixels at the origin, kept unless a caller sets
			// Display.
			this.Display = new Rectangle(0, 0, 240, 320);
			this.Background = null;
			this.BackgroundOffset = Brivono.Point2.Empty;
			this.buttons = new List<ProductSkinButton>();
			this.images = new Dictionary<string, Bitmap>();
		}

		/// <summary>
		/// 获取或设置背景图片的资源名称。
		/// </summary>
		public string Background { get; private set; }

		/// <summary>
		/// 获取背景图像。
		/// </summary>
		public Bitmap BackgroundImage {
			get {
				// Returns null when no background is set or its key is absent; a registered key
				// whose file failed to load also yields null, from the stored value.
				if(this.Background == null || !this.images.ContainsKey(this.Background))
					return null;
				return this.images[this.Background];
			}
		}

		/// <summary>
		/// 获取或设置背景图片的偏移。
		/// </summary>
		public Brivono.Point2 BackgroundOffset { get; private set; }

		/// <summary>
		/// 设置背景。
		/// </summary>
		/// <param name="background"></param>
		/// <param name="offset"></param>
		public void SetBackground(string background, Brivono.Point2 offset) {
			// Only stores the key; the bitmap must sit in the images table under the same key for
			// BackgroundImage to return it.
			this.Background = background;
			this.BackgroundOffset = offset;
		}

		/// <summary>
		/// 添加一个按钮。
		/// </summary>
		/// <param name="name">按钮的名称。</param>
		/// <param name="imageKey">按钮图像对应的资源名称。</param>
		/// <param name="checkedImageKey">按钮选中时图像对应的资源名称。</param>
		/// <param name="bounds"></param>
		public void AddButton(string name, string imageKey, string checkedImageKey, Rectangle bounds) {
			// The button keeps a reference to this skin, so its Image and ImageChecked look up
			// keys in the images table at the time they are read.
			var button = new ProductSkinButton(this, name, imageKey, checkedImageKey, bounds);
			this.buttons.Add(button);
		}

		/// <summary>
		/// 添加一个图像资源。
		/// </summary>
		/// <param name="name">图像的名称。</param>
		/// <param name="image">图像资源。</param>
		public void AddImage(string name, Bitmap image) {
			// Dictionary.Add throws ArgumentException when the key exists, including keys that
			// FromXml registered with a null placeholder.
			this.images.Add(name, image);
		}

		public static ProductSkin FromZip(string fileName) {
			// GetTempFileName creates an empty file with a unique name; deleting it frees that
			// name so the zip can be unpacked into a directory at the same path. A failed delete
			// is ignored.
			var tempPath = Path.GetTempFileName();
			try {
				File.Delete(tempPath);
			}
			catch(Exception) {
			}
			try {
				ZipHelper.UnZipFile(fileName, tempPath);
				// The archive must hold layout.xml at its root, or FromXml throws
				// FileNotFoundException. Images are read fully into memory, so the extracted files
				// can be removed in the finally block.
				return ProductSkin.FromXml(Path.Combine(tempPath, "layout.xml"));
			}
			finally {
				try {
					// Recursive cleanup runs whether loading succeeded or threw; its own errors
					// are swallowed so they never replace the result or the original exception.
					System.IO.Directory.Delete(tempPath, true);
				}
				catch(Exception) {
				}
			}
		}

		/// <summary>
		/// Same steps as the file-name overload, with the archive read from a stream.
		/// </summary>
		public static ProductSkin FromZip(Stream inputStream) {
			var tempPath = Path.GetTempFileName();
			try {
				File.Delete(tempPath);
			}
			catch (Exception) {
			}
			try {
				ZipHelper.UnZipFile(inputStream, tempPath);
				return ProductSkin.FromXml(Path.Combine(tempPath, "layout.xml"));
			}
			finally {
				try {
					System.IO.Directory.Delete(tempPath, true);
				}
				catch (Exception) {
				}
			}
		}

		/// <summary>
		/// 获取按钮集合。
		/// </summary>
		public IList<ProductSkinButton> Buttons {
			get {
				// Returns the live list rather than a copy, so changes made through it affect the
				// skin.
				return this.buttons;
			}
		}

		/// <summary>
		/// 获取图像资源集合。
		/// </summary>
		public IDictionary<string, Bitmap> Images {
			get {
				return this.images;
			}
		}

		public void Dispose() {
			try {
				// Null placeholders are skipped. The table is cleared afterwards, so later lookups
				// of BackgroundImage or button images return null instead of a disposed bitmap.
				foreach(var kv in this.images) {
					if(kv.Value != null)
						kv.Value.Dispose();
				}
				this.images.Clear();
				GC.Collect();
			}
			catch(Exception) { }
		}

		/// <summary>
		/// 从指定的文件载入外观描述文档。
		/// </summary>
		/// <param name="fileName">外观描述文档的文件名。</param>
		/// <returns></returns>
		public static ProductSkin FromXml(string fileName) {
			if(!System.IO.File.Exists(fileName)) {
				log.WarnFormat("载入手机外观失败：文件 {0} 不存在", fileName);
				throw new System.IO.FileNotFoundException("手机外观文件不存在", fileName);
			}
			var doc = new System.Xml.XmlDocument();
			var nsmgr = new System.Xml.XmlNamespaceManager(doc.NameTable);
			// Binds the prefix m to NamespaceURI; child elements are found only when they are in
			// that namespace.
			nsmgr.AddNamespace("m", NamespaceURI);

			log.DebugFormat("载入 {0} ...", fileName);
			try {
				// Any load or parse error is logged and rethrown as a plain Exception that carries
				// the original message.
				doc.Load(fileName);
			}
			catch(Exception ex) {
				log.ErrorFormat("载入 {0} 失败：" + ex.Message, fileName);
				throw new System.Exception("载入手机外观文件失败：" + ex.Message);
			}

			var elemSkin = doc.DocumentElement;
			return FromXml(fileName, elemSkin, nsmgr);
		}

		/// <summary>
		/// 从指定XML节点设置对象的属性。
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="elemSkin"></param>
		/// <param name="nsmgr"></param>
		/// <returns></returns>
		public static ProductSkin FromXml(string fileName, XmlElement elemSkin, XmlNamespaceManager nsmgr) {
			// Name is the qualified name, so the root must be an unprefixed skin element. A null
			// root, as for an empty document, fails the same way.
			if(elemSkin == null || elemSkin.Name != "skin")
				throw new System.Exception("手机外观文件格式不正确。");

			var skin = new ProductSkin();
			var dir = System.IO.Path.GetDirectoryName(fileName);
			XmlElement elemTemp = null;

			// The background is read before the buttons because button bounds are converted with
			// BackgroundOffset. Swapping the order would leave buttons in absolute coordinates.
			elemTemp = elemSkin.SelectSingleNode("m:background", nsmgr) as XmlElement;
			if(elemTemp != null) {
				var background = elemTemp.GetAttribute("image");
				// Registers the key with a null bitmap; the file is loaded in the final pass over
				// all keys.
				if(!skin.images.ContainsKey(background))
					skin.images.Add(background, null);
				skin.Background = background;
				try {
					// A missing or malformed offset is logged and the offset stays Point2.Empty,
					// while the background key is still kept.
					var offset = Brivono.Point2.Parse(elemTemp.GetAttribute("offset"));
					skin.BackgroundOffset = offset;
				}
				catch(Exception ex) {
					log.Error(ex);
				}
			}

			elemTemp = elemSkin.SelectSingleNode("m:buttons", nsmgr) as XmlElement;
			if(elemTemp != null) {
				var elemList = elemTemp.SelectNodes("m:button", nsmgr);
				foreach(XmlElement el in elemList) {
					var name = el.GetAttribute("name");
					var image = el.GetAttribute("image");
					if(!skin.images.ContainsKey(image))
						skin.images.Add(image, null);
					var imageSelected = el.GetAttribute("imageSelected");
					if(!skin.images.ContainsKey(imageSelected))
						skin.images.Add(imageSelected, null);
					RectangleD bounds = RectangleD.Empty;
					RectangleD.TryParse(el.GetAttribute("bounds"), out bounds);
					// Stores bounds relative to the background, with the int casts truncating
					// fractions. Example: bounds X of 150.6 with offset X of 20 gives (int)150.6 -
					// 20 = 130; WriteXml adds the 20 back and writes 150.
					skin.AddButton(name, image, imageSelected, new Rectangle((int)bounds.X - skin.BackgroundOffset.X, (int)bounds.Y - skin.BackgroundOffset.Y, (int)bounds.Width, (int)bounds.Height));
				}
			}

			// Iterates over a snapshot of the keys so that assigning loaded bitmaps back into the
			// table does not interfere with the enumeration.
			foreach(var key in skin.images.Keys.ToArray()) {
				var filePath = System.IO.Path.Combine(dir, key);
				// Keys such as ../other.png, or absolute paths that leave the layout directory,
				// are skipped and keep a null bitmap.
				if(!IsInsideDirectory(dir, filePath)) {
					log.WarnFormat("忽略外观目录之外的图像 {0}", key);
					continue;
				}
				if(System.IO.File.Exists(filePath)) {
					try {
						// Reading the bytes into a MemoryStream means the image file itself is not
						// held open after loading. Unreadable files, and images that are not a
						// Bitmap, silently leave null.
						skin.images[key] = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(filePath))) as Bitmap;
					}
					catch(Exception) {
					}
				}
			}

			return skin;
		}

		private static bool IsInsideDirectory(string baseDir, string path) {
			try {
				var root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
				// The trailing separator stops a sibling such as C:\skins2 from matching the base
				// C:\skins by prefix.
				if(!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
					root += System.IO.Path.DirectorySeparatorChar;
				var full = System.IO.Path.GetFullPath(path);
				// Compared ignoring case. Paths that cannot be normalised land in the catch and
				// count as outside.
				return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch(Exception) {
				return false;
			}
		}

		/// <summary>
		/// 保存至XML
		/// </summary>
		/// <param name="fileName"></param>
		public void WriteXml(string fileName) {
			// Images are saved in the directory of the XML file's full path.
			var basePath = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName));

			var doc = new System.Xml.XmlDocument();
			var xmlDeclaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
			doc.AppendChild(xmlDeclaration);

			// Creates the root in the skin namespace, so the m-prefixed queries in FromXml find
			// its children again.
			var elemSkin = doc.CreateElement("skin", NamespaceURI);
			elemSkin.SetAttribute("xmlns", NamespaceURI);
			doc.AppendChild(elemSkin);

			this.WriteXml(basePath, elemSkin);

			doc.Save(fileName);
		}

		/// <summary>
		/// 保存外观至当前节点
		/// </summary>
		/// <param name="basePath"></param>
		/// <param name="elemSkin"></param>
		public virtual void WriteXml(string basePath, XmlElement elemSkin) {
			XmlDocument doc = elemSkin.OwnerDocument;
			XmlElement elemBkg = doc.CreateElement("background", NamespaceURI);
			elemBkg.SetAttribute("image", this.Background);
			// Written in Point2's string form, which FromXml reads back with Point2.Parse.
			elemBkg.SetAttribute("offset", this.BackgroundOffset.ToString());
			elemSkin.AppendChild(elemBkg);

			XmlElement elemButtons = doc.CreateElement("buttons", NamespaceURI);
			elemSkin.AppendChild(elemButtons);
			foreach(var button in this.Buttons) {
				var elemButton = doc.CreateElement("button", NamespaceURI);
				elemButton.SetAttribute("name", button.Name);
				elemButton.SetAttribute("image", button.ImageKey);
				elemButton.SetAttribute("imageSelected", button.CheckedImageKey);
				var bounds = button.Bounds;
				// Converts background-relative bounds back to absolute ones, undoing the
				// subtraction in FromXml. Bounds is a struct copy, so the button itself is
				// unchanged.
				bounds.Offset(this.BackgroundOffset.X, this.BackgroundOffset.Y);
				elemButton.SetAttribute("bounds", new RectangleD(bounds).ToString());
				elemButtons.AppendChild(elemButton);
			} // end foreach
			// save images
			foreach(var kv in this.images) {
				if(kv.Value != null) {
					try {
						var imagePath = System.IO.Path.Combine(basePath, kv.Key);
						if(!IsInsideDirectory(basePath, imagePath)) {
							log.ErrorFormat("保存图像失败：{0} 不在外观目录内。", kv.Key);
							continue;
						}
						kv.Value.Save(imagePath, System.Drawing.Imaging.ImageFormat.Png);
					}
					catch(Exception ex) {
						// A failed save is logged and the remaining images are still written.
						log.Error("保存图像失败。", ex);
					}
				} // end if
			} // end foreach
		}
	}
}
