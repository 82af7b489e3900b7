/*
 * Fetches the signed-in member's account details and turns the response's data element into a
 * MemberInfo; a non-success code becomes a RequestException carrying the server's code, message
 * and redirect, and a missing data element gives ERROR_BAD_RESPONSE.
 */
using System;
using System.Windows.Forms;
using Brivono.Utils;
using System.Reflection;
using System.Xml;

namespace Brivono.RCPlus.UI
{
    public class MemberAccountInformationRequest : BrowserRequest
    {
        private readonly Uri url;

        public MemberAccountInformationRequest(Uri url = null)
            : base()
        {
            // Without a URL, the default member account API address from WebsiteUrls is used.
            if (url == null)
            {
                this.url = WebsiteUrls.Default.ApiUrl_MemberAccount;
            }
            else
            {
                this.url = url;
            }
        }

        private object ProcessHtml(WebBrowser browser)
        {
            return CustomResponse.Parse(browser);
        }

        public MemberInfo Request()
        {
            // No form data is sent, so this navigates without a post body.
            CustomResponse response = Request(ProcessHtml, url, null, BrowserRequest.PostlHeaders) as CustomResponse;

            if (response.Code != ResponseCode.ERROR_SUCCESS)
            {
                throw new RequestException(response.Code, response.Message, response.RedirectUri);
            }

            XmlElement elemData = response.DataElement;

            if (elemData == null)
            {
                throw new RequestException(ResponseCode.ERROR_BAD_RESPONSE, "Bad response.");
            }

            return MemberInfo.FromXml(elemData);

        }
    }
}
