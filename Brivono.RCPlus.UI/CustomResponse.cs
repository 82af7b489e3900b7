/*
 * Turns the page text a WebBrowser has loaded into a CustomResponse holding a ResponseCode,
 * message, redirect URI and the raw data element, and serves as the result callback for
 * BrowserRequest subclasses. Parse throws for missing text, for an HTML page, and for XML without
 * a response root or code element; message, redirect_uri and data are optional.
 */
using System;
using Brivono.Utils;
using System.Xml;
using System.Windows.Forms;

namespace Brivono.RCPlus.UI
{
    public class CustomResponse
    {
        public ResponseCode Code { get; set; }
        public string Message { get; set; }
        public string RedirectUri { get; set; }
        public XmlElement DataElement { get; set; }

        public CustomResponse(ResponseCode code, string message, string redirectUri, XmlElement elemData)
        {
            Code = code;
            Message = message;
            RedirectUri = redirectUri;
            DataElement = elemData;
        }

        /// <summary>
        /// Parse XML data, and return data element.</summary>
        public static CustomResponse Parse(WebBrowser browser)
        {
            string responseText = browser.DocumentText;

            if (responseText == null)
            {
                throw new Exception("Request Failed.");
            }

            // A page starting with an HTML doctype, compared case-insensitively, is reported as
            // needing login instead of being parsed as XML.
            if (responseText.StartsWith("<!DOCTYPE html", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Require Login.");
            }

            XmlDocument xmlDoc = new XmlDocument();
            // Malformed text makes LoadXml throw an XmlException, which propagates out of Parse.
            xmlDoc.LoadXml(responseText);

            XmlElement elemRoot = xmlDoc.DocumentElement;
            if (elemRoot.Name != "response")
            {
                throw new FormatException("Response error.");
            }

            XmlElement elemCode = elemRoot.SelectSingleNode("code") as XmlElement;
            if (elemCode == null)
            {
                throw new FormatException("Response error.");
            }

            var strCode = elemCode.InnerText;

            XmlElement elemMessage = elemRoot.SelectSingleNode("message") as XmlElement;
            var strMessage = (elemMessage == null) ? "" : elemMessage.InnerText;

            XmlElement elemRedirectUri = elemRoot.SelectSingleNode("redirect_uri") as XmlElement;
            var redirectUri = (elemRedirectUri == null) ? "" : elemRedirectUri.InnerText;

            if (!string.IsNullOrEmpty(redirectUri))
            {
                redirectUri = System.Web.HttpUtility.UrlDecode(redirectUri);
                // The decoded value is resolved against the page's own URL, so a relative path
                // such as "/login" becomes an absolute URI string.
                redirectUri = (new Uri(browser.Url, redirectUri)).ToString();
            }

            ResponseCode code;
            uint intCode;

            // A numeric code is cast directly, so a number matching no ResponseCode member is kept
            // as that raw value.
            if (UInt32.TryParse(strCode, out intCode))
            {
                code = (ResponseCode)intCode;
            }
            else
            {
                // A non-numeric code is matched by member name; an unmatched one, such as code "X"
                // with message "m", becomes ERROR_UNKNOWN with message "X m".
                if (!Enum.TryParse<ResponseCode>(strCode, out code))
                {
                    code = ResponseCode.ERROR_UNKNOWN;
                    strMessage = strCode + " " + strMessage;
                }
            }

            XmlElement elemData = elemRoot.SelectSingleNode("data") as XmlElement;

            return new CustomResponse(code, strMessage, redirectUri, elemData);
        }

    }
}
