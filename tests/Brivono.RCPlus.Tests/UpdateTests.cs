/*
 * Exercises the update and model-data services against a shared StandInWebServer: each test writes
 * files where the server answers a URL (through server.PathOf), calls the service as the program
 * would, and checks the parsed result and, through access.log, that the request went through the
 * TLS tunnel. Model names carry a fresh Guid so that the server files and download caches of
 * different tests never collide. The later tests chain LoadFactory, which serves and loads a
 * factory package, with Connect, which opens a SimulatedModule. They write sounds and
 * configuration to the module and read them back over the protocol.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Brivono.RCPlus.Devices;
using Brivono.RCPlus.Packaging;
using Brivono.RCPlus.Services;
using Xunit;
using static Brivono.RCPlus.Tests.TestFiles;

namespace Brivono.RCPlus.Tests
{
    /// <summary>
    /// Update services and model data: firmware histories, the sound list, factory and
    /// information data of a model, product skins. The device page tests (MainFormTests) drive the
    /// version check event, the firmware download and update, and the speaker list.
    /// </summary>
    [Collection("StandInWebServer")]
    public class UpdateTests
    {
        /// <summary>
        /// Base of the firmware folders that the tests fill through server.PathOf; sub-folders such
        /// as 0004/ hold the history files and the firmware images.
        /// </summary>
        private const string FirmwareUrl = "http://update.example/rcplus/firmware/";
        /// <summary>
        /// Injected by xUnit from the collection fixture, so every test in the collection talks to
        /// the same instance; this is why each test builds its own Guid-based names.
        /// </summary>
        private readonly StandInWebServer server;

        static UpdateTests()
        {
            // Runs once, before the first test of the class; an existing value is kept, otherwise
            // the caches of this run start in an empty temp folder.
            if (Environment.GetEnvironmentVariable(GlobalSettings.DataPathVariable) == null)
            {
                // The N format gives 32 hex digits without hyphens, so each run gets its own
                // folder name.
                Environment.SetEnvironmentVariable(GlobalSettings.DataPathVariable, Path.Combine(Path.GetTempPath(), "rcplus-data-" + Guid.NewGuid().ToString("N")));
            }
        }

        public UpdateTests(StandInWebServer server)
        {
            this.server = server;
        }

        /// <summary>Whether the stand-in served the file (host/path) through its TLS tunnel.</summary>
        private bool ServedOverTls(string file)
        {
            // Reads the whole log on every call and matches one exact line, so scheme, method,
            // host/path without the scheme, and status must all agree; a file fetched only over
            // plain http, or answered with another status, gives false.
            return File.ReadAllLines(Path.Combine(server.Root, "access.log")).Contains("https GET " + file + " 200");
        }

        [Fact]
        public void SoundListFromFileAndWeb()
        {
            // The same itemId links the category entry to its details, and the assertions below
            // look it up in both DicItems maps.
            var itemId = Guid.NewGuid();
            var packageId = Guid.NewGuid();
            var doc = new SoundListDocument
            {
                Categories = new[] { new SoundCategory { Id = "cars", Name = "Cars", FriendlyNameCN = "汽车", Items = new[] { new SoundItem { Id = itemId, Name = "V8" } } } },
                Items = new[] { new SoundItemDetails { Id = itemId, Name = "V8", Description = "低音", Publisher = "Brivono" } },
            };
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            // The header values written here are the ones each loaded copy must give back through
            // the out parameters.
            doc.SaveToJsonFile(file, packageId, "list", "desc", "pub", 5, new DateTime(2022, 1, 2, 3, 4, 5));
            // Copying the saved file to where the server answers the sound list makes FromWeb read
            // the same bytes as FromJsonFile; true overwrites a copy left by an earlier run.
            File.Copy(file, server.PathOf("http://update.vendor.example/rcplus/sound/list.json"), true);

            Guid id;
            string name, desc, publisher;
            int revision;
            DateTime timestamp;
            // Both loads run before the loop and write the same out variables, so the header
            // assertions check the values left by FromWeb, the last to write them, while the
            // category and item assertions check each loaded document.
            foreach (var loaded in new[]
            {
                SoundListDocument.FromJsonFile(file, out id, out name, out desc, out publisher, out revision, out timestamp),
                SoundListDocument.FromWeb(out id, out name, out desc, out publisher, out revision, out timestamp),
            })
            {
                Assert.Equal(packageId, id);
                Assert.Equal("list", name);
                Assert.Equal(5, revision);
                Assert.Equal(new DateTime(2022, 1, 2, 3, 4, 5), timestamp);
                Assert.Equal("汽车", loaded.Categories.Single().FriendlyNameCN);
                Assert.Equal("V8", loaded.Categories.Single().DicItems[itemId].Name);
                Assert.Equal("低音", loaded.DicItems[itemId].Description);
            }
            // Only FromWeb goes through the server, so this line proves that the web load was
            // fetched over TLS.
            Assert.True(ServedOverTls("update.vendor.example/rcplus/sound/list.json"));
        }

        /// <summary>
        /// Writes a factory zip, holding the information JSON of the given revision and a two-byte
        /// v0.bin entry, at the model's zip URL. Returns the local path so the caller can delete it
        /// and prove that a later load comes from the cache.
        /// </summary>
        private string ServeFactoryZip(string model, int revision)
        {
            string file = server.PathOf("http://update.example/rcplus/model/" + model + ".zip");
            File.WriteAllBytes(file, Zip(new Dictionary<string, byte[]>
            {
                { "package.json", InformationJson(revision, null) },
                { "v0.bin", new byte[] { 4, 5 } },
            }));
            return file;
        }

        [Fact]
        public void ModelInformationFactoryDataAndSkin()
        {
            // A fresh model name per run keeps this test's server files and cache apart from every
            // other test.
            string model = "sim." + Guid.NewGuid().ToString("N");
            string root = "http://update.rcplus.example/rcplus/model/" + model + "/";
            // Three files under the model folder: package.json at revision 3 naming icon24.png, a
            // 5x2 icon, and the skin zip that GetSkin reads.
            File.WriteAllBytes(server.PathOf(root + "package.json"), InformationJson(3, "icon24.png"));
            File.WriteAllBytes(server.PathOf(root + "icon.png"), Png(5));
            File.WriteAllBytes(server.PathOf(root + "skin.zip"), SkinZip());

            // LoadData fetches package.json over TLS; the revision and the factory model id
            // checked below come from InformationJson.
            var info = DeviceInformationData.LoadData(model);
            Assert.True(ServedOverTls("update.rcplus.example/rcplus/model/" + model + "/package.json"));
            Assert.Equal(3, info.Package.Revision);
            Assert.Equal(0x10u, info.FactoryData.Model.Id);
            Assert.Equal(new Size(5, 2), info.GetIcon().Size);
            // No icon24 on the server: the default image.
            Assert.NotNull(DeviceInformationData.GetModelIcon24(model));
            using (var skin = info.GetSkin())
            {
                Assert.Equal("bg.png", skin.Background);
                Assert.Equal(new Size(8, 8), skin.BackgroundImage.Size);
                var button = skin.Buttons.Single();
                // Written and read back at the same place, relative to the background.
                Assert.Equal(new Rectangle(10, 20, 30, 40), button.Bounds);
                Assert.Equal(new Size(3, 3), button.Image.Size);
                Assert.Equal(new Size(4, 4), button.ImageChecked.Size);
            }

            // The factory zip is served at the same revision 3 as the information package, and
            // only after the information has been loaded.
            string served = ServeFactoryZip(model, 3);
            // WorkerReportsProgress is set because Load receives the worker, and
            // BackgroundWorker.ReportProgress throws when it is false.
            var bw = new BackgroundWorker { WorkerReportsProgress = true };
            var package = DeviceFactoryData.Load(model, bw);
            Assert.True(ServedOverTls("update.example/rcplus/model/" + model + ".zip"));
            Assert.Equal(3, package.Revision);
            File.Delete(served);
            // Second load comes from the cache.
            package = DeviceFactoryData.Load(model, bw);
            var factory = (DeviceFactoryData)package.Payload;
            // The v0.bin entry is read from the cached package: entry 0 holds the bytes 4, 5
            // written by ServeFactoryZip.
            Assert.Equal(new byte[] { 4, 5 }, factory.LoadVehicleConfigRaw(package)[0]);
        }

        [Fact]
        public void FactoryDataOfUnknownRevisionIsCachedUnderItsOwn()
        {
            // No information package on the server: the revision is not known before downloading.
            string model = "sim." + Guid.NewGuid().ToString("N");
            string served = ServeFactoryZip(model, 8);
            var bw = new BackgroundWorker { WorkerReportsProgress = true };
            // The first load has to download the zip and learn revision 8 from the package.json
            // inside it.
            Assert.Equal(8, DeviceFactoryData.Load(model, bw).Revision);
            File.Delete(served);
            // The server copy is gone, yet the same revision comes back, so the cache was filed
            // under revision 8 and found again without the server.
            Assert.Equal(8, DeviceFactoryData.Load(model, bw).Revision);
        }

        [Fact]
        public void ModelInformationFromVersionedPackageInDeviceFolder()
        {
            string model = "sim." + Guid.NewGuid().ToString("N");
            // Local packages are looked up under the startup folder in data/devices, named
            // model.revision.zip; the folder may not exist yet in a test run.
            string dir = Path.Combine(GlobalSettings.StartupPath, "data", "devices");
            Directory.CreateDirectory(dir);
            // The .4 in the file name matches revision 4 in the package.json written inside it.
            string file = Path.Combine(dir, model + ".4.zip");
            File.WriteAllBytes(file, Zip(new Dictionary<string, byte[]> { { "package.json", InformationJson(4, null) } }));
            try
            {
                // Nothing on the server: the local file is the only source.
                Assert.Equal(4, DeviceInformationData.LoadData(model).Package.Revision);
            }
            finally
            {
                // Deleted even on failure, since the startup folder is not a temp folder and
                // outlives the run.
                File.Delete(file);
            }
        }

        [Fact]
        public void SpeakerChannelsParseUnderCommaCulture()
        {
            var id = Guid.NewGuid();
            // The channels are written with a dot as decimal separator; the test proves that they
            // are parsed without the current culture.
            File.WriteAllText(server.PathOf("http://update.example/rcplus/config/soundboxs.xml"),
                "<soundboxs version=\"1.0\" xmlns=\"http://schemas.belvotec.com/rcplus/2014\"><soundbox id=\"" + id +
                "\"><manufacturer>Acme</manufacturer><model>B1</model><leftChannel>0.5</leftChannel><rightChannel>1.25</rightChannel><description>x</description></soundbox></soundboxs>");
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma for decimals and a dot for grouping, so a culture-dependent parse
            // would not give 0.5 and 1.25.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var box = ConfigService.Default.GetSoundBoxs()[id];
                Assert.Equal(0.5f, box.LeftChannel);
                Assert.Equal(1.25f, box.RightChannel);
            }
            finally
            {
                // Restored in finally so the culture does not leak into later tests on the same
                // thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void VersionHistoryRules()
        {
            var versions = VersionHistory.FromXmlString(History(Item("2.0.0.0", "bogus", "Unknown", "never"), Item("1.10.0.0", "Beta"), Item("1.9.0.0")));
            // Values come back ordered by Version, not by text: 1.10 follows 1.9 even though it
            // sorts first as a string.
            Assert.Equal(new[] { "1.9.0.0", "1.10.0.0", "2.0.0.0" }, versions.Values.Select(v => v.VersionString));
            var beta = versions[new Version(1, 10, 0, 0)];
            Assert.Equal(VersionStage.Beta, beta.Stage);
            Assert.Equal("d 1.10.0.0", beta.Description);
            Assert.Equal(new DateTime(2021, 2, 3, 4, 5, 6), beta.Timestamp);
            var odd = versions[new Version(2, 0, 0, 0)];
            Assert.Equal(VersionStage.Release, odd.Stage);
            Assert.Equal(ChangeType.NoData, odd.Logs[0].Type);
            Assert.Equal(new DateTime(1970, 1, 1), odd.Timestamp);
            Assert.Throws<FormatException>(() => VersionHistory.FromXmlString(History().Replace("1.0", "2.0")));
            // There are two failure kinds: a changed version text raises FormatException, and a
            // root element of another name raises a plain Exception. Assert.Throws checks the
            // exact type, so a subclass would fail these lines.
            Assert.Throws<Exception>(() => VersionHistory.FromXmlString("<other/>"));

            // JSON round trip: enums by name, versions ordered, a repeated version keeps the last.
            var doc = new VersionDocument();
            // Adding in reverse order checks that the document puts the versions in order itself.
            doc.AddRange(versions.Values.Reverse());
            doc.Add(new VersionHistory(new Version(1, 9, 0, 0), VersionStage.Alpha, "again", "f", DateTime.Now));
            var packageId = Guid.NewGuid();
            string json = doc.ToJsonString(packageId, "n", "d", "p", 2, DateTime.Now);
            // Enums are written by name, so the JSON holds quoted strings rather than numbers.
            Assert.Contains("\"BugFixed\"", json);
            Assert.Contains("\"Alpha\"", json);
            Guid id;
            string name, desc, publisher;
            int revision;
            DateTime timestamp;
            var back = VersionDocument.FromJsonString(json, out id, out name, out desc, out publisher, out revision, out timestamp);
            Assert.Equal(packageId, id);
            Assert.Equal(new[] { "1.9.0.0", "1.10.0.0", "2.0.0.0" }, back.Values.Select(v => v.VersionString));
            Assert.Equal(VersionStage.Alpha, back[new Version(1, 9, 0, 0)].Stage);
            Assert.Equal(ChangeType.BugFixed, back[new Version(1, 10, 0, 0)].Logs[0].Type);
        }

        [Fact]
        public void LocalizedHistoryIsPreferred()
        {
            // EssPro2's histories live under 0004: a neutral file with one item and a zh-CN file
            // with two.
            string baseUrl = FirmwareUrl + "0004/";
            File.WriteAllText(server.PathOf(baseUrl + "history.xml"), History(Item("1.0.0.0")));
            File.WriteAllText(server.PathOf(baseUrl + "history.zh-CN.xml"), History(Item("1.0.0.0"), Item("1.1.0.0")));
            // Asking for zh-CN gives two items, so the localized file is tried before the neutral
            // one.
            Assert.Equal(2, FirmwareService.Default.GetVersions(FirmwareId.EssPro2, new CultureInfo("zh-CN")).Count);
            Assert.Equal(new Version(1, 1, 0, 0), FirmwareService.Default.GetLastedVersion(FirmwareId.EssPro2, new CultureInfo("zh-CN")).Version);
            // fr-FR has no file of its own, so this service, built on another base Uri, falls back
            // to the neutral history with its single item.
            Assert.Single(new RcxServices(new Uri("http://api.example/rcplus/")).GetVersions(FirmwareId.EssPro2, new CultureInfo("fr-FR")));
            // Nothing is served for EssOne, so the call throws, and its message carries the HTTP
            // status name NotFound.
            var error = Assert.Throws<Exception>(() => FirmwareService.Default.GetVersions(FirmwareId.EssOne));
            Assert.Contains("NotFound", error.Message);
        }

        [Fact]
        public void FirmwareImageComesOverTls()
        {
            File.WriteAllText(server.PathOf(FirmwareUrl + "0003/history.xml"), History(Item("1.2.0.0")));
            File.WriteAllBytes(server.PathOf(FirmwareUrl + "0003/fw-1.2.0.0.bin"), Pcm);
            var version = FirmwareService.Default.GetLastedVersion(FirmwareId.EssOneX);
            Assert.Equal(Pcm, FirmwareService.Default.GetFirmware(FirmwareId.EssOneX, version));
            Assert.True(ServedOverTls("update.example/rcplus/firmware/0003/fw-1.2.0.0.bin"));
        }

        /// <summary>Connects a module as DeviceManager connects a serial port.</summary>
        private static SoundDevice Connect(SimulatedModule module)
        {
            // The module's end point takes the place of the serial port. Create receives the
            // system info read over the same protocol, and the cast holds only when it yields a
            // SoundDevice.
            var protocal = new Protocal(module.EndPoint);
            return (SoundDevice)SoundDevice.Create(protocal, protocal.GetSystemInfo());
        }

        private static IBackgroundWorker Worker()
        {
            // Wraps a progress-reporting BackgroundWorker in the IBackgroundWorker that WriteAudio
            // takes.
            return new SimpleBackgroundWorker(new BackgroundWorker { WorkerReportsProgress = true });
        }

        /// <summary>A sound package with engine, brake and custom tracks; its settings set the turbo volume.</summary>
        private static byte[] Rcx(Guid id, string name, bool licence)
        {
            // The sound is built on disk by TestFiles.Sound and read into memory; the test that
            // passes false for licence expects WriteAudio to ask for a licence file.
            return File.ReadAllBytes(Sound(id, name, null, 1, licence, VehicleTypes.Car, SoundComponentType.EngineLoop, SoundComponentType.Brake, SoundComponentType.Custom));
        }

        /// <summary>Serves a factory package holding the sound and the settings, loads it as the program does.</summary>
        private Package LoadFactory(byte[] rcx, out string extracted, DeviceFactoryData.ConfigData config = null, Dictionary<string, string> settings = null)
        {
            string model = "sim." + Guid.NewGuid().ToString("N");
            // The folder the load unpacks to, under RCPlusFiles/Models and named model.revision;
            // the .1 suffix matches the revision the factory package carries.
            extracted = Path.Combine(GlobalSettings.Default.RCPlusFiles, "Models", model + ".1");
            File.WriteAllBytes(server.PathOf("http://update.example/rcplus/model/" + model + ".zip"), FactoryZip(rcx, config, settings));
            return DeviceFactoryData.Load(model, new BackgroundWorker { WorkerReportsProgress = true });
        }

        [Theory]
        [InlineData("pro")]
        [InlineData("onex")]
        [InlineData("pro2")]
        public void WriteFactorySoundToModule(string model)
        {
            var id = Guid.NewGuid();
            string extracted;
            // The name mixes Latin and Chinese text, so it must survive the write to the module
            // and the read back unchanged.
            var package = LoadFactory(Rcx(id, "V8 引擎", true), out extracted);
            var factory = (DeviceFactoryData)package.Payload;
            var audios = factory.LoadAudios(package);
            // Read from the extracted folder, LoadAudios must find the same single sound id as in
            // the package.
            Assert.Equal(new[] { id }, factory.LoadAudios(extracted)[0].Keys);
            using (var module = new SimulatedModule(model, "--accept-licence"))
            using (var device = Connect(module))
            {
                // Before the write, exactly one package counts as new on the module.
                Assert.Single(DeviceFactoryData.GetNewPackages(device, 0, audios[0]));

                DeviceFactoryData.WriteAudio(Worker(), device, audios, false, false);

                // Reloaded so that the vehicle list shows what the module stores now, not the
                // state read before the write.
                device.ReloadAllVehicles();
                var slots = device.Vehicles[0].SoundComponents;
                // The sound has three components (engine, brake, custom), and every slot it fills
                // must carry its id and name.
                Assert.Equal(3, slots.Count(c => c.Id == id && c.Name == "V8 引擎"));
                // What the module now holds is what the package would write: nothing new.
                Assert.Empty(DeviceFactoryData.GetNewPackages(device, 0, audios[0]));
                // Generation 1 takes the tracks only; the sound's settings go to generations 2 and 3.
                var config = device.Vehicles[0].Config;
                // The config type depends on the generation, so pro casts to the EssVersion1 type
                // and the others to EssVersion2.
                if (model == "pro") Assert.Null(((Devices.EssVersion1.AudioConfig)config).VolumeTurbo);
                else Assert.Equal(60, (int)((Devices.EssVersion2.AudioConfig)config).TurboVolume);
            }
        }

        [Fact]
        public void LicenceFromSettingsMissingOrRefused()
        {
            var id = Guid.NewGuid();
            // The extracted path is discarded because this test does not need it.
            var package = LoadFactory(Rcx(id, "No licence", false), out _);
            var audios = ((DeviceFactoryData)package.Payload).LoadAudios(package);
            using (var module = new SimulatedModule("onex"))
            using (var device = Connect(module))
            {
                // The message is matched exactly, so any change to its wording breaks this line.
                Assert.Equal("License data is missing.", Assert.Throws<Exception>(() => DeviceFactoryData.WriteAudio(Worker(), device, audios, false, true)).Message);

                // The licence path depends on both the device id and the sound id, and its
                // directory is created here before the file is written.
                string licence = GlobalSettings.Default.GetLicenseFile(device.Id, id);
                Directory.CreateDirectory(Path.GetDirectoryName(licence));
                // Any bytes serve here, since the outcome depends only on how the module was
                // started.
                File.WriteAllBytes(licence, new byte[] { 1, 2, 3 });
                // The module refuses every licence unless started with its test switch.
                Assert.Equal(ErrorCodeEnum.APIIsNotLicensed, Assert.Throws<DeviceLicenseException>(() => DeviceFactoryData.WriteAudio(Worker(), device, audios, false, true)).ErrorCode);
            }
            // A second module, started with --accept-licence: the same licence now lets the write
            // through.
            using (var module = new SimulatedModule("onex", "--accept-licence"))
            using (var device = Connect(module))
            {
                // Computed again for the device of the new connection.
                string licence = GlobalSettings.Default.GetLicenseFile(device.Id, id);
                Directory.CreateDirectory(Path.GetDirectoryName(licence));
                File.WriteAllBytes(licence, new byte[] { 1, 2, 3 });
                DeviceFactoryData.WriteAudio(Worker(), device, audios, false, true);
                device.ReloadAllVehicles();
                Assert.Contains(device.Vehicles[0].SoundComponents, c => c.Id == id);
            }
        }

        [Theory]
        [InlineData("pro")]
        [InlineData("onex")]
        [InlineData("pro2")]
        public void WriteFactoryConfigToModule(string model)
        {
            // Values read back below in every generation; the throttle and battery values are
            // checked only for generations 2 and 3.
            var config = new DeviceFactoryData.ConfigData
            {
                GearboxAfterSpeedPercent = 70,
                GearboxUpSpeedDelay = 300,
                OverloadDelay = 1200,
                BatteryHighVoltageLimit = 8.4f,
                ThrottleMaximum = 1900,
                ThrottleNeutralPoint = 1500,
                ThrottleMinimum = 1100,
            };
            // The settings supply the turbo and brake volumes that generations 2 and 3 read back
            // as 60 and 40.
            var package = LoadFactory(Rcx(Guid.NewGuid(), "cfg", true), out _, config, new Dictionary<string, string> { { "TurboVolume", "60" }, { "Brake_VolumePercentage", "40" } });
            using (var module = new SimulatedModule(model))
            {
                // The writing connection is disposed before the read, so the read-back cannot see
                // values cached by the writer.
                using (var device = Connect(module))
                {
                    DeviceFactoryData.WriteConfig(device, (DeviceFactoryData)package.Payload);
                }
                // Read back from the module over a new connection.
                using (var device = Connect(module))
                {
                    var audio = device.Vehicles[0].Config;
                    if (model == "pro")
                    {
                        var v1 = (Devices.EssVersion1.AudioConfig)audio;
                        Assert.Equal(300, v1.GearboxConfig.ShiftUpDelay);
                        Assert.Equal(70, v1.GearboxConfig.ShiftFinishSpeedPercent);
                        Assert.Equal(1200, v1.OverloadDelay);
                        // Generation 1 takes the gearbox and overload only: the vehicle's settings
                        // and the battery limit stay as they were.
                        Assert.Null(v1.VolumeTurbo);
                        Assert.Null(v1.VolumeBrake);
                        Assert.Equal(25f, ((Devices.EssVersion1.DeviceConfig)device.Config).BatteryHighVoltageThreshold);
                        // Ends the test for pro, since a generation 1 module has no EssVersion2
                        // config to check.
                        return;
                    }
                    var v2 = (Devices.EssVersion2.AudioConfig)audio;
                    Assert.Equal(300, v2.Gearbox.ShiftUpDelay);
                    Assert.Equal(70, v2.Gearbox.ShiftFinishSpeedPercent);
                    Assert.Equal(1200, v2.OverloadDelay);
                    Assert.Equal(60, (int)v2.TurboVolume);
                    Assert.Equal(40, (int)v2.BrakeVolume);
                    var system = (Devices.EssVersion2.DeviceConfig)device.Config;
                    Assert.Equal(1900, system.ThrottleMaximum);
                    Assert.Equal(1100, system.ThrottleMinimum);
                    // The limit comes back as a float, in which 8.4 is not exact, so it is
                    // compared to 2 decimal places.
                    Assert.Equal(8.4f, system.BatteryHighVoltageLimit.Value, 2);
                }
            }
        }
    }
}
