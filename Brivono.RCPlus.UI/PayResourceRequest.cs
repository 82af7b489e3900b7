/*
 * Fetches the member's paid-resource records and turns each XML child of the reply's data element
 * into a PayResourceRecord. PayResourceRecord is a plain holder whose properties mirror the XML
 * fields. Request posts an empty form and insists on a SUCCESS code and a data element, then reads
 * each record's fields by name through XmlHelper. Records without a resource GUID are dropped, so
 * every returned record has a non-empty resourceGuid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using Brivono.Utils;
using System.Web;

namespace Brivono.RCPlus.UI
{
    //-----------------------------------------------------------------------
    public class PayResourceRecord
    {
        //-------------------------------------------------------------------
        public int SpendId { get; set; }

        //-------------------------------------------------------------------
        public DateTime creat_at { get; set; }

        //-------------------------------------------------------------------
        public PayType type { get; set; }

        //-------------------------------------------------------------------
        public int value { get; set; }

        //-------------------------------------------------------------------
        public string logo { get; set; }

        //-------------------------------------------------------------------
        public string msg { get; set; }

        //-------------------------------------------------------------------
        public string trade_sn { get; set; }

        //-------------------------------------------------------------------
        public Guid resourceGuid { get; set; }

        //-------------------------------------------------------------------
        public int LicenseCount { get; set; }
    }

    //-----------------------------------------------------------------------
    public class PayResourceRequest : BrowserRequest
    {
        //-------------------------------------------------------------------
        public PayResourceRequest()
        {
        }

        //-------------------------------------------------------------------
        private object ProcessHtml(WebBrowser browser)
        {
            return CustomResponse.Parse(browser);
        }

        //-------------------------------------------------------------------
        public IList<PayResourceRecord> Request()
        {
            // The form is empty, but a dictionary is still passed rather than null.
            Dictionary<string, string> dicPostData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var response = base.Request(ProcessHtml, WebsiteUrls.Default.ApiUrl_PayReourceGet, dicPostData, PostlHeaders) as CustomResponse;
            // Only a SUCCESS code continues; any other code throws with the server's message and
            // redirect URI.
            if (response.Code != ResponseCode.SUCCESS)
            {
                throw new RequestException(response.Code, response.Message, response.RedirectUri);
            }

            XmlElement dataElement = response.DataElement;
            if (dataElement == null)
            {
                // A successful reply without a data element is treated as malformed.
                throw new RequestException(ResponseCode.ERROR_BAD_RESPONSE, "Bad response.", null);
            }

            List<PayResourceRecord> list = new List<PayResourceRecord>();
            // Each child node is cast to XmlElement, so every child must be an element; a text or
            // comment node would throw InvalidCastException.
            foreach (XmlElement xmlRecord in dataElement.ChildNodes)
            {
                int spendId = XmlHelper.GetValueByInnerTextInt32(xmlRecord, "id");
                // Read as a 32-bit integer and used below as a count of seconds, despite the MS in
                // the variable name.
                int creatAtMS = XmlHelper.GetValueByInnerTextInt32(xmlRecord, "creat_at");
                // The integer is cast to PayType without a check, so an unknown number gives an
                // unnamed enum value.
                PayType type = (PayType)XmlHelper.GetValueByInnerTextInt32(xmlRecord, "type");
                int value = XmlHelper.GetValueByInnerTextInt32(xmlRecord, "value");
                string logo = XmlHelper.GetValueByInnerText(xmlRecord, "logo");
                string msg = XmlHelper.GetValueByInnerText(xmlRecord, "msg");
                string tradeSn = XmlHelper.GetValueByInnerText(xmlRecord, "trade_sn");
                Guid resourceGuid = XmlHelper.GetValueByInnerTextGuid(xmlRecord, "ResourceGuid");
                int licenseCount = XmlHelper.GetValueByInnerTextInt32(xmlRecord, "LicenseCount");

                // Records with an empty GUID are skipped after all their fields are read, so they
                // never reach the list.
                if (resourceGuid == Guid.Empty)
                {
                    continue;
                }

                PayResourceRecord record = new PayResourceRecord();
                record.SpendId = spendId;
                // Counts seconds from 1970-01-01; for example, 86400 gives 1970-01-02 00:00. The
                // DateTime has Kind Unspecified and no time-zone conversion is done.
                record.creat_at = new DateTime(1970, 1, 1).AddSeconds(creatAtMS);
                record.type = type;
                record.value = value;
                record.logo = logo;
                record.msg = msg;
                record.trade_sn = tradeSn;
                record.resourceGuid = resourceGuid;
                record.LicenseCount = licenseCount;

                list.Add(record);
            }

            // An empty data element gives an empty list, not an exception.
            return list;
        }
    }
}
