/*
 * Exercises the device stack end to end. Each test starts a SimulatedModule and offers its serial
 * endpoint to the shared DeviceManager. It waits for DeviceAdded or DeviceAddFailed, then drives
 * the opened SoundDevice and checks what the module reports back. Dispose scans with no ports
 * after every test, so no connection carries into the next. The later tests use no module:
 * FakeLink answers payloads through a function, so framing, error replies, 128-byte multi-block
 * transfers and config layouts are checked in memory. Fill and Sample set the configs' members by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Brivono.RCPlus.Devices;
using Brivono.RCPlus.Devices.EssVersion1.Messaging;
using Brivono.RCPlus.Devices.EssVersion2.Messaging;
using Brivono.RCPlus.IO;
using Brivono.RCPlus.Protocals.Messaging;
using Xunit;

namespace Brivono.RCPlus.Tests
{
    /// <summary>
    /// With DisableParallelization, xUnit runs this collection on its own, not alongside any other
    /// collection.
    /// </summary>
    [CollectionDefinition("DeviceManager", DisableParallelization = true)]
    public class DeviceManagerCollection
    {
    }

    /// <summary>
    /// The device jobs through DeviceManager.Default (a singleton, hence one serial collection)
    /// against the simulated module; each test leaves no device behind.
    /// </summary>
    [Collection("DeviceManager")]
    public class DeviceTests : IDisposable
    {
        private static readonly DeviceManager manager = DeviceManager.Default;
        /// <summary>
        /// The slots every vehicle reports, in this order; the identify test compares each
        /// vehicle's components against it element by element.
        /// </summary>
        private static readonly AudioType[] slots = { AudioType.WsaeF, AudioType.WsaeR, AudioType.IngitionOnOff, AudioType.Ring };

        public void Dispose()
        {
            // An empty port list drops every serial device and failed port.
            manager.RefreshSerialDevice();
        }

        /// <summary>Offers the module's port to DeviceManager; the added entry, or null and the failure.</summary>
        private static DeviceEntry Connect(SimulatedModule module, out string failure)
        {
            DeviceEntry entry = null;
            string failed = null;
            var done = new ManualResetEventSlim();
            // Both handlers filter on this module's port, since the manager may report other
            // ports. Whichever event comes first records its result and releases the wait.
            EventHandler<DeviceAddedEventArgs> added = (s, e) => { if (e.Entry.EndPoint.Id == module.Port) { entry = e.Entry; done.Set(); } };
            EventHandler<DeviceAddFailedEventArgs> fail = (s, e) => { if (e.EndPoint.Id == module.Port) { failed = e.Message; done.Set(); } };
            // Handlers go on before the scan so an early event is not missed; the finally removes
            // them so later scans cannot write into this call's locals.
            manager.DeviceAdded += added;
            manager.DeviceAddFailed += fail;
            try
            {
                manager.RefreshSerialDevice(module.EndPoint);
                // 30 s bounds a slow probe; if no event arrives, the test fails instead of
                // hanging.
                Assert.True(done.Wait(30000), "Neither DeviceAdded nor DeviceAddFailed.");
                // On success failure stays null and entry is set; on failure entry stays null.
                failure = failed;
                return entry;
            }
            finally
            {
                manager.DeviceAdded -= added;
                manager.DeviceAddFailed -= fail;
            }
        }

        private static SoundDevice Connect(SimulatedModule module)
        {
            string failure;
            DeviceEntry entry = Connect(module, out failure);
            Assert.Null(failure);
            // The cast expects every simulated model to open as a SoundDevice.
            return (SoundDevice)manager.OpenDevice(entry);
        }

        /// <summary>The module is unplugged and plugged in again: everything is read anew.</summary>
        private static SoundDevice Reconnect(SimulatedModule module)
        {
            // The empty scan drops the device, so Connect probes it from scratch instead of
            // reusing the cached entry and settings.
            manager.RefreshSerialDevice();
            return Connect(module);
        }

        private static SoundData Sound(string name)
        {
            var sound = new SoundData(Guid.NewGuid(), name);
            // 1300 bytes of a repeating ramp 0-255 (the byte cast wraps at 256) as the EngineLoop
            // track, enough to reduce the free flash measurably.
            sound.Tracks[SoundComponentType.EngineLoop] = new SoundComponent(Enumerable.Range(0, 1300).Select(i => (byte)i).ToArray());
            return sound;
        }

        // ---- 1. connect and identify ----

        [Fact]
        public void SilentPortFails()
        {
            using (var module = new SimulatedModule("pro"))
            {
                // A frozen module gives no answer, so the probe ends in DeviceAddFailed and the
                // port joins the failed list, not the devices.
                module.Freeze();
                string failure;
                Assert.Null(Connect(module, out failure));
                Assert.NotNull(failure);
                Assert.Contains(manager.GetConnectFailedDevices(), f => f.EndPoint.Id == module.Port);
                Assert.Empty(manager.GetDevices());
            }
        }

        [Fact]
        public void ModuleThatGoesAwayIsRemoved()
        {
            using (var module = new SimulatedModule("onex"))
            {
                SoundDevice device = Connect(module);
                DeviceEntry removed = null;
                EventHandler<DeviceRemovedEventArgs> handler = (s, e) => removed = e.Entry;
                manager.DeviceRemoved += handler;
                try
                {
                    // The entry stays listed after Kill until the heartbeat marks the link
                    // invalid.
                    module.Kill();
                    // The heartbeat finds the module silent; the next scan of the same ports drops it.
                    Assert.True(SpinWait.SpinUntil(() => !device.Protocal.BaseDevice.Valid, 10000));
                    // removed is checked right after this call with no wait, so the removal must
                    // be raised within the scan itself.
                    manager.RefreshSerialDevice(module.EndPoint);
                    Assert.Same(device.Information, removed);
                    Assert.Empty(manager.GetDevices());
                    // Opening a removed entry gives null rather than an exception.
                    Assert.Null(manager.OpenDevice(device.Information));
                }
                finally
                {
                    manager.DeviceRemoved -= handler;
                }
            }
        }

        // ---- 2. identify the module, read what it holds ----

        [Theory]
        [InlineData("pro", "ess.vehicle.pro", ProtocalVersion.Version1, 1, 16)]
        [InlineData("onex", "ess.vehicle.onex", ProtocalVersion.Version2, 2, 15)]
        [InlineData("pro2", "ess.vehicle.pro2", ProtocalVersion.Version3, 2, 15)]
        public void ConnectIdentifiesModelAndReadsWhatTheModuleHolds(string model, string key, ProtocalVersion generation, int vehicles, int megabytes)
        {
            // --vehicles sets how many vehicles the module holds; --accept-licence lets it take
            // sound writes, which are refused without it.
            using (var module = new SimulatedModule(model, "--accept-licence --vehicles " + vehicles))
            {
                string failure;
                DeviceEntry entry = Connect(module, out failure);
                Assert.Null(failure);
                Assert.Equal(key, entry.Model.ModelName);
                Assert.Equal(generation, entry.Model.ProtocalVersion);
                Assert.Contains(entry, manager.GetDevices());
                var device = (SoundDevice)manager.OpenDevice(entry);
                Assert.Same(entry, device.Information);
                Assert.True(entry.FirmwareIsValid);
                Assert.Equal(new Version(1, 0, 0), entry.FirmwareVersion);
                Assert.Equal(DeviceConfigVersion.Version1, entry.ConfigVersion);
                Assert.Equal(100, entry.MaxPower);
                Assert.NotNull(device.Config);
                IDeviceFlashInfo flash = device.GetFlashSpaceInfo();
                // megabytes << 20 converts to bytes: 16 gives 16,777,216 and 15 gives 15,728,640,
                // all of it free on a new module.
                Assert.Equal((uint)megabytes << 20, flash.TotalSpace);
                Assert.Equal(flash.TotalSpace, flash.FreeSpace);
                Assert.Equal(vehicles, flash.VehicleCount);
                Assert.Equal(vehicles, entry.VehicleCount);
                Assert.Equal(vehicles, device.Vehicles.Length);
                foreach (Vehicle vehicle in device.Vehicles)
                {
                    Assert.NotNull(vehicle.Config);
                    Assert.Equal(slots, vehicle.SoundComponents.Select(c => c.AudioType).ToArray());
                    // An empty slot reads with Guid.Empty as its id.
                    Assert.All(vehicle.SoundComponents, c => Assert.Equal(Guid.Empty, c.Id));
                }

                // A sound installed on the last vehicle shows in its engine slot only.
                SoundData sound = Sound("V8 引擎");
                // With one vehicle last is 0; with two it is 1, so vehicle 0 must stay empty.
                byte last = (byte)(vehicles - 1);
                device.WriteAudio(null, last, 0, new byte[16], sound, null);
                // The write does not refresh device.Vehicles, hence the reload before checking.
                device.ReloadAllVehicles();
                // The first slot (WsaeF in slots) is where the EngineLoop track shows.
                SoundComponentItem engine = device.Vehicles[last].SoundComponents[0];
                Assert.Equal(sound.Id, engine.Id);
                Assert.Equal(sound.Name, engine.Name);
                // Take(last) covers every vehicle before the written one; with one vehicle it is
                // empty and passes without checking anything.
                Assert.All(device.Vehicles.Take(last), v => Assert.Equal(Guid.Empty, v.SoundComponents[0].Id));
                Assert.True(device.GetFlashSpaceInfo().FreeSpace < flash.FreeSpace);
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("--multi-rw")]
        public void SoundWithoutLicenceIsRefused(string options)
        {
            // With multi-block transfer the refusal comes wrapped in the write's closing reply.
            using (var module = new SimulatedModule("onex", options))
            {
                SoundDevice device = Connect(module);
                // Both transfer modes must surface the refusal as DeviceLicenseException with the
                // APIIsNotLicensed code.
                var error = Assert.Throws<DeviceLicenseException>(() => device.WriteAudio(null, 0, 0, new byte[16], Sound("x"), null));
                Assert.Equal(ErrorCodeEnum.APIIsNotLicensed, error.ErrorCode);
                device.ReloadAllVehicles();
                // A refused write leaves the slot empty.
                Assert.Equal(Guid.Empty, device.Vehicles[0].SoundComponents[0].Id);
            }
        }

        // ---- 3. change settings ----

        [Theory]
        [InlineData("pro", "")]
        [InlineData("pro2", "")]
        [InlineData("onex", "--multi-rw")]
        public void SettingsSurviveReconnect(string model, string options)
        {
            using (var module = new SimulatedModule(model, options))
            {
                SoundDevice device = Connect(module);
                // Multi-block transfer is on only for modules started with --multi-rw, the only
                // non-empty option used here.
                Assert.Equal(options != "", ((Protocal)device.Protocal).IsSupportedMultiRW);
                // dynamic sets members by name on whichever generation's config class this is; the
                // casts give each property the type it expects.
                dynamic config = device.Config;
                config.Volume = (byte)7;
                config.BatteryLowVoltageThreshold = 4.8f;
                device.SaveConfig();
                dynamic audio = device.Vehicles[0].Config;
                audio.OverloadDelay = (ushort)321;
                device.Vehicles[0].SaveConfig();

                // Saving again writes back what was read, unchanged.
                device = Reconnect(module);
                device.ChangeName("Garage 7");
                config = device.Config;
                config.Volume = (byte)8;
                // This session changes only the name and volume, so the threshold and overload
                // delay read after reconnecting must be the values the first session saved.
                device.SaveSettings();

                device = Reconnect(module);
                Assert.Equal("Garage 7", device.Information.FriendlyName);
                config = device.Config;
                Assert.Equal(8, (int)config.Volume);
                // Precision 3 allows rounding of 4.8 through the device encoding.
                Assert.Equal(4.8f, (float)config.BatteryLowVoltageThreshold, 3);
                audio = device.Vehicles[0].Config;
                Assert.Equal(321, (int)audio.OverloadDelay);
            }
        }

        /// <summary>
        /// A generation-1 save writes over the block read from the module: the speeds (0-7) and
        /// torque parameters (132-171) it does not hold stay erased, and the longest torque delay
        /// gives the largest speed word (0xE6).
        /// </summary>
        [Fact]
        public void SavedV1AudioSettingsKeepTheModulesBytes()
        {
            using (var module = new SimulatedModule("pro"))
            {
                SoundDevice device = Connect(module);
                ((Devices.EssVersion1.AudioConfig)device.Vehicles[0].Config).TorqueDelay = 200;
                // Reading the block back raw shows the bytes as stored, not as the config class
                // decodes them.
                device.Vehicles[0].SaveConfig();
                byte[] raw = new Version1Actions((Protocal)device.Protocal).ReadAudioConfigRaw(0);
                // Offset 0xE5 (229) holds the torque delay in one byte.
                Assert.Equal(200, raw[0xE5]);
                // 50 bytes must still be erased 0xFF: 8 at 0-7, 40 at 132-171 and 2 at 0xE6-0xE7.
                Assert.Equal(Enumerable.Repeat((byte)0xFF, 50), raw.Take(8).Concat(raw.Skip(132).Take(40)).Concat(raw.Skip(0xE6).Take(2)));
            }
        }

        // ---- 4. the other calls ----

        [Theory]
        [InlineData("pro")]
        [InlineData("onex")]
        [InlineData("pro2")]
        public void CommandsReachTheModule(string model)
        {
            using (var module = new SimulatedModule(model))
            {
                SoundDevice device = Connect(module);
                var protocal = (Protocal)device.Protocal;
                Assert.Equal(1500, device.GetThrottlePosition(1));
                device.SetStorageWriteProtected(true);
                Assert.True(device.GetStorageWriteProtected());
                device.SetStorageWriteProtected(false);
                Assert.False(device.GetStorageWriteProtected());
                HardwareInfo hardware = device.GetHardwareInfo();
                Assert.True(hardware.CrystalState);
                Assert.Equal(7.4f, hardware.PowerAmplifier, 3);

                var info = new DeviceInfo(Guid.NewGuid(), "Brivono", "Sim", 3, "SN-0001", new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc))
                {
                    ModelId = 7, ModelName = device.Information.Model.ModelName, VehicleType = VehicleTypes.Boat, DefaultLanguage = "en-US",
                };
                device.WriteDeviceInfo(info);
                DeviceInfo back = SoundDevice.ReadDeviceInfo(protocal);
                // 3u and 7u match the unsigned RegionId and ModelId, since boxed int and uint are
                // never equal. Comparing whole arrays reports every field that differs in one
                // message.
                Assert.Equal(new object[] { info.ISN, "Brivono", "Sim", 3u, "SN-0001", info.Timestamp, 7u, info.ModelName, VehicleTypes.Boat, "en-US" },
                    new object[] { back.ISN, back.Manufacturer, back.ModelFriendlyName, back.RegionId, back.SerialNumber, back.Timestamp, back.ModelId, back.ModelName, back.VehicleType, back.DefaultLanguage });
                // The region (channel) code is fixed once written.
                Assert.ThrowsAny<Exception>(() => device.WriteDeviceInfo(new DeviceInfo(info.ISN, "Brivono", "Sim", 4, "SN-0001", null)));

                // Never-written audio config reads raw as erased flash.
                byte[] raw = device is SoundDeviceV1
                    ? new Version1Actions(protocal).ReadAudioConfigRaw(0)
                    : protocal.DoAction<ReadAudioConfigRawAction, byte[]>((byte)0);
                // Generation 1 reads through Version1Actions and later ones through
                // ReadAudioConfigRawAction; either way 512 bytes of 0xFF.
                Assert.Equal(Enumerable.Repeat((byte)0xFF, 512), raw);

                var actions = new Version1Actions(protocal);
                // The same Version1Actions switch is used for every generation; the protocol must
                // report the mode after each command.
                actions.RunToBootLoader();
                Assert.True(protocal.IsBootLoader());
                actions.RunToApplication();
                Assert.False(protocal.IsBootLoader());
            }
        }

        [Theory]
        [InlineData("onex")]
        [InlineData("pro2")]
        public void FileSystemCommandsReachTheModule(string model)
        {
            using (var module = new SimulatedModule(model, "--accept-licence"))
            {
                SoundDevice device = Connect(module);
                var protocal = (Protocal)device.Protocal;
                // The system config the device holds must equal, byte for byte, the raw block read
                // straight from the module.
                Assert.Equal(device.Config.ToBytes(DeviceConfigVersion.Version1), protocal.DoAction<ReadSystemConfigRawAction, byte[]>());
                uint free = device.GetFlashSpaceInfo().FreeSpace;
                // dynamic binds AudioDelete and FlashFormat at run time on whatever generation
                // class the device is.
                dynamic generation = device;

                device.WriteAudio(null, 0, 0, new byte[16], Sound("a"), null);
                device.ReloadAllVehicles();
                Assert.NotEqual(Guid.Empty, device.Vehicles[0].SoundComponents[0].Id);
                generation.AudioDelete((byte)0, AudioType.Engine);
                // There is no reload before this check, so the delete itself must clear the cached
                // slot.
                Assert.Equal(Guid.Empty, device.Vehicles[0].SoundComponents[0].Id);

                device.WriteAudio(null, 0, 0, new byte[16], Sound("b"), null);
                Assert.True(device.GetFlashSpaceInfo().FreeSpace < free);
                generation.FlashFormat();
                // Formatting restores the free space measured before both writes.
                Assert.Equal(free, device.GetFlashSpaceInfo().FreeSpace);

                device.ProduceCommand(1000);
                // ReadLine takes the module's next output line, which must echo the command and
                // its argument.
                Assert.Equal("produce 1000", module.ReadLine());
            }
        }

        /// <summary>
        /// A firmware update (DeviceFactoryData.UpdateFirmware) cancelled while the module restarts
        /// into its bootloader: it stays there, nothing written. The module's port is one
        /// SerialPort.GetPortNames lists.
        /// </summary>
        [Fact]
        public void FirmwareUpdateCancelledInBootloaderWritesNothing()
        {
            using (var module = new SimulatedModule("onex", "", true))
            {
                SoundDevice device = Connect(module);
                var messages = new List<string>();
                var bw = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
                // Cancelling when the bootloader wait message appears stops the update between the
                // restart and the write.
                bw.ProgressChanged += (s, e) => { messages.Add((string)e.UserState); if (((string)e.UserState).StartsWith("Wait for reboot to Bootloader")) bw.CancelAsync(); };
                DeviceFactoryData.UpdateFirmware(new SimpleBackgroundWorker(bw), device, new byte[3000], device.Information.FirmwareVersion, true);
                Assert.Equal("正在刷写固件", messages[0]);
                Assert.Contains(messages, m => m.StartsWith("Wait for reboot to Bootloader"));
                Assert.DoesNotContain(messages, m => m.StartsWith("write finished"));
                // The module reports it is in its bootloader.
                Assert.Equal("bootloader", module.ReadLine());
                // Reconnecting finds the firmware invalid, since nothing was written after the
                // restart.
                Assert.False(Connect(module).Information.FirmwareIsValid);
            }
        }

        /// <summary>
        /// A firmware update of a module whose port SerialPort.GetPortNames does not list fails
        /// before anything is done: the module stays connected.
        /// </summary>
        [Fact]
        public void FirmwareUpdateOfUnlistedPortKeepsTheModule()
        {
            using (var module = new SimulatedModule("onex"))
            {
                SoundDevice device = Connect(module);
                var bw = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true };
                var error = Assert.ThrowsAny<Exception>(() => DeviceFactoryData.UpdateFirmware(new SimpleBackgroundWorker(bw), device, new byte[3000], device.Information.FirmwareVersion, true));
                Assert.Contains(module.Port, error.Message);
                // The error names the port, and the manager still returns the same open device.
                Assert.Same(device, manager.OpenDevice(device.Information));
            }
        }

        // ---- the rules the jobs rest on ----

        /// <summary>A link that answers each request payload through a function.</summary>
        private sealed class FakeLink : IBaseDevice
        {
            private readonly Func<byte[], byte[]> answer;

            public FakeLink(Func<byte[], byte[]> answer)
            {
                this.answer = answer;
            }

            /// <summary>
            /// Every request is recorded in order, trimmed to count, so tests can check block
            /// positions and payloads.
            /// </summary>
            public List<byte[]> Sent = new List<byte[]>();
            /// <summary>
            /// Always open and valid, so the protocol never reopens or drops this link.
            /// </summary>
            public bool IsOpen { get { return true; } }
            public void Open() { }
            public void Close() { }
            public int RequestTimeout { get; set; }
            public bool Valid { get { return true; } }

            public void Request(byte[] data, int count, out byte[] received, out int receivedCount, int retryCount = 0)
            {
                // Only the first count bytes are the request; the rest of the buffer is ignored.
                byte[] request = data.Take(count).ToArray();
                Sent.Add(request);
                received = answer(request);
                receivedCount = received.Length;
            }
        }

        [Fact]
        public void FramesCarryLengthCounterAndChecksum()
        {
            // F1 0E, u16 big-endian length (payload + 6), payload, counter, XOR of all before.
            var build = typeof(SerialPortDevice).GetMethod("WriteToSendBuffer", BindingFlags.NonPublic | BindingFlags.Static);
            var buffer = new byte[590];
            int length = (int)build.Invoke(null, new object[] { buffer, new byte[] { 0x4B }, 1 });
            byte[] request = buffer.Take(length).ToArray();
            // Length 0x0007 is 1 payload byte + 6; checksum F1^0E^00^07^4B^00 = B3.
            Assert.Equal(new byte[] { 0xF1, 0x0E, 0x00, 0x07, 0x4B, 0x00, 0xB3 }, request);

            // Probe bytes, a frame split over two reads, a bad checksum, a bad length, a reply.
            byte[] reply = { 0xF1, 0x0E, 0x00, 0x08, 0xCB, 0x01, 0x05, 0x00 };
            // Same rule for the reply: length 8 is the 2-byte payload CB 01 + 6, counter 5, then
            // the XOR of the first seven bytes.
            reply[7] = (byte)reply.Take(7).Aggregate(0, (x, b) => x ^ b);
            byte[] corrupt = (byte[])request.Clone();
            // A changed payload byte makes the stored checksum wrong, so the parser must drop this
            // copy.
            corrupt[4] = 0x4C;
            // The bad-length header claims 2, below the 6 bytes the framing alone takes, so the
            // parser must skip it and resync on the reply's F1 0E.
            byte[] stream = new byte[] { 0xAA, 0xAA }.Concat(request).Concat(corrupt).Concat(new byte[] { 0xF1, 0x0E, 0x00, 0x02 }).Concat(reply).ToArray();
            var parser = new FrameParser();
            // The first read holds AA AA F1 0E 00 and ends midway through the length field, so the
            // parser must keep partial input until the rest arrives.
            parser.Input(stream, 0, 5);
            parser.Input(stream, 5, stream.Length - 5);
            Frame[] frames = parser.Frames.ToArray();
            Assert.Equal(new[] { new byte[] { 0x4B }, new byte[] { 0xCB, 0x01 } }, frames.Select(f => f.Content));
            // The counter is the byte after the payload: 5 in the reply.
            Assert.Equal(5, frames[1].Counter);
        }

        [Theory]
        [InlineData(ErrorCodeEnum.InvalidRequest, false)]
        [InlineData(ErrorCodeEnum.APIIsNotLicensed, true)]
        public void ErrorRepliesRaiseDeviceExceptions(ErrorCodeEnum code, bool licence)
        {
            // A plain error reply, and the same reply wrapped in a multi-block read's data and in
            // a multi-block write's closing reply.
            byte[] reply = { 0x29, (byte)code, 0 };
            // Multi-read requests (0x77) get the error inside an F7 reply. Write blocks (0x76) get
            // a bare F6 while carrying data and the error only on the closing header-only block.
            // Any other request gets the bare error.
            var link = new FakeLink(request => request[0] == 0x77 ? new byte[] { 0xF7 }.Concat(reply).ToArray()
                : request[0] == 0x76 ? new byte[] { 0xF6 }.Concat(request.Length > 4 ? new byte[0] : reply).ToArray() : reply);
            var protocal = new BaseProtocal(new Dictionary<MessageIds, Type>
            {
                { MessageIds.ErrorMessage, typeof(ErrorMessage) },
                { MessageIds.MultiReadResp, typeof(MultiReadResponseMessage) },
                { MessageIds.MultiWriteResp, typeof(MultiWriteResponseMessage) },
            });
            var requests = new Func<AbstractResponseMessage>[]
            {
                () => protocal.Request(link, new byte[] { 0x4B }, 1, 100),
                () => protocal.MultiRead(link, 128, new byte[] { 0x4B }, 1, 100),
                () => protocal.MultiWrite(link, 128, new byte[] { 0x73, 0, 0 }, 3, 100),
            };
            foreach (var request in requests)
            {
                // Each path must raise a DeviceException with the sent code; the licence code must
                // give the DeviceLicenseException subtype.
                var error = Assert.ThrowsAny<DeviceException>(() => request());
                Assert.Equal(code, error.ErrorCode);
                Assert.Equal(licence, error is DeviceLicenseException);
            }
        }

        [Fact]
        public void PortDeviceBuiltOnAPortOpensAndCloses()
        {
            // The constructor taking a ready SerialPort: no baud probing and no heartbeat.
            using (var module = new SimulatedModule("pro"))
            {
                var device = new SerialPortDevice(new System.IO.Ports.SerialPort(module.Port));
                device.Open();
                byte[] reply;
                int length;
                device.Request(new byte[] { 0x4B }, 1, out reply, out length);
                // Request returns the payload only, without the frame header, counter and
                // checksum.
                Assert.Equal(new byte[] { 0xCB, 0x01 }, reply);
                device.Close();
                Assert.False(device.IsOpen);
                device.Dispose();
                // Dispose after Close is allowed and sets IsDisposed.
                Assert.True(device.IsDisposed);
            }
        }

        [Fact]
        public void MultiReadAndWriteGoIn128ByteBlocks()
        {
            // The read reply's id C6 followed by 512 bytes of i*7, wrapped to a byte.
            byte[] config = new byte[] { 0xC6 }.Concat(Enumerable.Range(0, 512).Select(i => (byte)(i * 7))).ToArray();
            var link = new FakeLink(request =>
            {
                if (request[0] == 0x76)
                {
                    // Write blocks: sid, u16 position, data; the closing empty block gets the reply.
                    return request.Length > 4 ? new byte[] { 0xF6 } : new byte[] { 0xF6, 0xCB, 0x01 };
                }
                // Read blocks: sid, u16 position, u16 length[, the wrapped request].
                int position = request[2] | request[3] << 8;
                // Positions and lengths are little-endian; position 0 serves C6 and the first 127
                // data bytes.
                return new byte[] { 0xF7 }.Concat(config.Skip(position).Take(request[4] | request[5] << 8)).ToArray();
            });
            var protocal = new BaseProtocal(new Dictionary<MessageIds, Type>
            {
                { MessageIds.MultiReadResp, typeof(MultiReadResponseMessage) },
                { MessageIds.MultiWriteResp, typeof(MultiWriteResponseMessage) },
                { MessageIds.ReadSystemConfigResponse, typeof(Devices.EssVersion2.Messaging.ReadSystemConfigResponseMessage) },
                { MessageIds.GetWorkingProgramResp, typeof(GetWorkingProgramResponseMessage) },
            });

            var read = protocal.MultiRead(link, 128, new byte[] { 0x46 }, 1, 100);
            Assert.Equal(config.Skip(1), (byte[])read.Data);
            // 513 bytes (C6 + 512) take five blocks at 0, 128, 256, 384 and 512, the last one byte
            // long; the joined data minus C6 is the 512-byte payload.
            Assert.Equal(new[] { 0, 128, 256, 384, 512 }, link.Sent.Select(r => r[2] | r[3] << 8));
            // Only the first block carries the wrapped request after its 6 header bytes; later
            // blocks are header only.
            Assert.Equal(new byte[] { 0x46 }, link.Sent[0].Skip(6));
            Assert.All(link.Sent.Skip(1), r => Assert.Equal(6, r.Length));

            link.Sent.Clear();
            // 47 + 512 = 513 bytes, sent in blocks at 0, 128, 256, 384 and 512, then an empty
            // closing block at 513 that gets the reply.
            byte[] write = new byte[] { 0x47 }.Concat(config.Skip(1)).ToArray();
            // The closing reply CB 01 is decoded through the factory dictionary as
            // GetWorkingProgramResponseMessage.
            Assert.IsType<GetWorkingProgramResponseMessage>(protocal.MultiWrite(link, 128, write, write.Length, 100));
            Assert.Equal(new[] { 0, 128, 256, 384, 512, 513 }, link.Sent.Select(r => r[2] | r[3] << 8));
            // Stripping each block's 4-byte header and joining the rest must give back the exact
            // write payload.
            Assert.Equal(write, link.Sent.SelectMany(r => r.Skip(4)));
        }

        private static object Sample(Type type, object current)
        {
            // Nullable members are filled as their underlying type.
            type = Nullable.GetUnderlyingType(type) ?? type;
            // The bool is always flipped, so it differs from its current value.
            if (type == typeof(bool)) return !(current is bool && (bool)current);
            if (type == typeof(float)) return 4.8f;     // volts, trigger thresholds
            if (type == typeof(double)) return 2.002;   // V1 throttle points (ms)
            if (type == typeof(string)) return "RC 车";
            if (type == typeof(Guid)) return new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
            if (type.IsEnum)
            {
                object[] others = Enum.GetValues(type).Cast<object>().Where(v => !v.Equals(current)).ToArray();
                // Takes the last value other than the current one; an enum with no other value
                // gets 1.
                return others.Length > 0 ? others.Last() : Enum.ToObject(type, 1);
            }
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), 16);
                // 16 elements 100, 110, ... 250 converted to the element type; 250 still fits a
                // byte.
                for (int i = 0; i < array.Length; i++) array.SetValue(Convert.ChangeType(100 + i * 10, type.GetElementType()), i);
                return array;
            }
            // byte gets 42, since 1234 would overflow it; other primitives get 1234.
            if (type.IsPrimitive) return Convert.ChangeType(type == typeof(byte) ? 42 : 1234, type);
            // Structs are filled member by member through Fill, on the current boxed value or a
            // new one.
            if (type.IsValueType) return Fill(current ?? Activator.CreateInstance(type));
            // Other reference types keep their current value.
            return current;
        }

        /// <summary>Sets every public writable field and property to a value other than its default.</summary>
        private static object Fill(object target)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (field.Name != "RawData") field.SetValue(target, Sample(field.FieldType, field.GetValue(target)));
            }
            foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Only properties with a public setter are filled.
                if (property.GetSetMethod() != null) property.SetValue(target, Sample(property.PropertyType, property.GetValue(target)));
            }
            return target;
        }

        /// <summary>
        /// A block written from a config reads back into a config that writes the same block: every
        /// value the layout holds is kept, and re-saving what was read changes nothing.
        /// </summary>
        [Theory]
        [InlineData(typeof(Devices.EssVersion1.DeviceConfig))]
        [InlineData(typeof(Devices.EssVersion2.DeviceConfig))]
        [InlineData(typeof(Devices.EssVersion3.DeviceConfig))]
        [InlineData(typeof(Devices.EssVersion1.AudioConfig))]
        [InlineData(typeof(Devices.EssVersion2.AudioConfig))]
        [InlineData(typeof(Devices.EssVersion3.AudioConfig))]
        public void ConfigBlocksRoundTrip(Type type)
        {
            Func<object, byte[], byte[]> toBytes = (config, block) =>
            {
                // Device configs return their own block, cloned so the test holds a separate copy;
                // audio configs write into the block passed in.
                if (config is IDeviceConfig) return (byte[])((IDeviceConfig)config).ToBytes(DeviceConfigVersion.Version1).Clone();
                ((IAudioConfig)config).ToBytes(block, 0);
                return block;
            };
            Action<object, byte[]> fromBytes = (config, block) =>
            {
                if (config is IDeviceConfig) ((IDeviceConfig)config).FromBytes(block, 0);
                else ((IAudioConfig)config).FromBytes(block, 0);
            };
            // The block starts zeroed, so bytes the layout does not cover stay 0 in both
            // encodings.
            byte[] written = toBytes(Fill(Activator.CreateInstance(type)), new byte[512]);
            object read = Activator.CreateInstance(type);
            fromBytes(read, written);
            // Writing the read-back config over a copy of the written block must change no byte;
            // any field lost or rescaled in FromBytes shows as a differing byte.
            Assert.Equal(written, toBytes(read, (byte[])written.Clone()));
        }

        /// <summary>
        /// A config never read writes over a block of erased flash: its unset engine speeds keep
        /// the block's bytes, and no response factor reads back as the neutral speed x1.
        /// </summary>
        [Theory]
        [InlineData(typeof(Devices.EssVersion1.AudioConfig))]
        [InlineData(typeof(Devices.EssVersion2.AudioConfig))]
        [InlineData(typeof(Devices.EssVersion3.AudioConfig))]
        public void NewAudioConfigWritesOverAnErasedBlock(Type type)
        {
            // 512 bytes of 0xFF stand for erased flash.
            byte[] block = Enumerable.Repeat((byte)0xFF, 512).ToArray();
            ((IAudioConfig)Activator.CreateInstance(type)).ToBytes(block, 0);
            // The 32 bytes at 0xB0-0xCF must still be 0xFF after a new config is written.
            Assert.Equal(Enumerable.Repeat((byte)0xFF, 32), block.Skip(0xB0).Take(32));
            dynamic read = Activator.CreateInstance(type);
            read.FromBytes(block, 0);
            // The generation-1 audio config is left out of the response-speed check.
            if (type != typeof(Devices.EssVersion1.AudioConfig)) Assert.Equal(1f, (float)read.ThrottleResponseSpeed);
        }
    }
}
