/*
 * Handles member-session calls from the page. Initialize injects a member-information script into
 * the "rcx" element and invokes rcx_updateMemberInfo, and the page answers through setMemberInfo
 * or setNotLogin. Both answers update SessionManager and set CheckLogin, whose first change to
 * true raises CheckLoginFinished, so listeners learn that the login check has finished whatever
 * its outcome.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Common.Logging;

namespace Brivono.RCPlus.UI.WebUI
{
    //-----------------------------------------------------------------------
    [System.Runtime.InteropServices.ComVisible(true)]
	[System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand,Name="FullTrust")]
    public class WebForm
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        //-------------------------------------------------------------------
        protected readonly WebBrowser browser;
        protected string path;
        //-------------------------------------------------------------------
        public WebForm(WebBrowser browser)
        {
            this.browser = browser;
        }

		//-------------------------------------------------------------------
		public virtual void Initialize()
		{
            HtmlDocument document = browser.Document;
			// Pages without an element with id "rcx" get no script and no update call.
			HtmlElement container = document.GetElementById("rcx");
			if (container == null)
			{
				return;
			}

			HtmlElement script = document.CreateElement("script");
			script.SetAttribute("type", "text/javascript");
			// The src is site-relative, so it loads from the host of the current page.
			script.SetAttribute("src", "/index.php?m=member&c=index&a=information");
			script.SetAttribute("charset", "utf-8");
			container.AppendChild(script);

            // Calls the page's rcx_updateMemberInfo function right after the script tag is
            // appended.
            document.InvokeScript("rcx_updateMemberInfo");
		}

        #region javascript event
        //-------------------------------------------------------------------
        private volatile bool checkLogin = false;

        //-------------------------------------------------------------------
        public event EventHandler CheckLoginFinished;

        //-------------------------------------------------------------------
        public bool CheckLogin
        {
            get { return checkLogin; }

            private set
            {
                // Setting the same value again raises nothing, so CheckLoginFinished fires once,
                // on the change from false to true, and later reports are silent.
                if (checkLogin == value)
                {
                    return;
                }

                checkLogin = value;
                OnCheckLoginFinished(EventArgs.Empty);
            }
        }

        //-------------------------------------------------------------------
        protected virtual void OnCheckLoginFinished(EventArgs e)
        {
            if (CheckLoginFinished != null) CheckLoginFinished(this, e);
        }

        //-------------------------------------------------------------------
        public void setNotLogin()
        {
            // Logon data is cleared before the flag is set, so listeners already see the
            // logged-out state.
            SessionManager.Default.ClearLogonInformation();
            CheckLogin = true;
        }

		//-------------------------------------------------------------------
        public void setMemberInfo(string userid, string username, string nickname, string groupid, string groupname, string modelid, string modelname, string regdate, string lastdate, string regip, string lastip, string vip, string overduedate, string amount_rmb, string amount_usd, string amount_eur, string point, string email)
		{
			try
            {
                // An empty userid means no member is logged in, and the session is cleared as in
                // setNotLogin.
                if (string.IsNullOrEmpty(userid))
                {
                    SessionManager.Default.ClearLogonInformation();
                    return;
                }

                try
                {
                    // The integer fields are parsed with the current culture, while the three
                    // amounts use the invariant culture so "1.5" parses with a dot; vip counts
                    // only when it is exactly "1".
                    SessionManager.Default.LoadUserData(new MemberInfo(long.Parse(userid), username, nickname, false, int.Parse(groupid), groupname, int.Parse(modelid), modelname, regdate, lastdate, regip, lastip, vip == "1", overduedate, float.Parse(amount_rmb, System.Globalization.CultureInfo.InvariantCulture), float.Parse(amount_usd, System.Globalization.CultureInfo.InvariantCulture), float.Parse(amount_eur, System.Globalization.CultureInfo.InvariantCulture), int.Parse(point), email));
                }
                catch (Exception ex)
                {
                    // Any parse or load failure is logged and treated as logged out instead of
                    // being passed back to the page.
                    log.Error("Failed to load user data.", ex);
                    SessionManager.Default.ClearLogonInformation();
                }   
            }
            finally
            {
                // The finally block makes every path, including the early return, end the check.
                CheckLogin = true;
            }
		}

        //-------------------------------------------------------------------
        public void login()
        {
            RCPlusSubject.MainForm.Login();
        }

        #endregion
    }
}
