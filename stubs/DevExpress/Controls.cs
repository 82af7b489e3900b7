// Stand-in for DevExpress written for this project: the DevExpress.XtraEditors.Controls
// enums and helper types, and the editors' Properties objects, on plain WinForms.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum PictureSizeMode { Clip, Stretch, Zoom, Squeeze }
    public enum BorderStyles { Default, NoBorder, Simple, Flat }
    public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, OK, Plus, Minus, Ellipsis, Delete, Combo, DropDown, Search, Clear }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public ButtonPredefines Kind { get; set; }
    }

    public class EditorButtonCollection : Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons) { foreach (var b in buttons) Add(b); }
    }

    public class RadioGroupItem
    {
        public RadioGroupItem(object value, string description) { Value = value; Description = description; }
        public object Value { get; set; }
        public string Description { get; set; }
    }

    public class RadioGroupItemCollection : Collection<RadioGroupItem>
    {
        internal Action Changed;

        public void AddRange(RadioGroupItem[] items) { foreach (var i in items) Items.Add(i); OnChanged(); }
        protected override void InsertItem(int index, RadioGroupItem item) { base.InsertItem(index, item); OnChanged(); }
        protected override void SetItem(int index, RadioGroupItem item) { base.SetItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }
        private void OnChanged() { if (Changed != null) Changed(); }
    }

    public class MaskProperties
    {
        /// <summary>
        /// EditMask is only stored in this stub and no mask limits the input, unlike DevExpress,
        /// which applies the mask.
        /// </summary>
        public string EditMask { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an editor (its Properties object), applied to the owner control.</summary>
    public class RepositoryItem : ISupportInitialize
    {
        private bool readOnly, allowFocused = true;

        public RepositoryItem(Control owner) { Owner = owner; }

        protected Control Owner { get; private set; }

        public bool ReadOnly
        {
            get { return readOnly; }
            // For controls other than text boxes and up-down boxes, this stub disables the
            // control. In DevExpress, a read-only editor stays enabled.
            set
            {
                readOnly = value;
                if (Owner is TextBoxBase) ((TextBoxBase)Owner).ReadOnly = value;
                else if (Owner is UpDownBase) ((UpDownBase)Owner).ReadOnly = value;
                else Owner.Enabled = !value;
            }
        }

        public bool AllowFocused { get { return allowFocused; } set { allowFocused = value; Owner.TabStop = value; } }

        /// <summary>
        /// BeginInit and EndInit do nothing in this stub, whereas DevExpress uses them to hold back
        /// updates while initializing.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        public RepositoryItemTextEdit(Control owner) : base(owner) { Mask = new MaskProperties(); }
        public MaskProperties Mask { get; private set; }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public RepositoryItemButtonEdit(Control owner) : base(owner) { Buttons = new EditorButtonCollection(); }
        public EditorButtonCollection Buttons { get; private set; }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        public RepositoryItemSpinEdit(Control owner) : base(owner) { IsFloatValue = true; }
        public bool IsFloatValue { get; set; }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        private TextEditStyles textEditStyle;

        public RepositoryItemComboBox(ComboBox owner) : base(owner) { }

        public ComboBox.ObjectCollection Items { get { return ((ComboBox)Owner).Items; } }

        public TextEditStyles TextEditStyle
        {
            get { return textEditStyle; }
            set
            {
                textEditStyle = value;
                ((ComboBox)Owner).DropDownStyle = value == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            }
        }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        public RepositoryItemRadioGroup(Control owner) : base(owner) { Items = new RadioGroupItemCollection(); }
        public RadioGroupItemCollection Items { get; private set; }
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        private PictureSizeMode sizeMode;

        public RepositoryItemPictureEdit(PictureBox owner) : base(owner) { }

        public PictureSizeMode SizeMode
        {
            get { return sizeMode; }
            // Squeeze maps to Zoom here, so small images are enlarged. DevExpress's Squeeze keeps
            // an image that fits at its own size.
            set
            {
                sizeMode = value;
                ((PictureBox)Owner).SizeMode = value == PictureSizeMode.Clip ? PictureBoxSizeMode.Normal
                    : value == PictureSizeMode.Stretch ? PictureBoxSizeMode.StretchImage : PictureBoxSizeMode.Zoom;
            }
        }
    }

    public class RepositoryItemProgressBar : RepositoryItem
    {
        public RepositoryItemProgressBar(ProgressBar owner) : base(owner) { }
        public int Minimum { get { return ((ProgressBar)Owner).Minimum; } set { ((ProgressBar)Owner).Minimum = value; } }
        public int Maximum { get { return ((ProgressBar)Owner).Maximum; } set { ((ProgressBar)Owner).Maximum = value; } }
    }
}
