/*
 * Recognises a message page by its exact layout and extracts its heading and text into a
 * PhpcmsResponse. Each mismatch returns null instead of throwing, so callers can test the result
 * to tell a message page from any other page.
 */
using System;
using Brivono.Utils;
using System.Windows.Forms;

namespace Brivono.RCPlus.UI
{
    public class PhpcmsResponse
    {
        public string Title { get; private set; }
        public string Message { get; private set; }

        public PhpcmsResponse(string title, string message)
        {
            Title = title;
            Message = message;
        }

        /// <summary>
        /// Extract title and message, from Phpcms response web page.
        /// <example>
        /// Title:   DOM Object (HtmlElement) innerText "提示信息" string
        /// Message: DOM Object (HtmlElement) innerText "验证码错误" string
        /// </example>
        /// </summary>
        public static PhpcmsResponse Parse(WebBrowser browser)
        {
            // Titles are compared exactly and case-sensitively against these three values.
            if (browser.DocumentTitle != "提示信息" &&
                browser.DocumentTitle != "Tip" &&
                browser.DocumentTitle != "Message")
            {
                return null;
            }
            var bodyElem = browser.Document.Body.FirstChild;
            // The body's first child must be a DIV whose class attribute is exactly "showMsg"; an
            // extra class name fails the match.
            if (bodyElem == null || bodyElem.TagName != "DIV" || (bodyElem.DomElement as mshtml.IHTMLElement).className != "showMsg")
            {
                return null;
            }
            var titleElem = bodyElem.FirstChild;
            if (titleElem == null || titleElem.TagName != "H5")
            {
                return null;
            }
            var contentElem = titleElem.NextSibling;
            // The heading must be followed directly by a DIV whose class string is exactly
            // "content guery".
            if (contentElem == null || contentElem.TagName != "DIV" || (contentElem.DomElement as mshtml.IHTMLElement).className != "content guery")
            {
                return null;
            }

            var title = titleElem.InnerText;
            var message = contentElem.InnerText;

            return new PhpcmsResponse(title, message);
        }
    }
}
