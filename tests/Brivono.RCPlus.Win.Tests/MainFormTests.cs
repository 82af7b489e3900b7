using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Brivono.RCPlus.Devices;
using Brivono.RCPlus.Tests;
using Brivono.RCPlus.UI;
using Brivono.RCPlus.UI.Devices;
using Brivono.RCPlus.UI.Devices.EssVersion1;
using Brivono.RCPlus.UI.Devices.EssVersion2;
using Brivono.RCPlus.UI.Devices.EssVersion3;
using Brivono.RCPlus.UI.Panels.Downloads;
using Newtonsoft.Json.Linq;
using Xunit;
using static Brivono.RCPlus.Tests.TestFiles;
using static Brivono.RCPlus.Win.Tests.Gui;

namespace Brivono.RCPlus.Win.Tests
{
    /// <summary>
    /// Runs apart from the other test classes: the main window uses the process-wide
    /// DeviceManager.Default, DownloadManager.Default, RCPLUS_DATA and http_proxy.
    /// </summary>
    [CollectionDefinition("Desktop", DisableParallelization = true)]
    public class DesktopCollection
    {
    }

    /// <summary>
    /// Mono's WindowsFormsSynchronizationContext posts every callback (WebClient downloads,
    /// BackgroundWorker progress) through one control made on the first thread that used it; under
    /// the test runner that may be another test's thread, which pumps no messages. While a test
    /// drives a window, this points it at the window's thread: one UI thread, as in the program.
    /// </summary>
    internal sealed class UiThreadContext : IDisposable
    {
        /// <summary>
        /// The private static control through which the synchronization context marshals its
        /// callbacks. It is looked up by name once per process, so this depends on the runtime's
        /// internal field name.
        /// </summary>
        private static readonly FieldInfo Field = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// The control that held the field before this instance replaced it. Dispose puts it back,
        /// so nested instances must be disposed in reverse order of creation.
        /// </summary>
        private readonly object previous;

        /// <summary>
        /// Replaces the field immediately. Each callback posted afterwards runs on the thread that
        /// pumps the given window's messages.
        /// </summary>
        public UiThreadContext(Control window)
        {
            this.previous = Field.GetValue(null);
            Field.SetValue(null, window);
        }

        public void Dispose()
        {
            Field.SetValue(null, this.previous);
        }
    }

    internal static class Gui
    {
        /// <summary>
        /// Pumps the calling thread's message queue roughly every 10 ms until the condition holds
        /// or the timeout in milliseconds runs out. The result is the condition evaluated once more
        /// afterwards, so a condition that turns true right at the deadline still counts.
        /// </summary>
        public static bool Pump(Func<bool> condition, int timeout = 20000)
        {
            var sw = Stopwatch.StartNew();
            while (!condition() && sw.ElapsedMilliseconds < timeout)
            {
                // Without DoEvents, work posted to the window's thread, such as download
                // completions and progress reports, would never run while the test waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }

        /// <summary>As a mouse click: the buttons don't take focus, so PerformClick would not click.</summary>
        public static void Click(Control button)
        {
            // Invoking through the base class's MethodInfo still dispatches to a derived override,
            // so Button's own OnClick logic runs as well as the Click handlers.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
        }
    }

    /// <summary>
    /// The main window as Program.Main joins it (MainForm + RCPlusSubject.MainForm), driven
    /// in-process under Xvfb through its tool bar, device list and pages; modules are
    /// stubs/SoundModule simulators, the servers stubs/WebServer reached as the http_proxy.
    /// </summary>
    [Collection("Desktop")]
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Static, so every test in a run shares the same data directory. The GUID keeps separate
        /// runs apart.
        /// </summary>
        private static readonly string DataPath = Path.Combine(Path.GetTempPath(), "rcplus-main-" + Guid.NewGuid().ToString("N"));
        private readonly MainForm form;
        private readonly UiThreadContext uiThread;
        private readonly StandInWebServer web = new StandInWebServer();

        public MainFormTests()
        {
            // Set before the window is constructed, so the window starts against the temporary
            // directory and not whatever the variable held before.
            Environment.SetEnvironmentVariable(GlobalSettings.DataPathVariable, DataPath);
            this.form = new MainForm();
            // Each test overwrites this static, so code that reaches the main window through
            // RCPlusSubject finds the current test's form.
            RCPlusSubject.MainForm = this.form;
            this.form.Show();
            // Swapped only after Show. From here on, posted callbacks run on this thread whenever
            // Pump or DoEvents processes messages.
            this.uiThread = new UiThreadContext(this.form);
            // The start page arrives asynchronously. No test acts until the panel has a URL, which
            // is the home page according to Start_OpensOnHomePage.
            Assert.True(Pump(() => this.Panel.Url != null));
        }

        /// <summary>
        /// Restores the context before closing the window, so no callback is posted through a
        /// closed form. It then refreshes the shared DeviceManager.Default's serial devices,
        /// because the next test starts with the same manager. The web server stops last.
        /// </summary>
        public void Dispose()
        {
            this.uiThread.Dispose();
            this.form.Close();
            DeviceManager.Default.RefreshSerialDevice();
            this.web.Dispose();
        }

        private MainPanel Panel
        {
            get { return this.form.MainPanel; }
        }

        /// <summary>The page on top of the panel.</summary>
        private ModuleBase Page
        {
            // Controls[0] is the top of the z-order. The cast throws if the top control is not a
            // ModuleBase.
            get { return (ModuleBase)this.Panel.Controls[0]; }
        }

        private ListBox Devices
        {
            // Single throws unless the form has exactly one direct ListBox child.
            get { return this.form.Controls.OfType<ListBox>().Single(); }
        }

        /// <summary>
        /// The tool item is found by its text, and back and forward are "&lt;" and "&gt;". Tool
        /// strip items, unlike the page buttons, respond to PerformClick. One DoEvents then lets
        /// the navigation's queued messages run.
        /// </summary>
        private void Tool(string text)
        {
            this.form.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
            Application.DoEvents();
        }

        private static void Click(Control page, string text)
        {
            // Single throws when no button, or more than one, carries the text, so a command's
            // caption must be unique on its page.
            Gui.Click(All(page).OfType<Button>().Single(b => b.Text == text));
        }

        private static Control[] All(Control parent)
        {
            // Depth-first, parent before children, excluding the starting control itself. For
            // example, a parent with children A (which holds A1) and B yields A, A1, B.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();
        }

        /// <summary>Connects (or disconnects) the module's port from the settings page, as a user types and clicks.</summary>
        private void Port(SimulatedModule module, string button)
        {
            // The settings page must hold exactly one ComboBox; its text is set to the simulator's
            // port as if typed.
            this.Tool("Settings");
            All(this.Page).OfType<ComboBox>().Single().Text = module.Port;
            Click(this.Page, button);
        }

        private DeviceEntry Connect(SimulatedModule module)
        {
            this.Port(module, "Connect");
            // Waits for two things: the panel showing a device page (a non-empty DeviceId) and
            // exactly one entry in the device list. The tests therefore assume no other module is
            // connected.
            Assert.True(Pump(() => this.Panel.DeviceId != Guid.Empty && this.Devices.Items.Count == 1), "not connected");
            return (DeviceEntry)this.Devices.Items[0];
        }

        /// <summary>Puts a file on the HTTP stand-in at the address.</summary>
        private void Put(string url, byte[] data)
        {
            File.WriteAllBytes(this.web.PathOf(url), data);
        }

        /// <summary>Puts the catalogue (one sound) and its package on the HTTP stand-in; the sound is named "V8 &lt;revision&gt;".</summary>
        private void Serve(Guid id, int revision = 1, bool licence = true)
        {
            // Writes a one-item catalogue at a fixed address. Its title "Catalogue" is what the
            // Sounds page's window title ends with.
            new SoundListDocument { Items = new[] { new SoundItemDetails { Id = id, Name = "V8", Description = "Eight cylinders" } } }
                .SaveToJsonFile(this.web.PathOf("http://update.vendor.example/rcplus/sound/list.json"), Guid.NewGuid(), "Catalogue", "", "Brivono", 1, DateTime.Now);
            // The package sits at the address ResourceService.GetDownloadUrl gives for the id.
            // Revision 2, for example, names the sound "V8 2", and licence false leaves out the
            // licence data.
            Sound(id, "V8 " + revision, this.web.PathOf(ResourceService.GetDownloadUrl(id)), revision, licence);
        }

        [Fact]
        public void Start_OpensOnHomePage()
        {
            // No navigation has happened yet, so this checks the page that the constructor's wait
            // ended on.
            Assert.IsType<HomeModule>(this.Page);
            Assert.Equal("rcplus://system/home", this.Panel.Url.ToString());
            Assert.Equal("Home", this.form.Text);
        }

        [Theory]
        [InlineData("pro", "ess.vehicle.pro", typeof(EssProModule))]
        [InlineData("one", "ess.vehicle.one", typeof(EssOneModule))]
        [InlineData("onex", "ess.vehicle.onex", typeof(EssOnePlusModule))]
        [InlineData("pro2", "ess.vehicle.pro2", typeof(EssPro2Module))]
        public void ConnectFromSettings_ListsModuleAndOpensItsPage(string model, string key, Type page)
        {
            using (var module = new SimulatedModule(model))
            {
                // Connect opens the model's own page from the device list, with no further
                // navigation.
                var entry = this.Connect(module);

                Assert.Equal(key, entry.Model.ModelName);
                Assert.IsType(page, this.Page);
                Assert.Equal(entry.ISN, this.Panel.DeviceId);
                // With no friendly name set, the title shows the model key on both sides of " - ",
                // for example "ess.vehicle.pro - ess.vehicle.pro".
                Assert.Equal(key + " - " + key, this.form.Text);
            }
        }

        [Fact]
        public void ConnectModuleReportingUnknownModel_ShowsNotSupportedPage()
        {
            using (var module = new SimulatedModule("onex"))
            {
                // Writes device information with an unrecognised model name into the module
                // through the shared device object. The module is then disconnected and connected
                // again, so the model is read anew.
                var entry = this.Connect(module);
                ((SoundDevice)DeviceManager.Default.OpenDevice(entry)).WriteDeviceInfo(
                    new DeviceInfo(entry.ISN, "Brivono", "SIM", 0, "SN-1", null) { ModelId = 1, ModelName = "ess.vehicle.future", VehicleType = VehicleTypes.Car });
                this.Port(module, "Disconnect");
                Assert.True(Pump(() => this.Devices.Items.Count == 0));

                entry = this.Connect(module);

                // The entry carries the unknown name, and the panel falls back to the
                // not-supported page.
                Assert.Equal("ess.vehicle.future", entry.Model.ModelName);
                Assert.IsType<NotSupportedDeviceModule>(this.Page);
                Assert.Equal(SR.NotSupportedDevice, this.form.Text);
            }
        }

        [Fact]
        public void ModuleInBootloader_PageOpensWithoutSettings_CommandsIdleOnceGone()
        {
            using (var module = new SimulatedModule("pro2", "--bootloader"))
            {
                var entry = this.Connect(module);

                // A module started in its bootloader reports invalid firmware. Its page still
                // opens, but with no settings objects and no list items.
                Assert.False(entry.FirmwareIsValid);
                Assert.IsType<EssPro2Module>(this.Page);
                Assert.All(All(this.Page).OfType<PropertyGrid>(), g => Assert.Null(g.SelectedObject));
                Assert.All(All(this.Page).OfType<ComboBox>(), c => Assert.Empty(c.Items));

                this.Port(module, "Disconnect");
                Assert.True(Pump(() => this.Devices.Items.Count == 0));
                // Going back reopens the page of a device that has gone, so the title reports it
                // as not found.
                this.Tool("<");
                Assert.Equal(SR.DeviceNotFound, this.Page.Title);
                foreach (var command in new[] { "Apply", SR.ChangeDeviceName, SR.FirmwareUpgrade, SR.Restore_Title })
                {
                    // Each command is clicked on the orphaned page. Any exception raised by a
                    // handler propagates out of the reflective invoke and fails the test.
                    Click(this.Page, command);
                }
            }
        }

        [Fact]
        public void ToolBar_MovesBetweenPages_TitlesFollow()
        {
            // A catalogue is served so that the Sounds page has a title to add to the window's.
            this.Serve(Guid.NewGuid());
            Action<string, Type, string> step = (tool, page, title) =>
            {
                this.Tool(tool);
                Assert.IsType(page, this.Page);
                Assert.Equal(title, this.form.Text);
            };
            step("Settings", typeof(SettingsModule), "Settings");
            step("Resources", typeof(LocalResourceModule), "Resources");
            step("Sounds", typeof(SoundListModule), SR.DeviceSoundList + " - Catalogue");
            // History so far is Settings, Resources, Sounds. Two steps back reach Settings, and
            // one forward returns to Resources.
            step("<", typeof(LocalResourceModule), "Resources");
            step("<", typeof(SettingsModule), "Settings");
            step(">", typeof(LocalResourceModule), "Resources");
            step("Home", typeof(HomeModule), "Home");
            // Navigating Home dropped the forward stack, so ">" leaves Home in place.
            step(">", typeof(HomeModule), "Home");
            step("<", typeof(LocalResourceModule), "Resources");
            // Without the catalogue, the Sounds page's title loses its " - Catalogue" part.
            File.Delete(this.web.PathOf("http://update.vendor.example/rcplus/sound/list.json"));
            step("Sounds", typeof(SoundListModule), SR.DeviceSoundList);
        }

        /// <summary>
        /// Clicks a command of the page as a user and answers what it opens: message boxes with the
        /// answers in turn, the name dialog with the name, the write window with Close once it is
        /// done. Returns the write window's last status (null when none opened).
        /// </summary>
        private string Command(string command, string name, params DialogResult[] answers)
        {
            // Message boxes take the answers in the order they appear, one answer per box.
            var queue = new Queue<DialogResult>(answers);
            string status = null;
            var sw = Stopwatch.StartNew();
            // Click blocks while a dialog's ShowDialog runs its own message loop, so dialogs have
            // to be answered from inside that loop. A Windows Forms timer ticks there, on the UI
            // thread.
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Snapshotted with ToList, since setting DialogResult closes a form and
                    // changes OpenForms while it is enumerated.
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Message boxes are recognised by their runtime type name. A box is
                        // answered only while answers remain.
                        if (dialog.GetType().Name == "MessageBoxForm" && queue.Count > 0)
                        {
                            dialog.DialogResult = queue.Dequeue();
                        }
                        else if (dialog.Text == SR.ChangeDeviceName)
                        {
                            dialog.Controls.OfType<TextBox>().Single().Text = name;
                            dialog.DialogResult = DialogResult.OK;
                        }
                        else if (dialog.GetType().Name == "WriteAudioForm" && (dialog.Controls.OfType<Button>().Single().Enabled || sw.ElapsedMilliseconds > 60000))
                        {
                            // Captured before closing, because the label's text is the outcome
                            // that callers assert on.
                            status = dialog.Controls.OfType<Label>().Single().Text;
                            Click(dialog, "Close");
                        }
                    }
                };
                timer.Start();
                Click(this.Page, command);
                // With no answers queued, this returns at once. Its result is not checked, so
                // leftover answers only delay the return by up to the pump's timeout.
                Pump(() => queue.Count == 0);
            }
            // Null when no write window was seen during the command.
            return status;
        }

        /// <summary>Chooses the catalogue's sound and installs it; returns the write window's last status.</summary>
        private string InstallFromCatalogue()
        {
            this.Tool("Sounds");
            // Selects the catalogue's first and only sound before clicking install.
            All(this.Page).OfType<ListView>().Single().Items[0].Selected = true;
            return this.Command(SR.Web_Install, null);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WriteCatalogueSound_DownloadsAndWritesIt_LicenceCheckedByModule(bool accept)
        {
            var id = Guid.NewGuid();
            this.Serve(id);
            // The simulator either accepts or refuses the licence, depending on the flag.
            using (var module = new SimulatedModule("pro", accept ? "--accept-licence" : ""))
            {
                var entry = this.Connect(module);

                string status = this.InstallFromCatalogue();

                // The download happens either way; only the write to the module depends on the
                // licence check.
                Assert.True(DownloadManager.Default.IsDownloaded(id));
                var names = DeviceManager.Default.OpenDevice(entry).Vehicles.SelectMany(v => v.SoundComponents).Select(c => c.Name);
                if (accept)
                {
                    Assert.Equal(SR.AudioWriteFinished, status);
                    Assert.Contains("V8 1", names);
                }
                else
                {
                    // A refused licence shows up as the module's error text after the write-error
                    // prefix.
                    Assert.Equal(SR.AudioWriteError + ": Device error: APIIsNotLicensed", status);
                    Assert.DoesNotContain("V8 1", names);
                }
            }
        }

        [Fact]
        public void WriteLibrarySound_NewerRevisionOnServerIsDownloadedFirst_MissingLicenceReported()
        {
            var id = Guid.NewGuid();
            using (var module = new SimulatedModule("pro", "--accept-licence"))
            {
                var entry = this.Connect(module);
                // Revision 1 is served without licence data, so the first install fails before
                // anything is written.
                this.Serve(id, 1, false);
                Assert.Equal(SR.AudioWriteError + ": License data is missing.", this.InstallFromCatalogue());

                this.Serve(id, 2);
                // The second install sees revision 2 on the server and downloads it before
                // writing.
                Assert.Equal(SR.AudioWriteFinished, this.InstallFromCatalogue());

                // The download store now holds the newer revision, and the module carries the
                // sound under its new name.
                Assert.Equal(2, DownloadManager.Default.GetResource(id).Resource.Revision);
                Assert.Contains("V8 2", DeviceManager.Default.OpenDevice(entry).Vehicles.SelectMany(v => v.SoundComponents).Select(c => c.Name));
            }
        }

        private string PageStatus
        {
            // Takes the last label in depth-first order as the page's status line, so this relies
            // on the page's control order.
            get { return All(this.Page).OfType<Label>().Last().Text; }
        }

        [Fact]
        public void DevicePage_AppliedSettingsAndSpeakerAreHeldByModule()
        {
            var boxId = Guid.NewGuid();
            // Serves a speaker list with one box that gives only a left channel.
            this.Put("http://update.example/rcplus/config/soundboxs.xml", System.Text.Encoding.UTF8.GetBytes(
                "<soundboxs version=\"1.0\" xmlns=\"http://schemas.belvotec.com/rcplus/2014\"><soundbox id=\"" + boxId +
                "\"><manufacturer>Acme</manufacturer><model>B1</model><leftChannel>0.5</leftChannel><description>x</description></soundbox></soundboxs>"));
            using (var module = new SimulatedModule("pro"))
            {
                this.Connect(module);
                // Edited as the property grids do.
                var configs = All(this.Page).OfType<PropertyGrid>().Select(g => g.SelectedObject).ToArray();
                // Values are set through TypeDescriptor, as the property grids set them. The types
                // must match the properties: byte for Volume, nullable byte for TorqueDelay.
                TypeDescriptor.GetProperties(configs.OfType<IDeviceConfig>().Single())["Volume"].SetValue(configs.OfType<IDeviceConfig>().Single(), (byte)40);
                TypeDescriptor.GetProperties(configs.OfType<IAudioConfig>().Single())["TorqueDelay"].SetValue(configs.OfType<IAudioConfig>().Single(), (byte?)60);
                // The speaker box is the only combo that lists the custom entry.
                var speaker = All(this.Page).OfType<ComboBox>().Single(c => c.Items.Contains(SR.SoundBox_Custom));
                // Index 1 is taken to be the served box, since the checks after reconnecting
                // expect "Acme B1".
                speaker.SelectedIndex = 1;
                // Setting SelectedIndex in code does not raise SelectionChangeCommitted, which
                // Windows Forms raises only for user changes. The page's handler has to be invoked
                // directly.
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(speaker, new object[] { EventArgs.Empty });
                Click(this.Page, "Apply");
                this.Port(module, "Disconnect");
                Assert.True(Pump(() => this.Devices.Items.Count == 0));

                // Reconnecting makes the values below come from the module, not from the page's
                // copies.
                var device = (SoundDevice)DeviceManager.Default.OpenDevice(this.Connect(module));

                var system = (Devices.EssVersion1.DeviceConfig)device.Config;
                Assert.Equal(40, system.Volume);
                Assert.Equal(boxId, system.SelectedSoundBox);
                Assert.Equal("Acme B1", system.SelectedSoundBoxName);
                Assert.Equal(60, (int)((Devices.EssVersion1.AudioConfig)device.Vehicles[0].Config).TorqueDelay);
                speaker = All(this.Page).OfType<ComboBox>().Single(c => c.Items.Contains(SR.SoundBox_Custom));
                Assert.Equal("Acme B1", speaker.Text);
                // No right channel given: the left one's.
                var box = (Services.SoundBoxInformation)speaker.SelectedItem;
                Assert.Equal(0.5f, box.LeftChannel);
                Assert.Equal(0.5f, box.RightChannel);
            }
        }

        [Fact]
        public void DevicePage_ApplyWritesEveryVehiclesSettings()
        {
            using (var module = new SimulatedModule("pro2", "--vehicles 2"))
            {
                this.Connect(module);
                // The vehicle selector is the only combo whose items include the byte 1.
                var vehicles = All(this.Page).OfType<ComboBox>().Single(c => c.Items.Contains((byte)1));
                foreach (byte id in new byte[] { 0, 1 })
                {
                    // Items are the vehicle numbers 0 and 1, so the index equals the id. Each
                    // selection swaps in that vehicle's settings object.
                    vehicles.SelectedIndex = id;
                    var config = All(this.Page).OfType<PropertyGrid>().Select(g => g.SelectedObject).OfType<IAudioConfig>().Single();
                    // Vehicle 0 gets 20 and vehicle 1 gets 21, and one Apply must write both.
                    TypeDescriptor.GetProperties(config)["TurboVolume"].SetValue(config, (byte?)(20 + id));
                }
                Click(this.Page, "Apply");
                this.Port(module, "Disconnect");
                Assert.True(Pump(() => this.Devices.Items.Count == 0));

                var device = (SoundDevice)DeviceManager.Default.OpenDevice(this.Connect(module));

                Assert.Equal(new byte?[] { 20, 21 }, device.Vehicles.Select(v => ((Devices.EssVersion2.AudioConfig)v.Config).TurboVolume));
            }
        }

        [Fact]
        public void DevicePage_Rename_ListAndTitleFollow_FailureReported()
        {
            using (var module = new SimulatedModule("pro"))
            {
                var entry = this.Connect(module);

                // The name dialog is answered with "Truck". No message boxes are expected.
                this.Command(SR.ChangeDeviceName, "Truck");

                Assert.Equal("Truck", entry.FriendlyName);
                // The list entry's text begins with the new name.
                Assert.StartsWith("Truck (", this.Devices.Items[0].ToString());
                Assert.Equal("Truck - ess.vehicle.pro", this.form.Text);
                Assert.Equal(SR.DeviceNameChangeTo + " Truck", this.PageStatus);

                // After Freeze, a second rename must fail. The page reports the failure, and the
                // entry keeps its last good name.
                module.Freeze();
                this.Command(SR.ChangeDeviceName, "Lorry");
                Assert.StartsWith(SR.ChangeDeviceNameFailed + ": ", this.PageStatus);
                Assert.Equal("Truck", entry.FriendlyName);
            }
        }

        [Fact]
        public void DevicePage_FirmwareUpgrade_WritesServedImage_ReportsVersionCheck()
        {
            const string history = "http://update.example/rcplus/firmware/0001/";
            this.Put(history + "history.xml", System.Text.Encoding.UTF8.GetBytes(History(Item("1.1.0.0"))));
            // The third argument to the simulator is true here; the other tests omit it.
            using (var module = new SimulatedModule("pro", "", true))
            // Stands in for the port scan that finds the restarted module (WMI, absent under Mono).
            using (var scan = new System.Threading.Timer(_ => DeviceManager.Default.RefreshSerialDevice(module.EndPoint)))
            {
                // The scan timer was made with no due time, so it stays idle until Change starts
                // it.
                var entry = this.Connect(module);
                // Read once the upgraded module is found again.
                ((SoundDevice)DeviceManager.Default.OpenDevice(entry)).WriteDeviceInfo(
                    new DeviceInfo(entry.ISN, "Brivono", "SIM", 0, "SN-1", null) { ModelName = entry.Model.ModelName, VehicleType = VehicleTypes.Car });
                // The image is not on the server yet: no retry.
                Assert.Null(this.Command(SR.FirmwareUpgrade, null, DialogResult.Yes, DialogResult.No));
                // The page's status line carries the server's 404.
                Assert.Contains("404", this.PageStatus);

                var image = Enumerable.Range(0, 3000).Select(i => (byte)i).Concat(System.Text.Encoding.ASCII.GetBytes("v1.1.0.0")).ToArray();
                this.Put(history + "fw-1.1.0.0.bin", image);
                // From 5 seconds on, the module's port is rescanned every 500 ms, so the restarted
                // module can be found again.
                scan.Change(5000, 500);
                Assert.Equal(SR.FirmwareUpgradeFinished, this.Command(SR.FirmwareUpgrade, null, DialogResult.Yes));

                // The simulator logs each step in order: entering the bootloader, the image's
                // length and SHA-256, then returning to the application.
                Assert.Equal("bootloader", module.ReadLine());
                // The hash is formatted as lowercase hex without separators, matching the
                // simulator's log line.
                string sha = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(image)).Replace("-", "").ToLowerInvariant();
                Assert.Equal("firmware 3008 " + sha, module.ReadLine());
                Assert.Equal("application", module.ReadLine());
                // Waits until the device page is back for the same ISN after the restart.
                Assert.True(Pump(() => this.Page is DeviceModule && this.Panel.DeviceId == entry.ISN));
                this.Command(SR.FirmwareUpgrade, null);
                // A further check against the same history now reports the firmware as up to date.
                Assert.True(Pump(() => this.PageStatus == SR.FirmwareIsLatest));
                var put = File.ReadAllLines(Path.Combine(this.web.Root, "requests.log")).Select(JObject.Parse)
                    .Last(r => (string)r["path"] == "/devices/" + entry.ISNString + "/events");
                Assert.Equal("PUT", (string)put["method"]);
                // The event goes to the website's host, as the proxy saw it.
                Assert.Equal(new Uri(WebsiteUrls.Default.WebsiteHome, "/").Host, (string)put["host"]);
                var evt = JObject.Parse((string)put["body"]);
                // The body repeats the serial number written earlier, the entry's region and the
                // computer's name.
                Assert.Equal("VersionCheck", (string)evt["type"]);
                Assert.Equal("SN-1", (string)evt["serialNumber"]);
                Assert.Equal(entry.RegionId, (uint)evt["regionId"]);
                Assert.Equal(Environment.MachineName, (string)evt["machineName"]);
            }
        }

        [Fact]
        public void DevicePage_RestoreWritesFactorySettingsAndSounds_ShowsModelPicture()
        {
            var soundId = Guid.NewGuid();
            using (var module = new SimulatedModule("pro2", "--accept-licence"))
            {
                this.Connect(module);
                // No model data on the server yet.
                Assert.StartsWith(SR.WriteFailed + ": ", this.Command(SR.Restore_Title, null, DialogResult.Yes));

                // The model's information (a 5x2 icon, a skin with an 8x8 background) and factory package.
                const string root = "http://update.rcplus.example/rcplus/model/ess.vehicle.pro2/";
                // The model's information, icon and skin are published under the model's folder,
                // and the factory package separately.
                this.Put(root + "package.json", InformationJson(1, null));
                this.Put(root + "icon.png", Png(5));
                this.Put(root + "skin.zip", SkinZip());
                this.Put("http://update.example/rcplus/model/ess.vehicle.pro2.zip", FactoryZip(File.ReadAllBytes(Sound(soundId, "Factory 1")), new DeviceFactoryData.ConfigData { OverloadDelay = 1200 }));
                // With everything served, the restore writes the factory sound and settings. The
                // write window reports success.
                Assert.Equal(SR.AudioWriteFinished, this.Command(SR.Restore_Title, null, DialogResult.Yes));

                // Read through the panel's current device id, because the restore leaves the page
                // on that device.
                var device = (SoundDevice)DeviceManager.Default.OpenDevice(this.Panel.DeviceId);
                Assert.Contains(device.Vehicles[0].SoundComponents, c => c.Id == soundId && c.Name == "Factory 1");
                Assert.Equal(1200, ((Devices.EssVersion2.AudioConfig)device.Vehicles[0].Config).OverloadDelay);
                // The page's first list view shows the factory sound's name in its third column.
                Assert.Contains(All(this.Page).OfType<ListView>().First().Items.Cast<ListViewItem>(), i => i.SubItems[2].Text == "Factory 1");
                // The picture is the skin's 8x8 background, not the 5x2 icon.
                Assert.Equal(new System.Drawing.Size(8, 8), All(this.Page).OfType<PictureBox>().Single().Image.Size);
            }
        }

        /// <summary>
        /// A page type whose construction always throws, standing for any page the panel fails to
        /// create.
        /// </summary>
        private class BrokenModule : ModuleBase
        {
            public BrokenModule()
            {
                throw new IOException("no page");
            }
        }

        [Fact]
        public void PageThatCannotBeMade_ShowsErrorPage()
        {
            // Registered under a new model key, so navigating to that device builds this page.
            this.Panel.Panels["ess.vehicle.broken"] = new MainPanel.ModuleData(typeof(BrokenModule));

            this.Panel.Navigate(new DeviceNavigateUrl("ess.vehicle.broken", Guid.NewGuid()));

            Assert.IsType<ErrorModule>(this.Page);
            Assert.Equal(SR.Error, this.form.Text);
        }

        [Fact]
        public void History_BackAndForwardStacks()
        {
            // After these navigations the back stack is home, settings, resource, settings.
            Func<string> url = () => this.Panel.Url.ToString();
            var settings = new SystemNavigateUrl("settings");
            this.Panel.Navigate(settings);
            this.Panel.Navigate(settings);                  // the current URL again: not pushed
            this.Panel.Navigate("about:blank");             // ignored
            this.Panel.Navigate(new ResourceNavigateUrl());
            this.Panel.Navigate(new SystemNavigateUrl("settings"));   // same address, new object: pushed
            // Three steps back walk resource, settings and home.
            this.Panel.Prev();
            Assert.Equal("rcplus://resource/", url());
            this.Panel.Prev();
            Assert.Equal("rcplus://system/settings", url());
            this.Panel.Prev();
            Assert.Equal("rcplus://system/home", url());
            this.Panel.Prev();                              // nothing further back
            Assert.Equal("rcplus://system/home", url());
            // Two steps forward go through settings to resource.
            this.Panel.Next();
            this.Panel.Next();
            Assert.Equal("rcplus://resource/", url());

            this.Panel.Navigate(new SystemNavigateUrl("home"));   // a new address drops the forward stack
            this.Panel.Next();
            Assert.Equal("rcplus://system/home", url());
            this.Panel.Prev();
            Assert.Equal("rcplus://resource/", url());
        }

        [Theory]
        [InlineData("rcplus://system/home", typeof(HomeModule))]
        [InlineData("rcplus://system/settings", typeof(SettingsModule))]
        [InlineData("rcplus://resource/", typeof(LocalResourceModule))]
        [InlineData("rcplus://device/ess.vehicle.pro2/00000000000000000000000000000001", typeof(EssPro2Module))]
        [InlineData("http://www.example/sounds", typeof(SoundListModule))]
        [InlineData("about:blank", typeof(HomeModule))]
        [InlineData("rcplus://nowhere/", typeof(HomeModule))]
        public void Navigate_RoutesEachUrlKindToItsPage(string address, Type page)
        {
            // The string overload routes each address by its kind. "about:blank" and the unknown
            // "rcplus" host leave the start page showing.
            this.Panel.Navigate(address);

            Assert.IsType(page, this.Page);
            // The panel's title mirrors the page it shows.
            Assert.Equal(this.Page.Title, this.Panel.Title);
        }

        [Fact]
        public void Navigate_UnknownSystemModule_ShowsErrorPage()
        {
            // An unknown system module, unlike an unknown host in a string address, ends on the
            // error page.
            this.Panel.Navigate(new SystemNavigateUrl("nowhere"));

            Assert.IsType<ErrorModule>(this.Page);
        }

        [Theory]
        [InlineData("ess.vehicle.future", typeof(NotSupportedDeviceModule))]
        [InlineData("ESS.Vehicle.One", typeof(EssOneModule))]
        public void DevicePage_ByModelKey_UnknownFallsBackToNotSupported(string key, Type page)
        {
            // Model keys are matched without regard to case, and the URL keeps the key as given. A
            // key with no registered page falls back to the not-supported page.
            this.Panel.Navigate(new DeviceNavigateUrl(key, Guid.NewGuid()));

            Assert.IsType(page, this.Page);
            Assert.Equal(key, ((DeviceNavigateUrl)this.Panel.Url).ModelName);
        }
    }
}
