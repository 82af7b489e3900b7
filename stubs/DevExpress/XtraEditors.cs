// Stand-in for DevExpress written for this project: the DevExpress.XtraEditors forms and
// editors the project uses, each a thin subclass of the matching plain WinForms control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraPrinting.BarCode;

namespace DevExpress.XtraEditors
{
    public enum FormBorderEffect { Default, None, Shadow, Glow }

    public class XtraForm : Form
    {
        public XtraForm() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; private set; }
        /// <summary>
        /// FormBorderEffect is only stored in this stub; no shadow or glow is drawn.
        /// </summary>
        public FormBorderEffect FormBorderEffect { get; set; }
    }

    public class XtraUserControl : UserControl { }

    public static class XtraMessageBox
    {
        /// <summary>
        /// These calls show the standard Windows message box, not the skinned form DevExpress
        /// shows.
        /// </summary>
        public static DialogResult Show(string text) { return MessageBox.Show(text); }
        public static DialogResult Show(string text, string caption) { return MessageBox.Show(text, caption); }
        public static DialogResult Show(IWin32Window owner, string text, string caption) { return MessageBox.Show(owner, text, caption); }
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }

    internal static class EnterKey
    {
        // With EnterMoveNextControl set, Enter moves the focus to the next control.
        internal static bool MoveNext(Control control, bool enabled, Keys keyData)
        {
            return enabled && keyData == Keys.Enter && control.Parent != null
                && control.Parent.SelectNextControl(control, true, true, true, true);
        }
    }

    public class SimpleButton : Button
    {
        public SimpleButton() { Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; private set; }
        public bool AllowFocus { get { return GetStyle(ControlStyles.Selectable); } set { SetStyle(ControlStyles.Selectable, value); } }
    }

    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; Appearance = new AppearanceObject(this); }
        public AppearanceObject Appearance { get; private set; }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        private BorderStyles borderStyle;

        public PanelControl() { Appearance = new AppearanceObject(this); BorderStyle = BorderStyles.Default; }
        public AppearanceObject Appearance { get; private set; }

        public new BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle;
            }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl() { Properties = new RepositoryItemProgressBar(this); }
        public RepositoryItemProgressBar Properties { get; private set; }
        /// <summary>
        /// ShowProgressInTaskBar is only stored; this stub never shows progress on the taskbar
        /// button.
        /// </summary>
        public bool ShowProgressInTaskBar { get; set; }

        public object EditValue
        {
            get { return Value; }
            set { Value = Math.Max(Minimum, Math.Min(Maximum, value == null ? Minimum : Convert.ToInt32(value))); }
        }
    }

    public class TextEdit : TextBox
    {
        public TextEdit() { Properties = new RepositoryItemTextEdit(this); }
        public RepositoryItemTextEdit Properties { get; private set; }
        public bool EnterMoveNextControl { get; set; }
        protected override bool ProcessDialogKey(Keys keyData) { return EnterKey.MoveNext(this, EnterMoveNextControl, keyData) || base.ProcessDialogKey(keyData); }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit() { Multiline = true; AcceptsReturn = true; ScrollBars = ScrollBars.Vertical; }
    }

    public class SpinEdit : NumericUpDown
    {
        public SpinEdit()
        {
            Minimum = decimal.MinValue;
            Maximum = decimal.MaxValue;
            Properties = new RepositoryItemSpinEdit(this);
        }

        public RepositoryItemSpinEdit Properties { get; private set; }
        public bool EnterMoveNextControl { get; set; }
        public object EditValue { get { return Value; } set { Value = value == null ? 0m : Convert.ToDecimal(value); } }
        protected override bool ProcessDialogKey(Keys keyData) { return EnterKey.MoveNext(this, EnterMoveNextControl, keyData) || base.ProcessDialogKey(keyData); }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit() { Properties = new RepositoryItemComboBox(this); }
        public RepositoryItemComboBox Properties { get; private set; }
        public bool EnterMoveNextControl { get; set; }
        protected override bool ProcessDialogKey(Keys keyData) { return EnterKey.MoveNext(this, EnterMoveNextControl, keyData) || base.ProcessDialogKey(keyData); }
    }

    /// <summary>A panel of radio buttons, one per item laid out in a row; EditValue is the checked item's Value.</summary>
    public class RadioGroup : Panel
    {
        private object editValue;

        public RadioGroup()
        {
            Properties = new RepositoryItemRadioGroup(this);
            Properties.Items.Changed = RebuildButtons;
        }

        public RepositoryItemRadioGroup Properties { get; private set; }
        public bool EnterMoveNextControl { get; set; }

        public object EditValue
        {
            get { return editValue; }
            set
            {
                editValue = value;
                foreach (RadioButton button in Controls)
                    button.Checked = Equals(((RadioGroupItem)button.Tag).Value, value);
            }
        }

        private void RebuildButtons()
        {
            while (Controls.Count > 0)
                Controls[0].Dispose();

            foreach (var item in Properties.Items)
            {
                var button = new RadioButton { Text = item.Description, Tag = item };
                button.CheckedChanged += (s, e) => { if (button.Checked) editValue = item.Value; };
                Controls.Add(button);
            }

            EditValue = editValue;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (Controls.Count == 0)
                return;
            int width = ClientSize.Width / Controls.Count;
            for (int i = 0; i < Controls.Count; i++)
                Controls[i].SetBounds(i * width, 0, width, ClientSize.Height);
        }

        protected override bool ProcessDialogKey(Keys keyData) { return EnterKey.MoveNext(this, EnterMoveNextControl, keyData) || base.ProcessDialogKey(keyData); }
    }

    public class PictureEdit : PictureBox
    {
        public PictureEdit() { Properties = new RepositoryItemPictureEdit(this); }
        public RepositoryItemPictureEdit Properties { get; private set; }

        /// <summary>Loads the image from a file path or URL in the background; failures are ignored.</summary>
        public new void LoadAsync(string url)
        {
            var context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                try
                {
                    byte[] data;
                    if (File.Exists(url))
                        data = File.ReadAllBytes(url);
                    else
                        using (var client = new WebClient())
                            data = client.DownloadData(url);

                    Bitmap bitmap;
                    using (var stream = new MemoryStream(data))
                    using (var image = Image.FromStream(stream))
                        bitmap = new Bitmap(image);

                    if (context != null)
                        context.Post(_ => { if (!IsDisposed) Image = bitmap; }, null);
                    else if (IsHandleCreated)
                        BeginInvoke((Action)(() => Image = bitmap));
                }
                catch (Exception)
                {
                    // Failures are ignored: the picture stays as it is.
                }
            });
        }
    }

    /// <summary>Shows its Text in place of a bar code (no real encoding is done).</summary>
    public class BarCodeControl : Control
    {
        private BorderStyles borderStyle;

        public BarCodeControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        /// <summary>
        /// These settings are only stored in this stub, and the text is drawn whether ShowText is
        /// set or not.
        /// </summary>
        public bool AutoModule { get; set; }
        public double Module { get; set; }
        public bool ShowText { get; set; }
        public BarCodeGeneratorBase Symbology { get; set; }
        public BorderStyles BorderStyle { get { return borderStyle; } set { borderStyle = value; Invalidate(); } }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var bounds = new Rectangle(Padding.Left, Padding.Top,
                ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical);
            TextRenderer.DrawText(e.Graphics, Text, Font, bounds, ForeColor,
                TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            if (borderStyle != BorderStyles.NoBorder)
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, ForeColor, ButtonBorderStyle.Solid);
        }
    }
}
