/*
 * Builds per-product firmware URLs. It uses VersionHistory to get the release list and WebClient
 * to fetch the firmware bytes. Each product has its own folder, named by its id as four uppercase
 * hex digits. FirmwareService is one lazily created shared instance with no other state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;

namespace Brivono.RCPlus.Services
{
    /// <summary>
    /// 固件类服务
    /// </summary>
    public class FirmwareService
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static FirmwareService instance = null;

        private static readonly Uri BaseUrl = new Uri("https://update.example/rcplus/firmware/");

        public static FirmwareService Default
        {
            get
            {
                if (instance == null)
                {
                    instance = new FirmwareService();
                }
                return instance;
            }
        }

        private FirmwareService()
        {
        }

        public void RemoveVersion(FirmwareId productId, Version version)
        {
        }

        public IDictionary<Version, VersionHistory> GetVersions(FirmwareId productId, CultureInfo cultureInfo = null)
        {
            // For example, product id 26 gives the folder "001A/". The trailing slash makes the
            // history file names resolve inside that folder.
            return VersionHistory.FromUrl(new Uri(BaseUrl, String.Format("{0:X4}/", (int)productId)), cultureInfo);
        }

        public VersionHistory GetLastedVersion(FirmwareId productId, CultureInfo cultureInfo = null)
        {
            IDictionary<Version, VersionHistory> versions = GetVersions(productId, cultureInfo);
            if (versions == null || versions.Count < 1)
                return null;
            // VersionHistory returns a SortedList ordered by Version, so Last() is the highest
            // version number, not the latest timestamp.
            return versions.Last().Value;
        }

        public byte[] GetFirmware(FirmwareId productId, VersionHistory version)
        {
            // version.FileName is appended to the product folder. A null version throws before any
            // download starts.
            Uri url = new Uri(BaseUrl, String.Format("{0:X4}/{1}", (int)productId, version.FileName));
            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                return wc.DownloadData(url);
            }
        }
    }
}
