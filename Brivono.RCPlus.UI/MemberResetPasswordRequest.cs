/*
 * Sends an email and code to the reset-password URL and maps the reply to either a normal return
 * or an exception. The page is parsed as a CustomResponse first and as a PhpcmsResponse if that
 * throws. A CustomResponse must carry SUCCESS, while a PhpcmsResponse is judged by its message
 * text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;

namespace Brivono.RCPlus.UI
{
    //-----------------------------------------------------------------------
    public class MemberResetPasswordRequest : BrowserRequest
    {
        //-------------------------------------------------------------------
        public MemberResetPasswordRequest()
        {
        }

        //-------------------------------------------------------------------
        private object ProcessHtml(WebBrowser browser)
        {
            // If PhpcmsResponse.Parse also throws, that exception leaves ProcessHtml.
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
        public byte[] Request(string email, string code)
        {
            Dictionary<string, string> dicPostData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            dicPostData.Add("email", email);
            dicPostData.Add("code", code);
            dicPostData.Add("dosubmit", "Submit");

            var result = base.Request(ProcessHtml, WebsiteUrls.Default.ApiUrl_MemberResetPassword, dicPostData, PostlHeaders);
            if (result == null)
            {
                throw new Exception("Response error. Please retry later.");
            }

            if (result is CustomResponse)
            {
                CustomResponse response = result as CustomResponse;
                if (response.Code != ResponseCode.SUCCESS)
                {
                    throw new RequestException(response.Code, response.Message, response.RedirectUri);
                }
            }
            else if (result is PhpcmsResponse)
            {
                PhpcmsResponse response = result as PhpcmsResponse;
                // Either success phrase anywhere in the message counts as success.
                if (response.Message.Contains("操作成功") || response.Message.Contains("The operation completed successfully"))
                {
                    return null;
                }
                else if (response.Message == "Incorrect")
                {
                    // Only a message exactly equal to "Incorrect" is reported as a wrong auth
                    // code; any other text gives the generic error.
                    throw new Exception("Auth code is incorrect.");
                }
                else
                {
                    throw new Exception("Response error. Please retry later.");
                }
            }

            // Also reached for a successful CustomResponse; the method always returns null when it
            // does not throw.
            return null;



        }
    } 
}
