/*
 * Extension methods read a child value of an XmlElement through XPath, and a static method writes
 * a direct child's text. Each typed reader calls GetValueByInnerText with a null default, so a
 * missing node reaches TryParse as null, fails, and returns the caller's default. A null element
 * behaves the same way. Text that is present but malformed also gives the default rather than
 * throwing.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Brivono.Utils
{
    /// <summary>
    /// Reads and writes the inner text of child elements. The getters take a relative XPath and
    /// give the default when the node is missing or its text does not parse (invariant culture).
    /// </summary>
    public static class XmlHelper
    {
        public static string GetValueByInnerText(this XmlElement element, string xpath, XmlNamespaceManager nsmgr = null, string defaultValue = "")
        {
            if (element == null)
            {
                return defaultValue;
            }
            // An XPath with prefixes needs nsmgr, or SelectSingleNode throws; only the first
            // matching node is used.
            XmlNode node = nsmgr == null ? element.SelectSingleNode(xpath) : element.SelectSingleNode(xpath, nsmgr);
            // An element that exists but is empty returns "" rather than the default.
            return node == null ? defaultValue : node.InnerText;
        }

        public static int GetValueByInnerTextInt32(this XmlElement element, string xpath, XmlNamespaceManager nsmgr = null, int defaultValue = 0)
        {
            int result;
            // NumberStyles.Integer allows surrounding white space and a leading sign, so " 42 "
            // parses, while decimals and thousands separators fail.
            return int.TryParse(GetValueByInnerText(element, xpath, nsmgr, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static uint GetValueByInnerTextUInt32(this XmlElement element, string xpath, XmlNamespaceManager nsmgr = null, uint defaultValue = 0)
        {
            uint result;
            // Text outside 0 to uint.MaxValue fails to parse and gives the default.
            return uint.TryParse(GetValueByInnerText(element, xpath, nsmgr, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static long GetValueByInnerTextInt64(this XmlElement element, string xpath, XmlNamespaceManager nsmgr = null, long defaultValue = 0)
        {
            long result;
            return long.TryParse(GetValueByInnerText(element, xpath, nsmgr, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static Guid GetValueByInnerTextGuid(this XmlElement element, string xpath, XmlNamespaceManager nsmgr = null, Guid defaultValue = default(Guid))
        {
            Guid result;
            return Guid.TryParse(GetValueByInnerText(element, xpath, nsmgr, null), out result) ? result : defaultValue;
        }

        public static DateTime GetValueByInnerTextDateTime(this XmlElement element, string xpath, XmlNamespaceManager nsmgr, DateTime defaultValue)
        {
            string text = GetValueByInnerText(element, xpath, nsmgr, null);
            DateTime result;
            // The invariant culture is tried first and the user's current culture only as a
            // fallback, so text both can read takes the invariant meaning.
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            return defaultValue;
        }

        public static bool GetValueByInnerTextBoolean(this XmlElement element, string xpath, XmlNamespaceManager nsmgr = null, bool defaultValue = false)
        {
            string text = GetValueByInnerText(element, xpath, nsmgr, null);
            if (text == null)
            {
                return defaultValue;
            }
            // After trimming, only 1, 0, true or false (any case) are read; anything else, such as
            // "yes", gives the default.
            text = text.Trim();
            if (text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (text == "0" || string.Equals(text, "false", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            return defaultValue;
        }

        /// <summary>
        /// Sets the text of the child element localName (in the parent's namespace), creating it
        /// when missing; null is written as "".
        /// </summary>
        public static void SetValueByInnerText(XmlElement parent, string localName, string value)
        {
            // Searches only direct children, by local name and the parent's namespace URI; the
            // first match wins and later duplicates are left as they are.
            XmlElement child = null;
            foreach (XmlNode node in parent.ChildNodes)
            {
                if (node is XmlElement && node.LocalName == localName && node.NamespaceURI == parent.NamespaceURI)
                {
                    child = (XmlElement)node;
                    break;
                }
            }
            if (child == null)
            {
                // The new element takes the parent's namespace so the next search finds it, and it
                // is appended after the existing children.
                child = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(localName, parent.NamespaceURI));
            }
            // Setting InnerText replaces all content of the child, including any nested elements.
            child.InnerText = value ?? "";
        }
    }
}
