// Stand-in for DevExpress written for this project: plain WinForms replacements of the
// DevExpress.Utils types the project uses (appearance settings, alignment enums, SvgImage).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum WordWrap { Default, NoWrap, Wrap }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }

    /// <summary>Appearance values of a control; Font, BackColor and Image are applied to the owner control.</summary>
    public class AppearanceObject
    {
        private readonly Control owner;
        private Font font;
        private Color backColor;
        private Image image;
        private int fontSizeDelta;
        private FontStyle fontStyleDelta;

        public AppearanceObject(Control owner)
        {
            this.owner = owner;
            Options = new AppearanceOptions(this);
            TextOptions = new TextOptions(this);
        }

        public AppearanceOptions Options { get; private set; }
        public TextOptions TextOptions { get; private set; }
        /// <summary>
        /// GradientMode and the disabled, hover and pressed images are only stored in this stub and
        /// never drawn, unlike DevExpress.
        /// </summary>
        public LinearGradientMode GradientMode { get; set; }
        public Image DisabledImage { get; set; }
        public Image HoverImage { get; set; }
        public Image PressedImage { get; set; }

        public Font Font { get { return font; } set { font = value; Apply(); } }
        public int FontSizeDelta { get { return fontSizeDelta; } set { fontSizeDelta = value; Apply(); } }
        public FontStyle FontStyleDelta { get { return fontStyleDelta; } set { fontStyleDelta = value; Apply(); } }
        public Color BackColor { get { return backColor; } set { backColor = value; Apply(); } }
        public Image Image { get { return image; } set { image = value; Apply(); } }

        internal void Apply()
        {
            if (owner == null)
                return;

            if (Options.UseFont && font != null)
                owner.Font = fontSizeDelta == 0 && fontStyleDelta == FontStyle.Regular ? font
                    : new Font(font.FontFamily, Math.Max(1f, font.Size + fontSizeDelta), font.Style | fontStyleDelta, font.Unit);

            if (Options.UseBackColor)
                owner.BackColor = backColor;

            var label = owner as Label;
            var button = owner as ButtonBase;
            if (image != null && label != null) label.Image = image;
            if (image != null && button != null) button.Image = image;

            // This stub applies text alignment to labels only.
            if (label != null && (TextOptions.HAlignment != HorzAlignment.Default || TextOptions.VAlignment != VertAlignment.Default))
            {
                int h = TextOptions.HAlignment == HorzAlignment.Center ? 1 : TextOptions.HAlignment == HorzAlignment.Far ? 2 : 0;
                int v = TextOptions.VAlignment == VertAlignment.Center ? 1 : TextOptions.VAlignment == VertAlignment.Bottom ? 2 : 0;
                label.TextAlign = (ContentAlignment)((1 << h) << (4 * v));
            }
        }
    }

    public class AppearanceOptions
    {
        private readonly AppearanceObject owner;
        private bool useFont, useBackColor;

        internal AppearanceOptions(AppearanceObject owner) { this.owner = owner; }

        public bool UseFont { get { return useFont; } set { useFont = value; owner.Apply(); } }
        public bool UseBackColor { get { return useBackColor; } set { useBackColor = value; owner.Apply(); } }
    }

    public class TextOptions
    {
        private readonly AppearanceObject owner;
        private HorzAlignment hAlignment;
        private VertAlignment vAlignment;

        internal TextOptions(AppearanceObject owner) { this.owner = owner; }

        /// <summary>
        /// WordWrap is only stored in this stub and does not change how text wraps.
        /// </summary>
        public WordWrap WordWrap { get; set; }
        public HorzAlignment HAlignment { get { return hAlignment; } set { hAlignment = value; owner.Apply(); } }
        public VertAlignment VAlignment { get { return vAlignment; } set { vAlignment = value; owner.Apply(); } }
    }
}

namespace DevExpress.Utils.Svg
{
    /// <summary>A plain holder of SVG image bytes.</summary>
    public class SvgImage
    {
        private readonly byte[] data;

        /// <summary>
        /// Only the bytes are kept; this stub neither parses nor renders the SVG, unlike
        /// DevExpress's SvgImage.
        /// </summary>
        public SvgImage(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                data = copy.ToArray();
            }
        }

        public static SvgImage FromStream(Stream stream) { return new SvgImage(stream); }
    }
}
