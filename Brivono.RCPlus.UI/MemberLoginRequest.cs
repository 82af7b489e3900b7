/*
 * Logs a member in through the standard login URL using the same form as the FenvaDor login:
 * username, password, code and, optionally, cookietime. The reply must parse as a CustomResponse
 * carrying SUCCESS; otherwise an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;

namespace Brivono.RCPlus.UI
{
    //-----------------------------------------------------------------------
    public class MemberLoginRequest : BrowserRequest
    {

        //-------------------------------------------------------------------
        public MemberLoginRequest()
        {
        }

        //-------------------------------------------------------------------
        private object ProcessHtml(WebBrowser browser)
        {
            return CustomResponse.Parse(browser);
        }

        //-------------------------------------------------------------------
        public byte[] Request(string userName, string password, string code, bool rememberPassword)
        {
            Dictionary<string, string> dicPostData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            dicPostData.Add("username", userName);
            dicPostData.Add("password", password);
            dicPostData.Add("code", code);
            if (rememberPassword)
            {
                // Omitted entirely when rememberPassword is false.
                dicPostData.Add("cookietime", "2592000");
            }

            // dosubmit is always posted, with an empty value.
            dicPostData.Add("dosubmit", "");


            // A null from the as-cast, whether there was no reply or one of another type, throws
            // "Login failed.".
            var response = base.Request(ProcessHtml, WebsiteUrls.Default.ApiUrl_MemberLogin, dicPostData, PostlHeaders) as CustomResponse;
            if (response == null)
            {
                throw new Exception("Login failed.");
            }

            if (response.Code != ResponseCode.SUCCESS)
            {
                throw new RequestException(response.Code, response.Message, response.RedirectUri);
            }

            // Returns null on success; failures surface only as exceptions.
            return null;
        }
    }
}
