/*
 * Describes one device model's factory data as a JSON payload and uses it to provision a sound
 * device. The payload holds the model and firmware ids, region, icons, skins, default settings and
 * per-vehicle sound packages, and numeric ids travel as hex strings. Load returns a model Package,
 * taken from a revision-named zip cached under LocalModelPath or downloaded and cached there.
 * LoadAudios and LoadVehicleConfigRaw pull per-vehicle items out of that package. WriteAudio and
 * WriteConfig then push those items to a SoundDevice. UpdateFirmware flashes firmware through
 * WriteFirmware, which uses RebootDevice to move the device into bootloader mode and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Newtonsoft.Json;
using System.ComponentModel;
using System.Net;
using System.Threading;
using Brivono.Utils;
using System.Diagnostics;
using Brivono.RCPlus.Devices;
using Brivono.RCPlus.Packaging;

namespace Brivono.RCPlus
{
    /// <summary>
    /// Serialised with Newtonsoft attributes; properties whose real type is a number or Version are
    /// ignored by JSON and mirrored by string properties that parse leniently, so a malformed value
    /// becomes 0 or null instead of failing deserialisation.
    /// </summary>
    public class DeviceFactoryData : Quadevo.ConnectedHome.MessagePayload
    {
        /// <summary>
        /// Readonly backing store for Vehicles; the setter copies entries into this same instance,
        /// so a reference returned by the getter stays current after a later assignment.
        /// </summary>
        private readonly Dictionary<byte, VehicleData> dicVehicles = new Dictionary<byte, VehicleData>();

        /// <summary>
        /// Property initialisers give these defaults when the JSON omits the key, because
        /// deserialisation only overwrites properties that are present.
        /// </summary>
        [JsonProperty("configFile")]
        public string ConfigFile { get; set; } = "device-config.bin";

        [JsonProperty("audioConfigFile")]
        public string AudioConfigFile { get; set; } = "audio-config.bin";

        public DeviceFactoryData() { }

        /// <summary>
        /// Same text as the JSON name used for Icon.
        /// </summary>
        public const string KEY_ICON = "icon";

        /// <summary>
        /// Resolves to a Models subfolder of the RCPlusFiles setting and creates it on every read,
        /// so callers can enumerate or write files there without checking that it exists.
        /// </summary>
        private static string LocalModelPath
        {
            get
            {
                string path = Path.Combine(GlobalSettings.Default.RCPlusFiles, "Models");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Accepts decimal text or hex with a 0x prefix in either case; the prefix is stripped
        /// because HexNumber parsing does not accept it. Any failure, including null, empty, "0x"
        /// alone or out of range, returns defaultValue. Examples: "0x1A2B" gives 6699, "1234" gives
        /// 1234, "70000" gives defaultValue.
        /// </summary>
        public static ushort ParseUInt16(string value, ushort defaultValue)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException();
                }
                ushort result;
                if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    if (!UInt16.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out result))
                    {
                        throw new FormatException();
                    }
                }
                else if (!UInt16.TryParse(value, out result))
                {
                    throw new FormatException();
                }
                return result;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Same rules as ParseUInt16 at 32 bits: "0xFFFFFFFF" gives 4294967295, while "0x100000000"
        /// overflows and yields defaultValue.
        /// </summary>
        public static uint ParseUInt32(string value, uint defaultValue)
        {
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException();
                }
                uint result;
                if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    if (!UInt32.TryParse(value.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out result))
                    {
                        throw new FormatException();
                    }
                }
                else if (!UInt32.TryParse(value, out result))
                {
                    throw new FormatException();
                }
                return result;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        [JsonProperty("model")]
        public ModelData Model { get; set; }
        /// <summary>
        /// Model identity: a numeric id carried in JSON as hex text, plus internal and display
        /// names.
        /// </summary>
        public class ModelData
        {
            [JsonIgnore]
            public uint Id { get; set; }
            [JsonProperty("id")]
            public string IdString
            {
                get
                {
                    // Always eight uppercase hex digits with the prefix, e.g. Id 255 gives
                    // "0x000000FF", which ParseUInt32 reads back to the same value.
                    return string.Format("0x{0:X8}", Id);
                }
                set
                {
                    // Unparsable text sets Id to 0 instead of throwing.
                    Id = ParseUInt32(value, 0);
                }
            }
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("friendlyName")]
            public string FriendlyName { get; set; }
            public ModelData() { }
        }

        [JsonProperty("firmware")]
        public FirmwareData Firmware { get; set; }
        /// <summary>
        /// Firmware entry: a FirmwareId written as four hex digits, a Version written as text, and
        /// the name of the firmware file.
        /// </summary>
        public class FirmwareData
        {
            [JsonIgnore]
            public FirmwareId Id { get; set; }
            [JsonProperty("id")]
            public string IdString
            {
                get
                {
                    // Cast through ushort so the enum prints as a number, e.g. 0x0102, not as its
                    // member name.
                    return string.Format("0x{0:X4}", (ushort)Id);
                }
                set
                {
                    // A failed parse yields the FirmwareId whose numeric value is 0.
                    Id = (FirmwareId)ParseUInt16(value, 0);
                }
            }
            [JsonProperty("version")]
            public string VersionString
            {
                get
                {
                    return Version?.ToString(4);
                }
                set
                {
                    // Invalid or null text clears Version instead of keeping an earlier value;
                    // Version.TryParse returns false for null.
                    if (Version.TryParse(value, out Version version))
                    {
                        Version = version;
                    }
                    else
                    {
                        Version = null;
                    }
                }
            }
            [JsonIgnore]
            public Version Version { get; set; }

            [JsonProperty("file")]
            public string File { get; set; }

            public FirmwareData() { }
        }

        /// <summary>
        /// The enum is stored as its member name text instead of its number.
        /// </summary>
        [JsonProperty("vehicleType")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VehicleTypes VehicleType { get; set; }

        /// <summary>
        /// Region follows the same hex-string pattern as ModelData.Id: RegionString is what JSON
        /// sees, and bad text becomes 0.
        /// </summary>
        [JsonIgnore]
        public uint Region { get; set; }
        [JsonProperty("region")]
        public string RegionString
        {
            get
            {
                return string.Format("0x{0:X8}", Region);
            }
            set
            {
                Region = ParseUInt32(value, 0);
            }
        }

        [JsonProperty("language")]
        public string DefaultLanguage { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("icon24")]
        public string Icon24 { get; set; }

        [JsonProperty("skinFile")]
        public string SkinFile { get; set; }

        [JsonProperty("advancedSkinFile")]
        public string AdvancedSkinFile { get; set; }

        [JsonProperty("config")]
        public ConfigData Config { get; set; }
        /// <summary>
        /// Factory defaults applied by WriteConfig. Nullable members mean "leave the device value
        /// alone" when absent. The non-nullable ones are always written and become 0 when the JSON
        /// omits them.
        /// </summary>
        public class ConfigData
        {
            [JsonProperty("gearboxAfterSpeedPercent")]
            public byte GearboxAfterSpeedPercent { get; set; }
            [JsonProperty("gearboxUpSpeedDelay")]
            public ushort GearboxUpSpeedDelay { get; set; }
            [JsonProperty("overloadDelay")]
            public ushort OverloadDelay { get; set; }
            [JsonProperty("customAudioMode")]
            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public TriggerMode? CustomAudioMode { get; set; }
            /// <summary>
            /// WriteConfig treats a negative value as "clear the limit" (sets it to null) and a
            /// missing value as "keep the device setting".
            /// </summary>
            [JsonProperty("batteryHighVoltageLimit")]
            public float? BatteryHighVoltageLimit { get; set; }
            /// <summary>
            /// The three throttle values are applied only when all three are present; a partial set
            /// is ignored.
            /// </summary>
            [JsonProperty("throttleMaximum")]
            public ushort? ThrottleMaximum { get; set; }
            [JsonProperty("throttleNeutralPoint")]
            public ushort? ThrottleNeutralPoint { get; set; }
            [JsonProperty("throttleMinimum")]
            public ushort? ThrottleMinimum { get; set; }

            public ConfigData() { }
        }

        /// <summary>
        /// Per-vehicle entry: the sound package file names to install, a key/value map that
        /// WriteConfig turns into a SoundConfigFile, and the attachment name of a raw config blob.
        /// </summary>
        public class VehicleData
        {
            /// <summary>
            /// Readonly backing collections; the setters copy into them. Whether the deserialiser
            /// fills the list through the getter or replaces it through the setter, the contents
            /// end up in this one instance.
            /// </summary>
            private readonly List<string> listSoundFiles = new List<string>();
            private readonly Dictionary<string, string> dicConfig = new Dictionary<string, string>();

            public VehicleData() { }

            [JsonProperty("soundFiles")]
            public List<string> SoundFiles
            {
                get
                {
                    return listSoundFiles;
                }
                set
                {
                    // Cleared first so null or empty input leaves an empty list instead of stale
                    // entries.
                    listSoundFiles.Clear();
                    if (value == null || value.Count < 1)
                    {
                        return;
                    }
                    listSoundFiles.AddRange(value);
                }
            }

            [JsonProperty("config")]
            public Dictionary<string, string> Configuration
            {
                get
                {
                    return dicConfig;
                }
                set
                {
                    // Same copy-into-backing-store rule as SoundFiles; keys cannot collide on Add
                    // because the source is itself a dictionary.
                    dicConfig.Clear();
                    if (value == null || value.Count < 1)
                    {
                        return;
                    }
                    foreach (KeyValuePair<string, string> kv in value)
                    {
                        dicConfig.Add(kv.Key, kv.Value);
                    }
                }
            }

            [JsonProperty("configRawFile")]
            public string ConfigRawFile { get; set; }
        }

        /// <summary>
        /// Keys are device vehicle indexes: WriteAudio matches them against 0 to VehicleCount-1,
        /// and WriteConfig indexes device.Vehicles with them. JSON object property names are
        /// converted to byte keys.
        /// </summary>
        [JsonProperty("vehicles")]
        public Dictionary<byte, VehicleData> Vehicles
        {
            get
            {
                return dicVehicles;
            }
            set
            {
                dicVehicles.Clear();
                if (value == null || value.Count < 1)
                {
                    return;
                }
                foreach (KeyValuePair<byte, VehicleData> kv in value)
                {
                    dicVehicles.Add(kv.Key, kv.Value);
                }
            }
        }

        /// <summary>
        /// One logger shared by all static helpers, named after this class.
        /// </summary>
        private static readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Blocking download of the model list text; network errors surface to the caller as
        /// exceptions from WebClient.
        /// </summary>
        public static void LoadVersions()
        {
            Uri address = new Uri("http://update.example/rcplus/models.json");
            new WebDownload(10000).DownloadString(address);
        }

        /// <summary>
        /// Finds the cached "&lt;model&gt;.&lt;revision&gt;.zip" with the highest integer revision
        /// and returns its path, or null when none exists or the scan fails. SortedDictionary
        /// orders keys numerically, so with Foo.3.zip and Foo.12.zip, Last picks revision 12, not
        /// the one that sorts last as text.
        /// </summary>
        private static string GetLatestVersion(string modelName)
        {
            string path = LocalModelPath;
            string factoryFile = null;
            try
            {
                SortedDictionary<int, string> dic = new SortedDictionary<int, string>();
                foreach (string file in Directory.GetFiles(path, modelName + ".*.zip"))
                {
                    // The name between the model prefix and the extension must be a whole integer:
                    // "Foo.1.2.zip" gives "1.2" and "Foo.x.zip" gives "x", and both are skipped.
                    if (int.TryParse(Path.GetFileNameWithoutExtension(file).Substring(modelName.Length + 1), out int revision))
                    {
                        // Two files can map to one revision, e.g. Foo.03.zip and Foo.3.zip both
                        // parse to 3; the one enumerated later replaces the earlier.
                        if (dic.ContainsKey(revision))
                        {
                            dic[revision] = file;
                        }
                        else
                        {
                            dic.Add(revision, file);
                        }
                    }
                }
                if (dic.Count < 1)
                {
                    return null;
                }
                factoryFile = dic.Last().Value;
                return factoryFile;
            }
            catch (Exception ex)
            {
                log.Error("Failed to load model file " + factoryFile, ex);
                return null;
            }
        }

        /// <summary>
        /// Extracts every entry of the zip stream under path, creating folders and overwriting
        /// files. An entry whose resolved full path is not inside path, for example one named with
        /// "..\", is skipped with a warning.
        /// </summary>
        private static void DecompressArchive(string path, ICSharpCode.SharpZipLib.Zip.ZipInputStream stream)
        {
            ICSharpCode.SharpZipLib.Zip.ZipEntry zEntry;
            string fileName, destFilePath;
            FileStream streamWriter;
            long size;
            string baseFullPath = Path.GetFullPath(path);
            // The trailing separator keeps a sibling folder from passing the prefix test: with
            // base "C:\Models\A\", a target of "C:\Models\AB\x" no longer matches.
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }
            while ((zEntry = stream.GetNextEntry()) != null)
            {
                fileName = zEntry.Name;
                destFilePath = Path.GetFullPath(Path.Combine(path, fileName));
                if (!destFilePath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    log.Warn("Skipped archive entry outside the target folder: " + fileName);
                    continue;
                }
                if (zEntry.IsDirectory)
                {
                    Directory.CreateDirectory(destFilePath);
                }
                else
                {
                    streamWriter = File.Create(destFilePath);
                    size = zEntry.Size;
                    // The buffer is sized to the entry's declared size, or 4096 bytes when the
                    // size is unknown (negative). Reading loops until Read returns 0 because one
                    // read may return fewer bytes. A zero-length entry allocates an empty buffer,
                    // reads 0 at once and leaves an empty file.
                    byte[] data = new byte[size < 0 ? 4096 : size];
                    while (true)
                    {
                        size = stream.Read(data, 0, data.Length);
                        if (size > 0)
                        {
                            streamWriter.Write(data, 0, (int)size);
                        }
                        else
                        {
                            break;
                        }
                    }
                    streamWriter.Close();
                }
            }
        }

        /// <summary>
        /// Returns the model Package. It first tries the revision reported by
        /// DeviceInformationData, then the newest cached zip. If neither loads, it downloads the
        /// package, parses it and caches both the zip and an extracted copy. bw must have
        /// WorkerReportsProgress enabled, since the download handlers call ReportProgress.
        /// </summary>
        public static Packaging.Package Load(string modelName, BackgroundWorker bw)
        {
            string path = LocalModelPath;
            string factoryFile = null;
            int? revision = null;
            try
            {
                // Any exception while getting the revision is logged and leaves revision null,
                // which selects the newest cached file instead.
                DeviceInformationData information = DeviceInformationData.LoadData(modelName);
                revision = information.Package.Revision;
            }
            catch (Exception ex)
            {
                log.Error("Failed to get model revision. " + modelName, ex);
            }
            if (!revision.HasValue)
            {
                // GetLatestVersion may return null; File.Exists(null) is false, so that case falls
                // through to the download.
                factoryFile = GetLatestVersion(modelName);
            }
            else
            {
                // Exact revision match only: revision 7 of "Foo" looks for Foo.7.zip and does not
                // fall back to other cached revisions.
                factoryFile = Path.Combine(path, string.Format("{0}.{1}.zip", modelName, revision.Value));
            }
            if (File.Exists(factoryFile))
            {
                try
                {
                    // A cached zip that fails to parse is logged, and the method goes on to
                    // download a fresh copy.
                    return Packaging.Package.FromZip(factoryFile);
                }
                catch (Exception ex)
                {
                    log.Error("Failed to load model file " + factoryFile, ex);
                }
            }
            // The download address is built from the model name alone; the cache name is decided
            // later by the revision inside the downloaded package.
            Uri address = new Uri("https://update.example/rcplus/model/" + modelName + ".zip");
            WebClient wc = new WebDownload(10000);
            // The AutoResetEvent turns the asynchronous WebClient download into a blocking call;
            // the completion handler stores its outcome in the captured locals before signalling,
            // and they are read only after WaitOne returns.
            AutoResetEvent eventReceived = new AutoResetEvent(false);
            wc.DownloadProgressChanged += (sender, eventArgs) =>
            {
                bw.ReportProgress(eventArgs.ProgressPercentage, string.Format("Downloading {0} / {1}", CommonMethods.GetReadableByteCount(eventArgs.BytesReceived, false), CommonMethods.GetReadableByteCount(eventArgs.TotalBytesToReceive, false)));
            };
            byte[] data = null;
            Exception error = null;
            bool cancelled = false;
            // Records exactly one outcome: an error, a cancellation, or the downloaded bytes,
            // resetting the other two so the checks after the wait see a consistent state.
            wc.DownloadDataCompleted += (sender, eventArgs) =>
            {
                if (eventArgs.Error != null)
                {
                    error = eventArgs.Error;
                    cancelled = false;
                    data = null;
                    bw.ReportProgress(100, "Failed to download factory image. Please try again.");
                }
                else if (eventArgs.Cancelled)
                {
                    error = null;
                    cancelled = true;
                    data = null;
                    bw.ReportProgress(100, "Cancelld.");
                }
                else
                {
                    error = null;
                    cancelled = false;
                    data = eventArgs.Result;
                    bw.ReportProgress(100, "Downloaded.");
                }
                eventReceived.Set();
            };
            wc.DownloadDataAsync(address);
            // Waits at most 120000 ms (two minutes) for the whole download; on timeout it asks
            // WebClient to cancel and throws TimeoutException.
            if (!eventReceived.WaitOne(120000))
            {
                wc.CancelAsync();
                throw new TimeoutException();
            }
            if (error != null)
            {
                // Rethrows the download's own exception, e.g. a WebException, so the caller sees
                // the network failure.
                throw error;
            }
            if (cancelled)
            {
                throw new Exception("Cancelled.");
            }
            if (data == null)
            {
                throw new Exception("Failed to download factory image. Please try again.");
            }
            // Parsed before anything is written, so a download that is not a valid package throws
            // and is never cached.
            Package downloaded = Package.FromZip(data);
            // The cache name uses the package's own revision, matching the
            // "<model>.<revision>.zip" pattern that GetLatestVersion and the exact-revision lookup
            // expect.
            factoryFile = Path.Combine(path, string.Format("{0}.{1}.zip", modelName, downloaded.Revision));
            try
            {
                // Failures while saving or extracting are only logged; the parsed package is still
                // returned.
                File.WriteAllBytes(factoryFile, data);
                // The extracted copy goes to a "<model>.<revision>" folder beside the zip.
                string decompressDir = Path.Combine(path, string.Format("{0}.{1}", modelName, downloaded.Revision));
                using (ICSharpCode.SharpZipLib.Zip.ZipInputStream stream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(new MemoryStream(data)))
                {
                    if (!Directory.Exists(decompressDir))
                    {
                        Directory.CreateDirectory(decompressDir);
                    }
                    DecompressArchive(decompressDir, stream);
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to save model file " + factoryFile, ex);
            }
            return downloaded;
        }

        /// <summary>
        /// Switches the device between application and bootloader mode. The old connection is
        /// disposed, so the replacements come back through the out parameters. If the device is
        /// already in the requested mode, the originals are returned unchanged. On cancellation it
        /// returns early and protocal may be null, so callers must check CancellationPending before
        /// using the outputs.
        /// </summary>
        public static void RebootDevice(IBackgroundWorker bw, DevicePort port, DeviceModel model, Brivono.RCPlus.Protocal oldProtocal, Brivono.RCPlus.Devices.EssVersion1.Messaging.Version1Actions oldActions, out Brivono.RCPlus.Protocal protocal, out Brivono.RCPlus.Devices.EssVersion1.Messaging.Version1Actions actions, bool toBootloader)
        {
            protocal = oldProtocal;
            actions = oldActions;
            DeviceState stateTarget = toBootloader ? DeviceState.Bootloader : DeviceState.Normal;
            if (protocal.IsBootLoader() == toBootloader)
            {
                return;
            }
            if (toBootloader)
            {
                actions.RunToBootLoader();
            }
            else
            {
                actions.RunToApplication();
            }
            // The device restarts and drops the old connection; a new Protocal is opened on the
            // same endpoint.
            protocal.Dispose();
            protocal = null;
            // Serial endpoints are polled for up to 10 seconds. No connection is attempted during
            // the first second, when progress is reported every 500 ms. After that a failed open
            // retries at once, because continue skips the progress report and the sleep.
            if (port.EndPoint is SerialPortEndPoint)
            {
                int timeOutSeconds = 10;
                Stopwatch timer = new Stopwatch();
                timer.Start();
                while (timer.ElapsedMilliseconds < (timeOutSeconds * 1000))
                {
                    if (bw.CancellationPending)
                    {
                        return;
                    }
                    if (timer.ElapsedMilliseconds >= 1000)
                    {
                        try
                        {
                            protocal = new Brivono.RCPlus.Protocal(port.EndPoint);
                        }
                        catch (Exception ex)
                        {
                            log.Info(string.Format("Wait for reboot to {0}.", stateTarget), ex);
                            continue;
                        }
                        break;
                    }
                    int second = (int)Math.Round(timer.Elapsed.TotalSeconds);
                    // Progress tracks elapsed seconds: at 5 s it reports 50% with 5 seconds
                    // remaining.
                    bw.ReportProgress(100 * second / timeOutSeconds, string.Format("Wait for reboot to {0} ({1}s)...", stateTarget, timeOutSeconds - second));
                    System.Threading.Thread.Sleep(500);
                }
                timer.Stop();
                // The loop can also end by timeout without a connection; that case is reported
                // here.
                if (protocal == null)
                {
                    throw new Exception(string.Format("Failed to reboot to {0} mode. Timeout({1}s max).", stateTarget, timeOutSeconds));
                }
            }
            else
            {
                // Other endpoint kinds get a fixed 20-second wait, with progress from 0 to 95 in
                // steps of 5, then a single open attempt whose exception propagates to the caller.
                for (int i = 0; i < 20; i++)
                {
                    if (bw.CancellationPending)
                    {
                        return;
                    }
                    bw.ReportProgress(i * 5, string.Format("Wait for reboot to {0} ({1}s)...", stateTarget, 20 - i));
                    System.Threading.Thread.Sleep(1000);
                }
                protocal = new Brivono.RCPlus.Protocal(port.EndPoint);
            }
            // The new connection gets the same setup WriteFirmware gives a fresh one:
            // UpdateProtocal with the model's protocol version, a new Version1Actions and the
            // multi read/write capability probe.
            SoundDevice.UpdateProtocal(model.ProtocalVersion, protocal);
            actions = new Brivono.RCPlus.Devices.EssVersion1.Messaging.Version1Actions(protocal);
            protocal.IsSupportedMultiRW = protocal.CheckSupportedMultiRW();
            // Confirms the device actually came back in the requested mode, not just that a
            // connection opened.
            if (protocal.IsBootLoader() != toBootloader)
            {
                throw new Exception(string.Format("Failed to reboot to {0} mode.", stateTarget));
            }
        }

        /// <summary>
        /// Opens its own connection on the port, reboots into bootloader, writes the image, then
        /// waits 10 seconds for the device to restart. A null firmwareData does nothing. The
        /// finally block disposes whichever connection is current at that point, including one
        /// created by RebootDevice.
        /// </summary>
        private static void WriteFirmware(IBackgroundWorker bw, DevicePort port, DeviceModel model, byte[] firmwareData, Version firmwareVersion, bool overwriteEnabled = false)
        {
            if (firmwareData == null)
            {
                return;
            }
            Brivono.RCPlus.Protocal protocal = null;
            Brivono.RCPlus.Devices.EssVersion1.Messaging.Version1Actions actions = null;
            try
            {
                System.Threading.Thread.Sleep(1000);
                protocal = new Brivono.RCPlus.Protocal(port.EndPoint);
                SoundDevice.UpdateProtocal(model.ProtocalVersion, protocal);
                actions = new Brivono.RCPlus.Devices.EssVersion1.Messaging.Version1Actions(protocal);
                protocal.IsSupportedMultiRW = protocal.CheckSupportedMultiRW();
                if (!overwriteEnabled)
                {
                    try
                    {
                        Brivono.RCPlus.Devices.EssVersion1.Messaging.FirmwareInfo info = actions.GetFirmwareInfo();
                        if (info != null)
                        {
                            if (info.FirmwareVersion >= firmwareVersion)
                            {
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                bw.ReportProgress(0, "正在刷写固件");
                // Passes the current connection in and takes the replacement back through the out
                // parameters; on cancellation the replacement may be null, hence the check that
                // follows.
                RebootDevice(bw, port, model, protocal, actions, out protocal, out actions, true);
                if (bw.CancellationPending)
                {
                    return;
                }
                actions.WriteFirmwareFileToDevice(bw, firmwareData);
                // Disposed and nulled here so the finally block does not dispose it a second time.
                protocal.Dispose();
                protocal = null;
                if (bw.CancellationPending)
                {
                    return;
                }
                bw.ReportProgress(0, "write finished. wait 10s...");
                for (int i = 0; i < 10; i++)
                {
                    if (bw.CancellationPending)
                    {
                        return;
                    }
                    // Progress runs from 10% to 91% over the ten one-second steps (10 + 9 × i for
                    // i = 0 to 9).
                    bw.ReportProgress(10 + 9 * i, string.Format("write finished. wait {0}s...", 10 - i));
                    System.Threading.Thread.Sleep(1000);
                }
                bw.ReportProgress(100, "固件升级成功, 设备即将重启");
            }
            finally
            {
                if (protocal != null)
                {
                    protocal.Dispose();
                }
                protocal = null;
            }
        }

        /// <summary>
        /// Registers the device's port for a firmware update, flashes it, and always removes the
        /// registration, even when the write throws. It then reopens the device by ISN once a
        /// second for about 15 seconds. It throws if the reopened device reports invalid firmware
        /// or a version lower than firmwareVersion.
        /// </summary>
        public static void UpdateFirmware(IBackgroundWorker context, SoundDevice device, byte[] firmwareData, Version firmwareVersion, bool overwriteEnabled = false)
        {
            // Captured before flashing; the verification loop finds the restarted device by this
            // ISN.
            Guid isn = device.Information.ISN;
            DeviceModel model = device.Information.Model;
            DevicePort port = null;
            try
            {
                port = DeviceManager.Default.AddDeviceForUpdateFirmware(device);
                if (context.CancellationPending)
                {
                    return;
                }
                WriteFirmware(context, port, model, firmwareData, firmwareVersion, overwriteEnabled);
            }
            finally
            {
                if (port != null)
                {
                    DeviceManager.Default.RemoveDeviceUpdateFirmware(port);
                }
            }
            Stopwatch timer = new Stopwatch();
            timer.Start();
            while (true)
            {
                if (context.CancellationPending)
                {
                    return;
                }
                ISoundDevice tempDevice = DeviceManager.Default.OpenDevice(isn);
                if (tempDevice != null)
                {
                    if (!tempDevice.Information.FirmwareIsValid)
                    {
                        throw new Exception("FirmwareIsValid");
                    }
                    // A reported version equal to or higher than the target passes, e.g. target
                    // 2.0 and device 2.1; a lower one throws at once instead of retrying.
                    if (!(tempDevice.Information.FirmwareVersion < firmwareVersion))
                    {
                        break;
                    }
                    throw new Exception("FirmwareVersion is error.");
                }
                // The timeout is checked only after an open attempt, so there is at least one
                // attempt and the total wait is about 15 to 16 seconds.
                if (timer.ElapsedMilliseconds > 15000)
                {
                    throw new TimeoutException("Timeout");
                }
                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Builds, per vehicle id, the sound packages to install, read as zip files from basePath.
        /// Missing or unreadable files are skipped without notice. A vehicle with no loadable
        /// package gets no entry. Within a vehicle, a later package with the same resource Id
        /// replaces an earlier one.
        /// </summary>
        public Dictionary<byte, Dictionary<Guid, ResourceInstallItem>> LoadAudios(string basePath)
        {
            Dictionary<byte, Dictionary<Guid, ResourceInstallItem>> packages = new Dictionary<byte, Dictionary<Guid, ResourceInstallItem>>();
            foreach (KeyValuePair<byte, VehicleData> kv in Vehicles)
            {
                byte vehicleId = kv.Key;
                VehicleData data = kv.Value;
                foreach (string packageFile in data.SoundFiles)
                {
                    string filePath = Path.Combine(basePath, packageFile);
                    if (File.Exists(filePath))
                    {
                        try
                        {
                            ResourcePackage package = ResourcePackage.FromZip(filePath);
                            if (!packages.ContainsKey(vehicleId))
                            {
                                packages.Add(vehicleId, new Dictionary<Guid, ResourceInstallItem>());
                            }
                            if (packages[vehicleId].ContainsKey(package.Resource.Id))
                            {
                                packages[vehicleId][package.Resource.Id] = new ResourceInstallItem(vehicleId, package.Resource.Id, package);
                            }
                            else
                            {
                                packages[vehicleId].Add(package.Resource.Id, new ResourceInstallItem(vehicleId, package.Resource.Id, package));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return packages;
        }

        /// <summary>
        /// Same as the file-based overload, but each sound file name is looked up as an attachment
        /// of factoryPackage; a null attachment or a failed parse is skipped.
        /// </summary>
        public Dictionary<byte, Dictionary<Guid, ResourceInstallItem>> LoadAudios(Package factoryPackage)
        {
            Dictionary<byte, Dictionary<Guid, ResourceInstallItem>> packages = new Dictionary<byte, Dictionary<Guid, ResourceInstallItem>>();
            foreach (KeyValuePair<byte, VehicleData> kv in Vehicles)
            {
                byte vehicleId = kv.Key;
                VehicleData data = kv.Value;
                foreach (string packageFile in data.SoundFiles)
                {
                    byte[] dataAttachment = factoryPackage.GetAttachmentData(packageFile);
                    if (dataAttachment != null)
                    {
                        try
                        {
                            ResourcePackage package = ResourcePackage.FromZip(dataAttachment);
                            if (!packages.ContainsKey(vehicleId))
                            {
                                packages.Add(vehicleId, new Dictionary<Guid, ResourceInstallItem>());
                            }
                            if (packages[vehicleId].ContainsKey(package.Resource.Id))
                            {
                                packages[vehicleId][package.Resource.Id] = new ResourceInstallItem(vehicleId, package.Resource.Id, package);
                            }
                            else
                            {
                                packages[vehicleId].Add(package.Resource.Id, new ResourceInstallItem(vehicleId, package.Resource.Id, package));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return packages;
        }

        /// <summary>
        /// Maps each vehicle to its raw config bytes; vehicles with no ConfigRawFile or a missing
        /// attachment are left out. Add cannot collide because each vehicle key appears once.
        /// </summary>
        public Dictionary<byte, byte[]> LoadVehicleConfigRaw(Package factoryPackage)
        {
            Dictionary<byte, byte[]> packages = new Dictionary<byte, byte[]>();
            foreach (KeyValuePair<byte, VehicleData> kv in Vehicles)
            {
                byte vehicleId = kv.Key;
                VehicleData data = kv.Value;
                if (!string.IsNullOrEmpty(data.ConfigRawFile))
                {
                    byte[] dataAttachment = factoryPackage.GetAttachmentData(data.ConfigRawFile);
                    if (dataAttachment != null)
                    {
                        packages.Add(vehicleId, dataAttachment);
                    }
                }
            }
            return packages;
        }

        /// <summary>
        /// Predicts the sound components these packages would give the vehicle and compares the
        /// prediction with what the device reports. It returns every package on any difference and
        /// an empty list when they match. device.Vehicles must contain vehicleId.
        /// </summary>
        public static List<ResourceInstallItem> GetNewPackages(ISoundDevice device, byte vehicleId, Dictionary<Guid, ResourceInstallItem> audioDatas)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device", "device can not be empty.");
            }
            List<ResourceInstallItem> packagesNew = new List<ResourceInstallItem>();
            SoundComponentItem[] scItems = device.Vehicles[vehicleId].SoundComponents;
            Dictionary<AudioType, SoundComponentItem> dic = new Dictionary<AudioType, SoundComponentItem>();
            foreach (AudioType it in Devices.SoundDevice.GetSupportedTypes(device.Information.Model))
            {
                // One slot per type the model supports, in that order; the slots are later
                // compared position by position with the device's array.
                dic.Add(it, null);
            }
            foreach (ResourceInstallItem item in audioDatas.Values)
            {
                SoundData data = item.Resource.GetSoundData();
                if (data != null)
                {
                    foreach (KeyValuePair<SoundComponentType, SoundComponent> kv1 in data.Tracks)
                    {
                        // A package with an Idle1 track is treated as a full engine sound: it
                        // empties every slot and takes Idle. Package order therefore matters,
                        // since a later full sound discards slots filled by earlier packages.
                        if (kv1.Key == SoundComponentType.Idle1)
                        {
                            foreach (AudioType type in dic.Keys.ToArray())
                            {
                                dic[type] = null;
                            }
                            // The indexer adds Idle as a new key if the model's supported types
                            // lack it; the slot count then differs from the device's array, and
                            // every package is returned.
                            dic[AudioType.Idle] = new SoundComponentItem(data.Id, AudioType.Idle, data.Name);
                            break;
                        }
                    }
                    foreach (KeyValuePair<SoundComponentType, SoundComponent> kv in data.Tracks)
                    {
                        AudioType type = AudioType.Unknown;
                        // Only Rev, Turbo, Custom and Brake tracks fill slots; every other track
                        // kind is skipped by continue.
                        switch (kv.Key)
                        {
                            case SoundComponentType.Rev:
                                type = AudioType.Rev;
                                break;
                            case SoundComponentType.Turbo:
                                type = AudioType.Turbo;
                                break;
                            case SoundComponentType.Custom:
                                type = AudioType.Custom;
                                break;
                            case SoundComponentType.Brake:
                                type = AudioType.Break;
                                break;
                            case SoundComponentType.RevFull:
                            case SoundComponentType.Idle1:
                            case SoundComponentType.Idle2:
                            default:
                                continue;
                        }
                        // Tracks for types the model does not support are ignored.
                        if (dic.ContainsKey(type))
                        {
                            dic[type] = new SoundComponentItem(data.Id, type, data.Name);
                        }
                    }
                }
            }
            bool soundComponentsIsSame = true;
            if (scItems == null || scItems.Length != dic.Count)
            {
                soundComponentsIsSame = false;
            }
            else
            {
                // An empty slot becomes a placeholder with Guid.Empty and no name, so it compares
                // equal to an unused slot on the device.
                List<SoundComponentItem> scCollection = new List<SoundComponentItem>();
                foreach (KeyValuePair<AudioType, SoundComponentItem> kv in dic)
                {
                    if (kv.Value == null)
                    {
                        scCollection.Add(new SoundComponentItem(Guid.Empty, kv.Key, null));
                    }
                    else
                    {
                        scCollection.Add(kv.Value);
                    }
                }
                // Position-by-position match of type, id and name. Example: if the device reports
                // [Idle V8, Rev empty] and the packages give the same, nothing is returned.
                for (int i = 0; i < scItems.Length; i++)
                {
                    if (scItems[i].AudioType != scCollection[i].AudioType || scItems[i].Id != scCollection[i].Id || scItems[i].Name != scCollection[i].Name)
                    {
                        soundComponentsIsSame = false;
                        break;
                    }
                }
            }
            // Any mismatch reinstalls every package for the vehicle, not just the differing ones.
            if (!soundComponentsIsSame)
            {
                packagesNew.AddRange(audioDatas.Values);
            }
            return packagesNew;
        }

        /// <summary>
        /// Debug dump: reads the vehicle's raw audio config and saves it under
        /// MPToolFiles/debug/&lt;first 24 hex digits of the ISN&gt;. For vehicle 0 with prefix
        /// "-format-before" the file is "config-vehicle1-format-before.bin". All errors are
        /// swallowed, so a failed dump never interrupts the caller.
        /// </summary>
        public static void WriteConfigData(Brivono.RCPlus.Protocal protocal, Guid deviceISN, ProtocalVersion deviceType, byte vehicleId, string prefix = "")
        {
            try
            {
                byte[] buf = null;
                if (deviceType == ProtocalVersion.Version1)
                {
                    buf = (new Brivono.RCPlus.Devices.EssVersion1.Messaging.Version1Actions(protocal)).ReadAudioConfigRaw(vehicleId);
                }
                else if (deviceType == ProtocalVersion.Version2)
                {
                    buf = protocal.DoAction<Brivono.RCPlus.Devices.EssVersion2.Messaging.ReadAudioConfigRawAction, byte[]>(vehicleId);
                }
                else if (deviceType == ProtocalVersion.Version3)
                {
                    // Version3 devices use the same EssVersion2 read action as Version2.
                    buf = protocal.DoAction<Brivono.RCPlus.Devices.EssVersion2.Messaging.ReadAudioConfigRawAction, byte[]>(vehicleId);
                }
                else
                {
                    throw new Exception("DeviceType is NOT supported.");
                }
                // The "N" format gives the Guid as 32 hex digits without dashes; only the first 24
                // name the folder.
                string dir = Path.Combine(GlobalSettings.Default.MPToolFiles, "debug", deviceISN.ToString("N").ToLower().Substring(0, 24));
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.WriteAllBytes(Path.Combine(dir, string.Format("config-vehicle{0}{1}.bin", vehicleId + 1, prefix)), buf);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Chooses the packages to write for each vehicle index below VehicleCount: all of them
        /// when formatting or overwriting, otherwise those GetNewPackages flags. It optionally
        /// erases flash, then writes each package with its license and optional settings. In debug
        /// mode it dumps each vehicle's config before and after the format step. The first failing
        /// package aborts the rest.
        /// </summary>
        public static void WriteAudio(IBackgroundWorker context, SoundDevice device, Dictionary<byte, Dictionary<Guid, ResourceInstallItem>> audioDatas, bool formatEnabled, bool overwriteEnabled)
        {
            List<ResourceInstallItem> packages = new List<ResourceInstallItem>();
            byte vehicleCount = device.Information.VehicleCount;
            for (byte i = 0; i < vehicleCount; i++)
            {
                if (GlobalSettings.Default.DebugMode)
                {
                    WriteConfigData(device.Protocal as Brivono.RCPlus.Protocal, device.Information.ISN, device.ProtocalVersion, i, "-format-before");
                }

                if (audioDatas.ContainsKey(i))
                {
                    // Formatting erases the stored sounds, so it forces a full reinstall just as
                    // overwrite does.
                    if (formatEnabled || overwriteEnabled)
                    {
                        packages.AddRange(audioDatas[i].Values);
                    }
                    else
                    {
                        packages.AddRange(GetNewPackages(device, i, audioDatas[i]));
                    }
                }
            }
            // Runs after the packages are chosen and before any write. Only V2 and V3 devices can
            // format; any other device logs a warning and keeps its existing data.
            if (formatEnabled)
            {
                if (device is Brivono.RCPlus.Devices.SoundDeviceV2 dv2)
                {
                    dv2.FlashFormat();
                }
                else if (device is Brivono.RCPlus.Devices.SoundDeviceV3 dv3)
                {
                    dv3.FlashFormat();
                }
                else
                {
                    log.Warn("FLASH_FORMAT command is not supported.");
                }
            }
            if (GlobalSettings.Default.DebugMode)
            {
                for (byte i = 0; i < vehicleCount; i++)
                {
                    WriteConfigData(device.Protocal as Brivono.RCPlus.Protocal, device.Information.ISN, device.ProtocalVersion, i, "-format-after");
                }
            }
            // Returns early when nothing is selected; a format requested above has already run.
            if (packages == null || packages.Count < 1)
            {
                return;
            }
            foreach (ResourceInstallItem item in packages)
            {
                ResourcePackage pkg = item.Resource;
                try
                {
                    AudioResource res = null;
                    SoundData sound = null;
                    byte[] configData = null;
                    byte[] licenseData = null;
                    try
                    {
                        res = pkg.Resource as AudioResource;
                        sound = pkg.GetSoundData();
                        configData = pkg.GetSoundSettings();
                        licenseData = pkg.GetSoundLicense();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        throw new Exception("Failed to load sound data.", ex);
                    }
                    // When the package carries no license, one is read from the license file
                    // registered for this device Id and resource Id; a read error counts as no
                    // license.
                    if (licenseData == null)
                    {
                        string fileName = GlobalSettings.Default.GetLicenseFile(device.Id, res.Id);
                        if (File.Exists(fileName))
                        {
                            try
                            {
                                licenseData = File.ReadAllBytes(fileName);
                            }
                            catch (Exception)
                            {
                                licenseData = null;
                            }
                        }
                    }
                    // A package without a license stops the whole operation; packages after it are
                    // not written.
                    if (licenseData == null)
                    {
                        throw new Exception("License data is missing.");
                    }
                    try
                    {
                        SoundConfigFile soundConfig = null;
                        // Settings are optional; without them soundConfig stays null and is passed
                        // as null.
                        if (configData != null)
                        {
                            soundConfig = new SoundConfigFile();
                            soundConfig.FromBytes(configData, 0, configData.Length);
                        }
                        device.WriteAudio(context, item.VehicleId, 0, licenseData, sound, soundConfig);
                    }
                    catch (Exception ex)
                    {
                        log.Error("Failed to write audios.", ex);
                        // The closed-port failure is recognised by its message text and rethrown
                        // as PortClosedException so callers can tell a disconnect from other
                        // errors.
                        if (ex.Message.Contains("The port is closed."))
                        {
                            throw new PortClosedException("The port is closed.", ex);
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Requires valid firmware. It builds a SoundConfigFile for each vehicle, applies
        /// device-level settings for V2 and V3 and saves them. It then writes per-vehicle settings,
        /// and finally reads Version2 vehicles back to check four values, throwing on a mismatch.
        /// </summary>
        public static void WriteConfig(SoundDevice device, DeviceFactoryData factoryData)
        {
            if (!device.Information.FirmwareIsValid)
            {
                throw new Exception("FirmwareIsValid");
            }
            DeviceFactoryData.ConfigData configData = factoryData.Config;
            Dictionary<byte, SoundConfigFile> configSVC = new Dictionary<byte, SoundConfigFile>();
            foreach (KeyValuePair<byte, DeviceFactoryData.VehicleData> kv in factoryData.Vehicles)
            {
                byte vehicleId = kv.Key;
                DeviceFactoryData.VehicleData vehicleData = kv.Value;
                SoundConfigFile svcFile = new SoundConfigFile();
                try
                {
                    // A bad configuration map throws here, before anything is written to the
                    // device.
                    svcFile.FromDictionary(vehicleData.Configuration);
                }
                catch (Exception ex)
                {
                    throw new Exception("Failed to load AudioConfig Dictionary." + ex.Message, ex);
                }
                configSVC.Add(vehicleId, svcFile);
            }
            if (device.Information.Model.ProtocalVersion == ProtocalVersion.Version2)
            {
                Brivono.RCPlus.Devices.EssVersion2.DeviceConfig config = device.Config as Brivono.RCPlus.Devices.EssVersion2.DeviceConfig;
                // A negative limit, e.g. -1, clears the device limit; an absent value leaves it
                // unchanged.
                if (configData.BatteryHighVoltageLimit.HasValue)
                {
                    if (configData.BatteryHighVoltageLimit.GetValueOrDefault() < 0F)
                    {
                        config.BatteryHighVoltageLimit = null;
                    }
                    else
                    {
                        config.BatteryHighVoltageLimit = configData.BatteryHighVoltageLimit;
                    }
                }
                // All three throttle points or none, so the device never receives a partial set.
                if (configData.ThrottleMaximum.HasValue && configData.ThrottleNeutralPoint.HasValue && configData.ThrottleMinimum.HasValue)
                {
                    config.ThrottleMaximum = configData.ThrottleMaximum.Value;
                    config.ThrottleNeutralPoint = configData.ThrottleNeutralPoint.Value;
                    config.ThrottleMinimum = configData.ThrottleMinimum.Value;
                }
                // Device-level settings are saved before the vehicles are reloaded and edited.
                device.SaveConfig();
            }
            else if (device.Information.Model.ProtocalVersion == ProtocalVersion.Version3)
            {
                // Version3 devices use the same EssVersion2 config classes, so this branch repeats
                // the Version2 one.
                Brivono.RCPlus.Devices.EssVersion2.DeviceConfig config = device.Config as Brivono.RCPlus.Devices.EssVersion2.DeviceConfig;
                if (configData.BatteryHighVoltageLimit.HasValue)
                {
                    if (configData.BatteryHighVoltageLimit.GetValueOrDefault() < 0F)
                    {
                        config.BatteryHighVoltageLimit = null;
                    }
                    else
                    {
                        config.BatteryHighVoltageLimit = configData.BatteryHighVoltageLimit;
                    }
                }
                if (configData.ThrottleMaximum.HasValue && configData.ThrottleNeutralPoint.HasValue && configData.ThrottleMinimum.HasValue)
                {
                    config.ThrottleMaximum = configData.ThrottleMaximum.Value;
                    config.ThrottleNeutralPoint = configData.ThrottleNeutralPoint.Value;
                    config.ThrottleMinimum = configData.ThrottleMinimum.Value;
                }
                device.SaveConfig();
            }


            // Reloads so each Vehicle's Config reflects what the device holds now, before it is
            // edited.
            device.ReloadAllVehicles();
            foreach (Vehicle vehicle in device.Vehicles)
            {
                vehicle.ReloadConfig();
                if (device.Information.Model.ProtocalVersion == ProtocalVersion.Version2)
                {
                    Brivono.RCPlus.Devices.EssVersion2.AudioConfig config = vehicle.Config as Brivono.RCPlus.Devices.EssVersion2.AudioConfig;
                    GearboxConfig gbc = config.Gearbox;
                    // Gearbox and overload values are always written; fields absent from the JSON
                    // write 0.
                    gbc.ShiftFinishSpeedPercent = configData.GearboxAfterSpeedPercent;
                    gbc.ShiftUpDelay = configData.GearboxUpSpeedDelay;
                    config.Gearbox = gbc;
                    config.OverloadDelay = configData.OverloadDelay;
                    if (configData.CustomAudioMode.HasValue)
                    {
                        config.CustomAudioTriggerMode = configData.CustomAudioMode.Value;
                    }
                    // The per-vehicle SoundConfigFile is applied after the fixed fields, so any
                    // setting it also carries overrides the assignments above.
                    if (configSVC.ContainsKey(vehicle.Id))
                    {
                        config.CopyFrom(configSVC[vehicle.Id]);
                    }
                    vehicle.SaveConfig();
                }
                else if (device.Information.Model.ProtocalVersion == ProtocalVersion.Version3)
                {
                    Brivono.RCPlus.Devices.EssVersion2.AudioConfig config = vehicle.Config as Brivono.RCPlus.Devices.EssVersion2.AudioConfig;
                    GearboxConfig gbc = config.Gearbox;
                    gbc.ShiftFinishSpeedPercent = configData.GearboxAfterSpeedPercent;
                    gbc.ShiftUpDelay = configData.GearboxUpSpeedDelay;
                    config.Gearbox = gbc;
                    config.OverloadDelay = configData.OverloadDelay;
                    if (configData.CustomAudioMode.HasValue)
                    {
                        config.CustomAudioTriggerMode = configData.CustomAudioMode.Value;
                    }
                    if (configSVC.ContainsKey(vehicle.Id))
                    {
                        config.CopyFrom(configSVC[vehicle.Id]);
                    }
                    vehicle.SaveConfig();
                }
                else
                {
                    // Any other protocol version gets only gearbox and overload values; custom
                    // audio mode and the per-vehicle map are not applied.
                    Brivono.RCPlus.Devices.EssVersion1.AudioConfig config = vehicle.Config as Brivono.RCPlus.Devices.EssVersion1.AudioConfig;
                    GearboxConfig gbc = config.GearboxConfig;
                    gbc.ShiftFinishSpeedPercent = configData.GearboxAfterSpeedPercent;
                    gbc.ShiftUpDelay = configData.GearboxUpSpeedDelay;
                    config.GearboxConfig = gbc;
                    config.OverloadDelay = configData.OverloadDelay;
                    vehicle.SaveConfig();
                }
            }
            // Reloads so the check below reads the values the device actually stored.
            device.ReloadAllVehicles();
            foreach (KeyValuePair<byte, SoundConfigFile> kv in configSVC)
            {
                byte vehicleId = kv.Key;
                SoundConfigFile vehicleSVC = kv.Value;
                // Only Version2 devices are verified, and only for OverloadSupported, BrakeVolume,
                // TurboVolume and CustomVolume; other keys are not checked.
                if (device.Information.Model.ProtocalVersion == ProtocalVersion.Version2)
                {
                    Brivono.RCPlus.Devices.EssVersion2.AudioConfig config2 = device.Vehicles[vehicleId].Config as Brivono.RCPlus.Devices.EssVersion2.AudioConfig;
                    foreach (KeyValuePair<SoundConfigKeys, Brivono.RCPlus.Devices.SoundConfigItem> kv1 in vehicleSVC.Items)
                    {
                        switch (kv1.Key)
                        {
                            case SoundConfigKeys.OverloadSupported:
                                {
                                    if (config2.OverloadSupported != (bool)kv1.Value.Value)
                                    {
                                        throw new Exception("配置项 OverloadSupported 跟预期不一致。");
                                    }
                                }
                                break;
                            case SoundConfigKeys.BrakeVolume:
                                {
                                    if (config2.BrakeVolume != (byte?)kv1.Value.Value)
                                    {
                                        throw new Exception("配置项 BrakeVolume 跟预期不一致。");
                                    }
                                }
                                break;
                            case SoundConfigKeys.TurboVolume:
                                {
                                    if (config2.TurboVolume != (byte?)kv1.Value.Value)
                                    {
                                        throw new Exception("配置项 TurboVolume 跟预期不一致。");
                                    }
                                }
                                break;
                            case SoundConfigKeys.CustomVolume:
                                {
                                    if (config2.CustomVolume != (byte?)kv1.Value.Value)
                                    {
                                        throw new Exception("配置项 CustomVolume 跟预期不一致。");
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            // A final reload leaves the device's vehicle objects holding the stored values for the
            // caller.
            device.ReloadAllVehicles();
        }
    }
}
