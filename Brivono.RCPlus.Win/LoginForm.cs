/*
 * Collects a user name, password and remember choice and writes them into the shared
 * LoginFormData.Default. It then calls SessionManager.Default.Login with no arguments. If Login
 * returns, the dialog closes with DialogResult.OK. If it throws, the message is shown and the
 * dialog stays open with the entries kept, so the user can try again.
 */
using System;
using System.Windows.Forms;
using Brivono.RCPlus.UI;
using DevExpress.XtraEditors;

namespace Brivono.RCPlus.Win
{
    /// <summary>
    /// Asks for the member's name and password, fills LoginFormData and signs in.
    /// </summary>
    public class LoginForm : XtraForm
    {
        private readonly TextEdit txtUsername = new TextEdit();
        private readonly TextEdit txtPassword = new TextEdit();
        private readonly CheckBox chkRemember = new CheckBox { Text = "Remember password", AutoSize = true };
        private readonly SimpleButton btnLogin = new SimpleButton { Text = SR.Login };

        public LoginForm()
        {
            this.Text = SR.Login;
            this.ClientSize = new System.Drawing.Size(300, 150);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            // Masks the typed password with the system password character.
            this.txtPassword.UseSystemPasswordChar = true;
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            layout.Controls.Add(new Label { Text = "User name", AutoSize = true }, 0, 0);
            layout.Controls.Add(this.txtUsername, 1, 0);
            layout.Controls.Add(new Label { Text = "Password", AutoSize = true }, 0, 1);
            layout.Controls.Add(this.txtPassword, 1, 1);
            layout.Controls.Add(this.chkRemember, 1, 2);
            layout.Controls.Add(this.btnLogin, 1, 3);
            this.Controls.Add(layout);
            // Pressing Enter in either box presses the login button.
            this.AcceptButton = this.btnLogin;
            this.btnLogin.Click += BtnLogin_Click;
        }

        private void BtnLogin_Click(object sender, EventArgs e)
        {
            // Every field is reassigned on each attempt, so no value left from an earlier attempt
            // or another caller is carried into this login.
            var data = LoginFormData.Default;
            data.From = null;
            data.Username = this.txtUsername.Text;
            data.Password = this.txtPassword.Text;
            data.Code = string.Empty;
            data.RememberPassword = this.chkRemember.Checked;
            try
            {
                SessionManager.Default.Login();
                // Setting DialogResult closes a form shown with ShowDialog; this is reached only
                // when Login returned without throwing.
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(this, ex.Message, SR.Member_LoginFailed);
            }
        }
    }
}
