/*
 * Logs the member out by requesting the logout URL with no form data and checking that the reply
 * parses as a CustomResponse with SUCCESS.
 */
using System;
using System.Windows.Forms;
using System.Web;

namespace Brivono.RCPlus.UI
{
    //-----------------------------------------------------------------------
    public class MemberLogoutRequest : BrowserRequest
    {

        //-------------------------------------------------------------------
        public MemberLogoutRequest()
        {
        }

        //-------------------------------------------------------------------
        private object ProcessHtml(WebBrowser browser)
        {
            return CustomResponse.Parse(browser);
        }

        //-------------------------------------------------------------------
        public byte[] Request()
        {
            var response = base.Request(ProcessHtml, WebsiteUrls.Default.ApiUrl_MemberLogout, null, PostlHeaders) as CustomResponse;
            if (response == null)
            {
                // Reached when the reply is missing or is not a CustomResponse; the message text
                // reads as a login failure.
                throw new Exception("Login Failed.");
            }

            if (response.Code != ResponseCode.SUCCESS)
            {
                throw new RequestException(response.Code, response.Message, response.RedirectUri);
            }

            // Always null; a call that finishes without an exception means the logout was
            // accepted.
            return null;
        }
    } 
}
