/*
 * Keeps the application's logged-on member in step with the server through one shared instance.
 * CheckLogin, Login and Logout each end by fetching account details, and LoadUserData copies them
 * into the local user record, saves it and then stores the member; any failure on these paths
 * leaves the session logged out. MemberChanged is raised when the stored member is replaced, while
 * LoginStateChanged follows every Login or Logout attempt, successful or not. Each request blocks
 * the calling thread until the page loads or times out.
 */
using System;
using Brivono.Utils;
using System.Windows.Forms;
using Common.Logging;
using System.Reflection;

namespace Brivono.RCPlus.UI
{
    public class SessionManager
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static SessionManager instance = null;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static SessionManager Default
        {
            get
            {
                if (instance == null)
                {
                    instance = new SessionManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Null means nobody is logged on; IsLogon and LogonInformation both read this field.
        /// </summary>
        protected MemberInfo logonInformation;

        private SessionManager()
        {
        }

        public void ClearLogonInformation()
        {
            // Returns early when already cleared, so MemberChanged is not raised for a state that
            // did not change.
            if (logonInformation == null)
            {
                return;
            }
            logonInformation = null;
            if (this.MemberChanged != null)
            {
                MemberChanged(this, EventArgs.Empty);
            }
        }

        public bool CheckLogin(Uri url = null)
        {
            // Any exception, including a timeout or a RequestException for a non-success code, is
            // treated as logged out; true is returned only when LoadUserData stored a member.
            try
            {
                LoadUserData(new MemberAccountInformationRequest(url).Request());
                return logonInformation != null;
            }
            catch (Exception)
            {
                UpdateLogonData(null);
                return false;
            }
        }

        public bool GoHome(Uri url)
        {
            return (new GoHomeRequest(url)).Request();
        }

        private void UpdateLogonData(MemberInfo logonInfo)
        {
            // Assigning the value already held does nothing, so repeated null updates raise no
            // MemberChanged.
            if (logonInformation == logonInfo)
            {
                return;
            }
            logonInformation = logonInfo;
            if (this.MemberChanged != null)
            {
                MemberChanged(this, EventArgs.Empty);
            }
        }

        public void LoadUserData(MemberInfo member)
        {
            if (member == null)
            {
                UpdateLogonData(null);
                return;
            }

            try
            {
                var user = LocalUserManager.Default.CurrentUser;

                // The local record is switched when none is loaded or it belongs to a different
                // user id, and CurrentUser is then read again to pick up the loaded one.
                if (user == null || user.UserId != member.UserId)
                {
                    LocalUserManager.Default.LoadUserData(member.UserId);
                }

                user = LocalUserManager.Default.CurrentUser;

                user.UserName = member.UserName;
                user.DisplayName = member.DisplayName;
                user.IsDisabled = member.IsDisabled;
                user.GroupId = member.GroupId;
                user.GroupName = member.GroupName;
                user.ModelId = member.ModelId;
                user.ModelName = member.ModelName;
                user.DateRegistered = member.DateRegistered;
                user.DateLastLogon = member.DateLastLogon;
                user.IpRegistered = member.IpRegistered;
                user.IpLastLogon = member.IpLastLogon;
                user.IsVIP = member.IsVIP;
                user.DateExpiration = member.DateExpiration;
                user.AmountRMB = member.AmountRMB;
                user.AmountUSD = member.AmountUSD;
                user.AmountEUR = member.AmountEUR;
                user.Points = member.Points;
                user.Email = member.Email;

                // The local record is saved and its change announced before the session itself is
                // updated, so local listeners see the new data before MemberChanged.
                LocalUserManager.Default.SaveUserData();
                LocalUserManager.Default.FireChanged();

                UpdateLogonData(member);
            }
            catch (Exception)
            {
                // A failure while loading or saving the local record logs the session out even
                // though the server returned member data.
                UpdateLogonData(null);
            }
        }

        public void Login()
        {
            try
            {
                // The "From" value chooses the login request. Any value other than "fenvador",
                // case ignored, uses the standard one.
                if (string.Equals(LoginFormData.Default.From, "fenvador", StringComparison.OrdinalIgnoreCase))
                {
                    MemberLoginFenvaDorRequest request = new MemberLoginFenvaDorRequest();
                    request.Request(
                        LoginFormData.Default.Username,
                        LoginFormData.Default.Password,
                        LoginFormData.Default.Code,
                        LoginFormData.Default.RememberPassword);
                }
                else
                {
                    MemberLoginRequest request = new MemberLoginRequest();
                    request.Request(
                        LoginFormData.Default.Username,
                        LoginFormData.Default.Password,
                        LoginFormData.Default.Code,
                        LoginFormData.Default.RememberPassword);
                }

                // The login request's own result is not used; logon is confirmed by fetching the
                // account details afterwards.
                LoadUserData(new MemberAccountInformationRequest().Request());
                return;
            }
            catch (Exception ex)
            {
                // State is cleared and the exception rethrown; the finally block raises
                // LoginStateChanged before it reaches the caller.
                UpdateLogonData(null);
                throw ex;
            }
            finally
            {
                if (this.LoginStateChanged != null)
                {
                    this.LoginStateChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler LoginStateChanged;

        public MemberInfo LogonInformation
        {
            get
            {
                return logonInformation;
            }
        }

        public bool IsLogon
        {
            get
            {
                return logonInformation != null;
            }
        }

        public void Logout()
        {
            try
            {
                (new MemberLogoutRequest()).Request();

                // If the server still returns account details after logging out, that member is
                // loaded again and stays logged on.
                LoadUserData(new MemberAccountInformationRequest().Request());
                return;
            }
            catch (Exception)
            {
                // Logout never throws: any failure simply clears the stored member.
                UpdateLogonData(null);
                return;
            }
            finally
            {
                if (this.LoginStateChanged != null)
                {
                    this.LoginStateChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler MemberChanged;
    }
}
