using System;
using System.Collections.Generic;

namespace Brivono.RCPlus
{
    /// <summary>
    /// The website addresses the member requests and pages use. They start from the defaults
    /// below (relative to a placeholder host) and are replaced by LoadFrom with the addresses of
    /// the selected server's website document.
    /// </summary>
    public class WebsiteUrls
    {
        public const string DefaultBaseUrl = "http://www.example/";

        /// <summary>
        /// Url name (as in the website document) → default address relative to the base. The
        /// Check*Url entries are templates; {0} is the escaped value.
        /// </summary>
        private static readonly Dictionary<string, string> defaultUrls = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "WebsiteHome", "/" },
            { "ApiUrl_MemberLogin", "index.php?m=member&c=index&a=login" },
            { "ApiUrl_MemberFenvaDorLogin", "index.php?m=member&c=index&a=fenvador_login" },
            { "ApiUrl_MemberLogout", "index.php?m=member&c=index&a=logout" },
            { "ApiUrl_MemberAccount", "index.php?m=member&c=index&a=account" },
            { "ApiUrl_MemberRegister", "index.php?m=member&c=index&a=register" },
            { "ApiUrl_MemberResetPassword", "index.php?m=member&c=index&a=public_forget_password" },
            { "ApiUrl_MemberChangePassword", "index.php?m=member&c=index&a=account_manage_password" },
            { "ApiUrl_LicenseGet", "index.php?m=license&c=index&a=get" },
            { "ApiUrl_PayReourceGet", "index.php?m=pay&c=spend&a=resources" },
            { "CheckUserNameUrl", "index.php?m=member&c=index&a=public_checkname_ajax&username={0}" },
            { "CheckEmailUrl", "index.php?m=member&c=index&a=public_checkemail_ajax&email={0}" },
            { "CheckNickNameUrl", "index.php?m=member&c=index&a=public_checknickname_ajax&nickname={0}" },
        };

        // Declared after defaultUrls, which the constructor copies.
        private static readonly WebsiteUrls instance = new WebsiteUrls();

        public static WebsiteUrls Default
        {
            get { return instance; }
        }

        private Uri baseUrl = new Uri(DefaultBaseUrl);
        private Dictionary<string, string> urls = new Dictionary<string, string>(defaultUrls, StringComparer.OrdinalIgnoreCase);

        private WebsiteUrls()
        {
        }

        /// <summary>
        /// Raised after LoadFrom, on the caller's thread.
        /// </summary>
        public event EventHandler SettingsLoaded;

        public Uri WebsiteHome { get { return GetUrl("WebsiteHome", null); } }
        public Uri ApiUrl_MemberLogin { get { return GetUrl("ApiUrl_MemberLogin", null); } }
        public Uri ApiUrl_MemberFenvaDorLogin { get { return GetUrl("ApiUrl_MemberFenvaDorLogin", null); } }
        public Uri ApiUrl_MemberLogout { get { return GetUrl("ApiUrl_MemberLogout", null); } }
        public Uri ApiUrl_MemberAccount { get { return GetUrl("ApiUrl_MemberAccount", null); } }
        public Uri ApiUrl_MemberRegister { get { return GetUrl("ApiUrl_MemberRegister", null); } }
        public Uri ApiUrl_MemberResetPassword { get { return GetUrl("ApiUrl_MemberResetPassword", null); } }
        public Uri ApiUrl_MemberChangePassword { get { return GetUrl("ApiUrl_MemberChangePassword", null); } }
        public Uri ApiUrl_LicenseGet { get { return GetUrl("ApiUrl_LicenseGet", null); } }
        public Uri ApiUrl_PayReourceGet { get { return GetUrl("ApiUrl_PayReourceGet", null); } }

        public Uri GetCheckUserNameUrl(string userName)
        {
            return GetUrl("CheckUserNameUrl", userName);
        }

        public Uri GetCheckEmailUrl(string email)
        {
            return GetUrl("CheckEmailUrl", email);
        }

        public Uri GetCheckNickNameUrl(string nickname)
        {
            return GetUrl("CheckNickNameUrl", nickname);
        }

        private Uri GetUrl(string name, string value)
        {
            var address = urls[name];
            if (value != null)
            {
                address = address.Replace("{0}", Uri.EscapeDataString(value));
            }
            return new Uri(baseUrl, address);
        }

        /// <summary>
        /// Takes the document's base and the addresses it lists; names it does not list keep
        /// their default address, relative to the new base.
        /// </summary>
        public void LoadFrom(WebsiteXmlDocument document)
        {
            var newUrls = new Dictionary<string, string>(defaultUrls, StringComparer.OrdinalIgnoreCase);
            foreach (var pair in document.Urls)
            {
                if (newUrls.ContainsKey(pair.Key))
                {
                    newUrls[pair.Key] = pair.Value;
                }
            }
            baseUrl = document.BaseUrl;
            urls = newUrls;

            if (SettingsLoaded != null)
            {
                SettingsLoaded(this, EventArgs.Empty);
            }
        }
    }
}
