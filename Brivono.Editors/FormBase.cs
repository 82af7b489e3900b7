using System.Drawing;

namespace Brivono.Editors
{
    /// <summary>
    /// Base of the program's dialog windows.
    /// </summary>
    public class FormBase : DevExpress.XtraEditors.XtraForm
    {
        public FormBase()
        {
        }

        /// <summary>
        /// Sets the caption and, when one is given, the window icon.
        /// </summary>
        public FormBase(string title, Icon icon)
        {
            this.Text = title;
            if (icon != null)
            {
                this.Icon = icon;
            }
        }
    }
}
