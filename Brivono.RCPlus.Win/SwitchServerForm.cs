/*
 * Asks the user whether to move to another server for a given website. On confirmation it stores
 * the server endpoint and reloads the website URLs from the supplied document. The designer texts
 * are format strings filled with the website name at construction. The stay button closes the
 * dialog with Cancel, while the switch button sets OK only after saving succeeds.
 */
using System;
using System.Net;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Brivono.RCPlus.Win
{
    public partial class SwitchServerForm : XtraForm
    {
        private readonly DnsEndPoint endPoint;
        private readonly WebsiteXmlDocument document;
        private readonly Website website;
        private readonly string websiteXmlString;

        /// <summary>
        /// document must not be null, because its Website is read before the form is built.
        /// </summary>
        public SwitchServerForm(DnsEndPoint endPoint, WebsiteXmlDocument document)
        {
            this.endPoint = endPoint;
            this.document = document;
            this.website = this.document.Website;
            InitializeComponent();
            // The title, label and switch button texts from resources are each formatted with the
            // website name as the single argument.
            this.Text = string.Format(this.Text, this.website.Name);
            labelControl1.Text = string.Format(labelControl1.Text, this.website.Name);
            btnSwitchTo.Text = string.Format(btnSwitchTo.Text, this.website.Name);

            btnSwitchTo.Click += btnSwitchTo_Click;
        }

        void btnSwitchTo_Click(object sender, EventArgs e)
        {
            // The endpoint is saved before the URLs are loaded. On any exception a message box is
            // shown and DialogResult stays unset, so the dialog stays open for another try.
            try
            {
                GlobalSettings.Default.ServerEndPoint = this.endPoint;
                GlobalSettings.Default.SaveAppSetting();
                WebsiteUrls.Default.LoadFrom(this.document);
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(this, "Failed to save app settings.\r\n\r\nERROR: " + ex.Message, "Failed");
            }
        }
    }
}
