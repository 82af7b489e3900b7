/*
 * A skin button records a name, two image keys and background-relative bounds. It resolves the
 * keys against its owning skin's image table only when an image is read, so bitmaps loaded or
 * disposed later are reflected.
 */
using Brivono.Utils;
using System.Drawing;

namespace Brivono.RCPlus {
	/// <summary>
	/// 用于表示手机上按钮的类。
	/// </summary>
	public class ProductSkinButton {
		private readonly ProductSkin owner;

		/// <summary>
		/// 获取按钮的名称。
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// 获取按钮图像资源的名称。
		/// </summary>
		public string ImageKey { get; private set; }

		/// <summary>
		/// 获取按钮选中时图像资源的名称。
		/// </summary>
		public string CheckedImageKey { get; private set; }

		/// <summary>
		/// 获取或设置按钮的边界。
		/// </summary>
		public Rectangle Bounds { get; private set; }

		/// <summary>
		/// 初始化按钮对象。
		/// </summary>
		internal ProductSkinButton(ProductSkin owner, string name, string imageKey, string checkedImageKey, Rectangle bounds) {
			// Created only through ProductSkin.AddButton, since the constructor is internal.
			this.owner = owner;
			this.Name = name;
			this.ImageKey = imageKey;
			this.CheckedImageKey = checkedImageKey;
			this.Bounds = bounds;
		}

		/// <summary>
		/// 改变按钮的大小。
		/// </summary>
		/// <param name="bounds">新的边界。</param>
		public void Change(Rectangle bounds) {
			this.Bounds = bounds;
		}

		/// <summary>
		/// 返回表示当前对象的字符串。
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			// Example: a button named Menu at 10,20, sized 30 by 40, gives Menu=(10,20,30,40).
			return string.Format("{0}=({1},{2},{3},{4})", this.Name, this.Bounds.X, this.Bounds.Y, this.Bounds.Width, this.Bounds.Height);
		}

		/// <summary>
		/// 获取图像。
		/// </summary>
		public Bitmap Image {
			get {
				// Returns null for an unknown key, and also for a key whose file failed to load,
				// since that key is stored with null.
				if(!this.owner.Images.ContainsKey(this.ImageKey))
					return null;
				return this.owner.Images[this.ImageKey];
			}
		}

		/// <summary>
		/// 获取按钮选中时图像。
		/// </summary>
		public Bitmap ImageChecked {
			get {
				if(!this.owner.Images.ContainsKey(this.CheckedImageKey))
					return null;
				return this.owner.Images[this.CheckedImageKey];
			}
		}
	}
}
