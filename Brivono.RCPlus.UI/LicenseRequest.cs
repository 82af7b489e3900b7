/*
 * Requests a license for a resource, device and channel from the license API, checks that the
 * reply echoes those values, downloads the license bytes from the URL it names, stores a copy in
 * the local license file and returns the bytes. The form is posted through BrowserRequest with
 * CustomResponse.Parse as the callback; a non-success code becomes a RequestException with the
 * server's message and redirect, and missing or mismatched fields throw.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Brivono.Utils;
using System.Windows.Forms;
using System.Net;
using System.IO;

namespace Brivono.RCPlus.UI
{
    public class LicenseRequest : BrowserRequest
    {
        public LicenseRequest()
            : base()
        {
        }

        private object ProcessHtml(WebBrowser browser)
        {
            return CustomResponse.Parse(browser);
        }

        public byte[] Request(Guid resourceGuid, Guid deviceISN, uint channelId)
        {
            Dictionary<string, string> data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Both GUIDs are sent in "N" form, 32 hex digits without hyphens.
            data.Add("ResourceGuid", resourceGuid.ToString("N").ToLower());
            data.Add("DeviceGuid", deviceISN.ToString("N").ToLower());
            data.Add("ChannelId", channelId.ToString());

            // Parse either returns a response or throws, and Request rethrows its errors or a
            // timeout, so response is set here.
            CustomResponse response = Request(ProcessHtml, WebsiteUrls.Default.ApiUrl_LicenseGet, data, PostlHeaders) as CustomResponse;

            if (response.Code != ResponseCode.ERROR_SUCCESS)
            {
                throw new RequestException(response.Code, response.Message, response.RedirectUri);
            }

            XmlElement elemData = response.DataElement;

            if (elemData == null)
            {
                throw new RequestException(ResponseCode.ERROR_BAD_RESPONSE, "Bad response.");
            }

            // Guid.Empty and the empty string passed here are the values the checks below treat as
            // missing.
            var responseLicenseGuid = elemData.GetValueByInnerTextGuid("LicenseGuid", null, Guid.Empty);
            var responseResourceGuid = elemData.GetValueByInnerTextGuid("ResourceGuid", null, Guid.Empty);
            var responseDeviceISN = elemData.GetValueByInnerTextGuid("DeviceGuid", null, Guid.Empty);
            var responseChannelId = elemData.GetValueByInnerTextUInt32("ChannelId", null, 0u);
            var licenseUrl = elemData.GetValueByInnerText("LicenseUrl", null, "");

            if (responseLicenseGuid == Guid.Empty)
            {
                throw new Exception("Failed to get license data.");
            }

            // Each echoed value must equal what was sent; a reply for channel 0 to a request for
            // channel 3 fails here.
            if (responseResourceGuid != resourceGuid || responseDeviceISN != deviceISN || responseChannelId != channelId)
            {
                throw new Exception("Failed to get license data.");
            }

            if (string.IsNullOrEmpty(licenseUrl))
            {
                throw new Exception("Failed to get license data.");
            }

            WebClient client = null;

            try
            {
                client = new WebClient();
                // A failed download throws out of this method; the finally block still disposes
                // the client.
                var data1 = client.DownloadData(licenseUrl);
                if (data1 != null)
                {
                    try
                    {
                        // Any existing file is deleted and its folder created before writing; a
                        // failure while saving is ignored, so the downloaded bytes are still
                        // returned.
                        var fileName = GlobalSettings.Default.GetLicenseFile(responseDeviceISN, responseResourceGuid);
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                        var path = Path.GetDirectoryName(fileName);
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        File.WriteAllBytes(fileName, data1);
                    }
                    catch (Exception)
                    {
                    }
                }
                return data1;
            }
            finally
            {
                if (client != null)
                {
                    client.Dispose();
                }
                client = null;
            }
        }
    }
}
