/*
 * Registers a new member by posting the sign-up form and requiring a CustomResponse with SUCCESS.
 * It also offers the same username, email and nickname checks as the change-password request. Each
 * check loads its check URL, reads the raw DocumentText through GetHtml and accepts only a body of
 * exactly "1".
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;

namespace Brivono.RCPlus.UI
{
    //-----------------------------------------------------------------------
    public class MemberRegisterRequest : BrowserRequest
    {
        //-------------------------------------------------------------------
        public MemberRegisterRequest()
        {
        }

        //-------------------------------------------------------------------
        private object ProcessHtml(WebBrowser browser)
        {
            return CustomResponse.Parse(browser);
        }

        //-------------------------------------------------------------------
        public byte[] Request(string userName, string password, string email, string displayName)
        {
            Dictionary<string, string> dicPostData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // siteid is fixed at "1" for every registration.
            dicPostData.Add("siteid", "1"); 
            dicPostData.Add("username", userName);
            dicPostData.Add("password", password);
            // pwdconfirm repeats password, so the confirmation always matches.
            dicPostData.Add("pwdconfirm", password);
            dicPostData.Add("email", email);
            dicPostData.Add("nickname", displayName);
            // dosubmit carries the submit button's label text and protocol is posted empty; both
            // are sent on every call.
            dicPostData.Add("dosubmit", "同意注册协议，提交注册");
            dicPostData.Add("protocol", "");

            var response = base.Request(ProcessHtml, WebsiteUrls.Default.ApiUrl_MemberRegister, dicPostData, PostlHeaders) as CustomResponse;
            // A missing reply, or one of another type, ends here.
            if (response == null)
            {
                throw new Exception("Login Failed.");
            }

            if (response.Code != ResponseCode.SUCCESS)
            {
                // The server's code, message and redirect URI are passed on unchanged in the
                // RequestException.
                throw new RequestException(response.Code, response.Message, response.RedirectUri);
            }

            return null;
        }

        //-------------------------------------------------------------------
        private object GetHtml(WebBrowser browser)
        {
            // Returns the page text unparsed, so the checks compare the raw body.
            return browser.DocumentText;
        }

        //-------------------------------------------------------------------
        public bool UserNameIsValid(string userName)
        {
            string result = base.Request(GetHtml, WebsiteUrls.Default.GetCheckUserNameUrl(userName), null, PostlHeaders) as string;
            // Only "1" means valid; anything else means invalid, including surrounding whitespace
            // or a null from a non-string result.
            return result == "1";
        }

        //-------------------------------------------------------------------
        public bool EmailIsValid(string email)
        {
            string result = base.Request(GetHtml, WebsiteUrls.Default.GetCheckEmailUrl(email), null, PostlHeaders) as string;
            return result == "1";
        }

        //-------------------------------------------------------------------
        public bool DisplayNameIsValid(string nickname)
        {
            string result = base.Request(GetHtml, WebsiteUrls.Default.GetCheckNickNameUrl(nickname), null, PostlHeaders) as string;
            return result == "1";
        }
    } 
}
