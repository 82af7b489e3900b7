/*
 * Wraps a device-model package whose payload is DeviceFactoryData and reads its icon and skin
 * attachments on demand. LoadData is the entry point. It first returns a per-model cached
 * instance. Otherwise it registers the payload type with MessageFactory.Default, tries a local zip
 * under the startup data\devices folder, and falls back to downloading package.json from the
 * update server. Packages loaded from disk read attachments out of the zip, while downloaded ones
 * read them through an Http2PackageStore rooted at the model's server folder. The cache is
 * process-wide and nothing in this class removes entries, so a model keeps its first successful
 * result.
 */
using System;
using System.IO;
using System.Drawing;
using Brivono.RCPlus.Packaging;
using Common.Logging;
using System.Reflection;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;

namespace Brivono.RCPlus
{
    public class DeviceInformationData
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// One shared Image instance is handed to every caller of GetIcon24 and GetModelIcon24, so
        /// disposing it in one place affects all of them.
        /// </summary>
        private static readonly Image deviceDefaultImage = Brivono.RCPlus.Themes.Resources.nav_engine_24;//Default Device image.

        private readonly Package package;
        private readonly DeviceFactoryData factoryData;

        public DeviceInformationData(Package package)
        {
            this.package = package;
            // The payload is cast with as, so a payload of any other type leaves factoryData null,
            // and every accessor below would then throw NullReferenceException.
            factoryData = package.Payload as DeviceFactoryData;
        }

        /// <summary>
        /// Returns the raw icon bytes, or null when the factory data names no icon; otherwise
        /// whatever GetAttachmentData yields, which may also be null.
        /// </summary>
        public byte[] GetIconData()
        {
            string iconFileName = factoryData.Icon;
            if (string.IsNullOrEmpty(iconFileName))
            { return null; }
            return package.GetAttachmentData(iconFileName);
        }

        public Image GetIcon()
        {
            string iconFileName = factoryData.Icon;
            if (string.IsNullOrEmpty(iconFileName))
            { return null; }
            byte[] data = package.GetAttachmentData(iconFileName);
            if (data == null)
            { return null; }

            // The MemoryStream is not disposed here, because Image.FromStream needs its stream to
            // stay open for as long as the Image is in use.
            return Image.FromStream(new MemoryStream(data));
        }

        /// <summary>
        /// Unlike GetIcon, a missing attachment falls back to the default image, but an empty
        /// Icon24 name still returns null.
        /// </summary>
        public Image GetIcon24()
        {
            string iconFileName = factoryData.Icon24;
            if (string.IsNullOrEmpty(iconFileName))
            { return null; }
            byte[] data = package.GetAttachmentData(iconFileName);
            if (data == null)
            { return deviceDefaultImage; }

            return Image.FromStream(new MemoryStream(data));
        }

        public ProductSkin GetSkin()
        {
            string skinFile = factoryData.SkinFile;
            // The advanced skin wins only when advanced mode is on, its name is set, and the
            // package really holds that attachment. For example, with advanced mode on but the
            // attachment absent, SkinFile is used.
            if (GlobalSettings.Default.AdvancedMode && factoryData.AdvancedSkinFile != null
                && package.Attachments.ContainsKey(factoryData.AdvancedSkinFile))
            {
                skinFile = factoryData.AdvancedSkinFile;
            }
            if (string.IsNullOrEmpty(skinFile))
            { return null; }
            byte[] skinData = package.GetAttachmentData(skinFile);
            if (skinData == null)
            { return null; }

            return ProductSkin.FromZip(new MemoryStream(skinData));
        }

        public DeviceFactoryData FactoryData
        {
            get { return factoryData; }
        }

        public Package Package
        {
            get { return package; }
        }

        /// <summary>
        /// Keyed by the exact model name string, so names differing only in case are loaded and
        /// cached separately.
        /// </summary>
        static readonly ConcurrentDictionary<string, DeviceInformationData> dicCache = new ConcurrentDictionary<string, DeviceInformationData>();

        public static DeviceInformationData LoadData(string modelName)
        {
            // Failed loads return null and are never stored, so a missing model is searched on
            // disk and on the web again on every call.
            if (dicCache.ContainsKey(modelName))
            { return dicCache[modelName]; }

            // Must run before any package is parsed so that its payload deserialises as
            // DeviceFactoryData; it repeats harmlessly on each cache miss.
            MessageFactory.Default.AddPayloadType(typeof(DeviceFactoryData));
            DeviceInformationData data = LoadFromFile(modelName);
            if (data == null)
            {
                // Exceptions from the download are not caught here and reach the caller of
                // LoadData.
                data = LoadFromWeb(modelName);
            }
            if (data != null)
            {
                // AddOrUpdate overwrites any entry another thread stored meanwhile, so the last
                // loader wins.
                dicCache.AddOrUpdate(modelName, data, (key, oldValue) => data);
            }

            return data;
        }

        public static Image GetModelIcon24(string modelName)
        {
            // Any failure falls back to the default image, including a null result from LoadData
            // (dereferenced here) and download errors.
            try
            {
                return LoadData(modelName).GetIcon24();
            }
            catch (Exception ex)
            {
                log.Error("Failed to load Model Icon '" + modelName + "'.", ex);
                return deviceDefaultImage;
            }
        }

        static DeviceInformationData LoadFromFile(string modelName)
        {
            string strFolder = Path.Combine(GlobalSettings.StartupPath, @"data\devices\");
            string strFile = null;
            try
            {
                // If several versioned zips such as model.1.zip and model.2.zip match, the last
                // one GetFiles returns is kept; the plain model.zip is used only when none match.
                foreach (var file in Directory.GetFiles(strFolder, modelName + ".*.zip"))
                {
                    var fileName = Path.GetFileName(file);
                    if (fileName.StartsWith(modelName + ".", StringComparison.OrdinalIgnoreCase))
                    {
                        strFile = file;
                    }
                }
                if (strFile == null)
                {
                    strFile = Path.Combine(strFolder, modelName + ".zip");
                }
            }
            catch (Exception ex)
            {
                // GetFiles throws for a missing folder or for characters that are invalid in a
                // path, so both end here as a logged null.
                log.Error("ModelName is invalid. modelName='" + modelName + "'", ex);
                return null;
            }
            if (!File.Exists(strFile))
            {
                log.Warn("Model file " + strFile + " not exists. Model:" + modelName + " .");
                return null;
            }

            try
            {
                Package package = Package.FromZip(strFile);
                return new DeviceInformationData(package);
            }
            catch (Exception ex)
            {
                log.Error("Failed to load Model file " + strFile + " not exists. Model:" + modelName + " .", ex);
                return null;
            }
        }

        static DeviceInformationData LoadFromWeb(string modelName)
        {
            // The model's folder URL is kept as rootUrl because the package store below resolves
            // attachment names relative to it.
            string rootUrl = "https://update.rcplus.example/rcplus/model/" + modelName + "/";
            Uri requestUrl = new Uri(rootUrl + "package.json");

            string data = null;
            try
            {
                using (WebDownload client = new WebDownload(10000))
                {
                    log.DebugFormat("Downloading {0} ...", requestUrl);
                    data = client.DownloadString(requestUrl);
                }
            }
            catch (System.Net.WebException ex)
            {
                // An HTTP reply yields its status code and description; a failure with no reply
                // yields the numeric and named WebExceptionStatus.
                var response = ex.Response as System.Net.HttpWebResponse;
                if (response != null)
                {
                    throw new Exception(string.Format("Response error ({0} {1}).", response.StatusCode, response.StatusDescription));
                }
                else
                {
                    throw new Exception(string.Format("Network error ({0} {1}).", (int)ex.Status, ex.Status));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            Package package = new Package(new Http2PackageStore(rootUrl, 0, null, DateTime.Now), MessageFactory.Default.ParseMessage(data));
            return new DeviceInformationData(package);
        }
    }
}
