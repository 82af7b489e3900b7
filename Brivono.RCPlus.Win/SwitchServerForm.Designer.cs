namespace Brivono.RCPlus.Win
{
    partial class SwitchServerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SwitchServerForm));
            this.btnSwitchTo = new DevExpress.XtraEditors.SimpleButton();
            this.btnStayHere = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.SuspendLayout();
            // 
            // btnSwitchTo
            // 
            resources.ApplyResources(this.btnSwitchTo, "btnSwitchTo");
            this.btnSwitchTo.AllowFocus = false;
            this.btnSwitchTo.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnSwitchTo.Appearance.Font")));
            this.btnSwitchTo.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnSwitchTo.Appearance.FontSizeDelta")));
            this.btnSwitchTo.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnSwitchTo.Appearance.FontStyleDelta")));
            this.btnSwitchTo.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnSwitchTo.Appearance.GradientMode")));
            this.btnSwitchTo.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnSwitchTo.Appearance.Image")));
            this.btnSwitchTo.Appearance.Options.UseFont = true;
            this.btnSwitchTo.Name = "btnSwitchTo";
            this.btnSwitchTo.Tag = "zh-CN";
            // 
            // btnStayHere
            // 
            resources.ApplyResources(this.btnStayHere, "btnStayHere");
            this.btnStayHere.AllowFocus = false;
            this.btnStayHere.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnStayHere.Appearance.Font")));
            this.btnStayHere.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnStayHere.Appearance.FontSizeDelta")));
            this.btnStayHere.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnStayHere.Appearance.FontStyleDelta")));
            this.btnStayHere.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnStayHere.Appearance.GradientMode")));
            this.btnStayHere.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnStayHere.Appearance.Image")));
            this.btnStayHere.Appearance.Options.UseFont = true;
            this.btnStayHere.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnStayHere.Name = "btnStayHere";
            this.btnStayHere.Tag = "en-US";
            // 
            // labelControl1
            // 
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Appearance.DisabledImage = ((System.Drawing.Image)(resources.GetObject("labelControl1.Appearance.DisabledImage")));
            this.labelControl1.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("labelControl1.Appearance.Font")));
            this.labelControl1.Appearance.FontSizeDelta = ((int)(resources.GetObject("labelControl1.Appearance.FontSizeDelta")));
            this.labelControl1.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("labelControl1.Appearance.FontStyleDelta")));
            this.labelControl1.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("labelControl1.Appearance.GradientMode")));
            this.labelControl1.Appearance.HoverImage = ((System.Drawing.Image)(resources.GetObject("labelControl1.Appearance.HoverImage")));
            this.labelControl1.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("labelControl1.Appearance.Image")));
            this.labelControl1.Appearance.PressedImage = ((System.Drawing.Image)(resources.GetObject("labelControl1.Appearance.PressedImage")));
            this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.labelControl1.Name = "labelControl1";
            // 
            // SwitchServerForm
            // 
            this.AcceptButton = this.btnSwitchTo;
            resources.ApplyResources(this, "$this");
            this.Appearance.FontSizeDelta = ((int)(resources.GetObject("SwitchServerForm.Appearance.FontSizeDelta")));
            this.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("SwitchServerForm.Appearance.FontStyleDelta")));
            this.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("SwitchServerForm.Appearance.GradientMode")));
            this.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("SwitchServerForm.Appearance.Image")));
            this.Appearance.Options.UseFont = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnStayHere;
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.btnStayHere);
            this.Controls.Add(this.btnSwitchTo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SwitchServerForm";
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.SimpleButton btnSwitchTo;
        private DevExpress.XtraEditors.SimpleButton btnStayHere;
        private DevExpress.XtraEditors.LabelControl labelControl1;
    }
}
