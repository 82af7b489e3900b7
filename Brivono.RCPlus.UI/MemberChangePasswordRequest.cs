/*
 * Posts a member's change-password form and turns the reply into either a normal return or an
 * exception. ProcessHtml is handed to base.Request as the parser for the loaded page. It yields a
 * CustomResponse or, when that parse throws, a PhpcmsResponse, and Request then checks whichever
 * one came back. The three check methods load a check URL through GetHtml and accept only a body
 * of exactly "1".
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;

namespace Brivono.RCPlus.UI
{
    //-----------------------------------------------------------------------
    public class MemberChangePasswordRequest : BrowserRequest
    {
        //-------------------------------------------------------------------
        public MemberChangePasswordRequest()
        {
        }

        //-------------------------------------------------------------------
        private object ProcessHtml(WebBrowser browser)
        {
            // CustomResponse is tried first and any exception from it falls back to
            // PhpcmsResponse, so only a PhpcmsResponse parse failure leaves ProcessHtml.
            try
            {
                return CustomResponse.Parse(browser);
            }
            catch (Exception)
            {
                return PhpcmsResponse.Parse(browser);
            }
        }

        //-------------------------------------------------------------------
        public byte[] Request(string email, string password, string newPassword)
        {
            // Keys are compared ignoring case, so adding two field names that differ only in case
            // would throw on Add.
            Dictionary<string, string> dicPostData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            dicPostData.Add("info[email]", email);
            dicPostData.Add("info[password]", password);
            dicPostData.Add("info[newpassword]", newPassword);
            // The confirmation field always repeats newPassword, so the two values can never
            // disagree here.
            dicPostData.Add("info[renewpassword]", newPassword);
            dicPostData.Add("dosubmit", "Submit");

            object response = base.Request(ProcessHtml, WebsiteUrls.Default.ApiUrl_MemberChangePassword, dicPostData, PostlHeaders);
            // A null result is reported as a generic retry error.
            if (response == null)
            {
                throw new Exception("Response error. Please retry later.");
            }

            if (response is CustomResponse)
            {
                CustomResponse customResponse = response as CustomResponse;
                if (customResponse.Code != ResponseCode.SUCCESS)
                {
                    throw new RequestException(customResponse.Code, customResponse.Message, customResponse.RedirectUri);
                }
            }
            else if (response is PhpcmsResponse)
            {
                PhpcmsResponse phpcmsResponse = response as PhpcmsResponse;
                // This reply carries only text, so success is recognised by either success phrase
                // anywhere in Message, and any other text becomes a generic error.
                if (phpcmsResponse.Message.Contains("操作成功") || phpcmsResponse.Message.Contains("The operation completed successfully"))
                {
                    return null;
                }
                else
                {
                    throw new Exception("Response error. Please retry later.");
                }
            }

            // Success is signalled by returning without an exception; the value is always null,
            // including when the result is neither response type.
            return null;

        }

        //-------------------------------------------------------------------
        private object GetHtml(WebBrowser browser)
        {
            return browser.DocumentText;
        }

        //-------------------------------------------------------------------
        public bool UserNameIsValid(string userName)
        {
            string result = base.Request(GetHtml, WebsiteUrls.Default.GetCheckUserNameUrl(userName), null, PostlHeaders) as string;
            // Any body other than exactly "1" means invalid, including null when the result is not
            // a string.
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
