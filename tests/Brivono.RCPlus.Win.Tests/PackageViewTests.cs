/*
 * Drives the package viewer form and the resources page's import in-process, reading their private
 * controls by reflection to check what they show. Each test builds a sound package with
 * TestFiles.Sound, connects SimulatedModule instances through DeviceManager.Default with Connect,
 * and uses Gui.Pump to wait until the form's asynchronous loading has settled. The constructor
 * points the data path variable at a temp folder and creates a window handle so UiThreadContext
 * can bring callbacks back to this thread. Dispose undoes that and disposes every form still open,
 * first unhooking the viewer's handlers from the shared device manager. The import tests answer
 * modal dialogs from a WinForms timer that keeps ticking while Import blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Brivono.RCPlus.Communication;
using Brivono.RCPlus.Tests;
using Brivono.RCPlus.UI.Panels.Downloads;
using Brivono.RCPlus.Win.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static Brivono.RCPlus.Tests.TestFiles;
using static Brivono.RCPlus.Win.Tests.Gui;

namespace Brivono.RCPlus.Win.Tests
{
    /// <summary>
    /// Runs after and apart from the other test classes: the package viewer and import use the
    /// process-wide DeviceManager.Default, DownloadManager.Default and RCPLUS_DATA.
    /// </summary>
    [CollectionDefinition("PackageView", DisableParallelization = true)]
    public class PackageViewCollection
    {
    }

    /// <summary>
    /// The package viewer (program started with a .rcx) and the import of a package from the
    /// resources page, driven in-process under Xvfb; modules are stubs/SoundModule simulators.
    /// </summary>
    [Collection("PackageView")]
    public class PackageViewTests : IDisposable
    {
        /// <summary>
        /// Static, so it is computed once and every test instance of this class sets the same
        /// folder; the guid keeps it apart from other runs and from the ServerSwitchTests folder.
        /// </summary>
        private static readonly string DataPath = Path.Combine(Path.GetTempPath(), "rcplus-view-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Never shown; it only provides a window handle on the test thread.
        /// </summary>
        private readonly Form uiWindow = new Form();
        private readonly UiThreadContext uiThread;

        public PackageViewTests()
        {
            // Set again by each instance, but always to the same value because DataPath is static.
            Environment.SetEnvironmentVariable(GlobalSettings.DataPathVariable, DataPath);
            // Callbacks of downloads and workers come back on this test's thread (see UiThreadContext).
            var handle = this.uiWindow.Handle;
            // Handle was read just before this, which forces the window handle to exist before the
            // context is built on the form.
            this.uiThread = new UiThreadContext(this.uiWindow);
        }

        public void Dispose()
        {
            // The context goes first because it is built on uiWindow.
            this.uiThread.Dispose();
            this.uiWindow.Dispose();
            // Drops every serial device the test left, then its windows.
            DeviceManager.Default.RefreshSerialDevice();
            // ToList takes a copy because disposing a form removes it from OpenForms while the
            // loop runs.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                // CreateDelegate builds a delegate with the same target and method as the one the
                // form subscribed, which is what -= needs to remove it; otherwise a disposed
                // viewer would go on receiving device events in later tests.
                if (form is PackageViewForm)
                {
                    // The viewer, the program's only window, never unhooks from the process-wide manager.
                    DeviceManager.Default.DeviceAdded -= (EventHandler<DeviceAddedEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<DeviceAddedEventArgs>), form, "client_DeviceAdded");
                    DeviceManager.Default.DeviceRemoved -= (EventHandler<DeviceRemovedEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<DeviceRemovedEventArgs>), form, "client_DeviceRemoved");
                }
                // Also disposes the host forms the import tests create and show without keeping a
                // reference.
                form.Dispose();
            }
        }

        /// <summary>
        /// Rescans the module's endpoint and waits up to 30 s for DeviceAdded, returning the entry
        /// that event carried; the handler is removed afterwards so later additions do not
        /// overwrite the result.
        /// </summary>
        private static DeviceEntry Connect(SimulatedModule module)
        {
            DeviceEntry entry = null;
            EventHandler<DeviceAddedEventArgs> added = (s, e) => entry = e.Entry;
            DeviceManager.Default.DeviceAdded += added;
            DeviceManager.Default.RefreshSerialDevice(module.EndPoint);
            // Pumped: an open PackageViewForm handles DeviceAdded through Invoke.
            Assert.True(Pump(() => entry != null, 30000), "no DeviceAdded");
            DeviceManager.Default.DeviceAdded -= added;
            return entry;
        }

        /// <summary>
        /// Reads a non-public instance field declared on the object's runtime type; a wrong name
        /// makes GetField return null, and the GetValue call then throws a NullReferenceException.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        [Fact]
        public void View_ShowsPackageAndModuleConnectedBefore_InstallWritesIt()
        {
            var id = Guid.NewGuid();
            string file = Sound(id, "V8");
            using (var module = new SimulatedModule("pro", "--accept-licence"))
            {
                // Connected before the form exists, so the viewer must pick up a module that is
                // already present.
                var entry = Connect(module);
                var form = new PackageViewForm(file);
                var devices = Field<ComboBox>(form, "cmbDeviceList");
                var icon = Field<PictureBox>(form, "pictureBoxIcon");
                object listed = null;
                // The ?? keeps only the first selected item, so the later drop and re-add of the
                // module cannot replace what was listed at start.
                devices.SelectedIndexChanged += (s, e) => listed = listed ?? devices.SelectedItem;
                form.Show();
                // Waits for both the first selection and the loaded icon, since these arrive
                // asynchronously.
                Assert.True(Pump(() => listed != null && icon.Image != null));
                Assert.Same(entry, listed);
                Assert.Equal("V8", Field<TextBox>(form, "txtName").Text);
                Assert.Equal("Brivono 发布", Field<TextBox>(form, "txtAuthor").Text);
                Assert.Equal(3m, Field<NumericUpDown>(form, "numRevision").Value);
                Assert.Equal("描述 text", Field<TextBox>(form, "txtDesc").Text);
                Assert.Equal("ESSAUDIO1", ((MimeType)Field<ComboBox>(form, "cmbType").SelectedItem).MIME);
                // The barcode control's Text carries the download URL built from the package id.
                Assert.Equal(ResourceService.GetDownloadUrl(id), Field<Control>(form, "barCodeControl1").Text);

                // The form's own serial scan finds no port under Mono (no WMI) and drops the module;
                // connected again, it comes back through DeviceAdded.
                Assert.True(Pump(() => devices.Items.Count == 0));
                // Reassigned because the re-added module comes with a new entry, and that entry is
                // the one opened for the install below.
                entry = Connect(module);
                Assert.True(Pump(() => devices.Items.Count == 1));

                // Install: the admin branch (root here) writes through WriteAudioForm, which closes when done.
                var button = Field<Button>(form, "btnToDevice");
                Assert.Null(button.Image);
                CompletedEventArgs completed = null;
                // Opened from the new entry and subscribed before the click so that the completion
                // event is not missed.
                var device = (Devices.SoundDevice)DeviceManager.Default.OpenDevice(entry);
                device.WriteAudioCompleted += (s, e) => completed = e;
                // completed is checked straight after Click returns, with no Pump, so the write
                // must finish while the click is being handled.
                Click(button);
                Assert.NotNull(completed);
                Assert.Null(completed.Error);
                Assert.False(completed.Cancelled);
            }
        }

        /// <summary>
        /// The resources page's Import as a user runs it: picks the file in (Mono's) open dialog; a
        /// failed import's message is returned and its Close button clicked.
        /// </summary>
        private static string ImportFromPage(LocalResourceModule page, string file)
        {
            // Stays null when the import succeeds, because only a visible Close button on
            // ImportResourcesForm sets it.
            string error = null;
            bool picked = false;
            // A WinForms timer ticks on this thread inside the modal loops that Import opens,
            // which is what lets the handler act while Invoke is blocked.
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        var import = form as ImportResourcesForm;
                        // The dialog is matched by type name; picked makes sure the file name is
                        // entered and Open clicked only once, even if later ticks still see the
                        // dialog.
                        if (form.GetType().Name == "DialogForm" && !picked)
                        {
                            picked = true;
                            // The file name box is taken to be the first editable (DropDown) combo
                            // box on the dialog.
                            form.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                            Click(form.Controls.OfType<Button>().First(b => b.Text == "Open"));
                        }
                        else if (import != null && error == null && Field<Button>(import, "btnClose").Visible)
                        {
                            // The message is read before Close, while the form still exists.
                            error = Field<Label>(import, "labelDesc").Text;
                            Click(Field<Button>(import, "btnClose"));
                        }
                    }
                };
                timer.Start();
                // Calls the page's private Import through reflection; it returns only after its
                // dialogs have closed, and the timer is then disposed, which stops it.
                typeof(LocalResourceModule).GetMethod("Import", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);
            }
            return error;
        }

        private static ListViewItem[] Listed(LocalResourceModule page)
        {
            // Returns a copy of the items as they are at the moment of the call.
            return Field<ListView>(page, "lstPackages").Items.Cast<ListViewItem>().ToArray();
        }

        [Fact]
        public void Import_FromResourcesPage_PageListsPackage()
        {
            var id = Guid.NewGuid();
            string file = Sound(id, "V8");
            var page = new LocalResourceModule();
            // The page is placed on a shown form so its controls have handles; Dispose later
            // closes that form through OpenForms.
            new Form { Controls = { page } }.Show();

            Assert.Null(ImportFromPage(page, file));
            // Tag holds the package id and sub-item 1 the author column.
            Assert.Contains(Listed(page), i => (Guid)i.Tag == id && i.Text == "V8" && i.SubItems[1].Text == "Brivono 发布");
            Assert.True(DownloadManager.Default.IsDownloaded(id));
        }

        [Fact]
        public void Import_FileThatIsNoPackage_ShowsErrorAndClose()
        {
            string file = TempFile();
            File.WriteAllText(file, "not a zip");
            var page = new LocalResourceModule();
            new Form { Controls = { page } }.Show();
            // Taken before the import so that a failed import can be shown to add nothing.
            int before = DownloadManager.Default.PackageKeys.Count;

            Assert.StartsWith(UI.SR.ResourceImport_Error, ImportFromPage(page, file));
            // Compares the page's row count with the manager's package count from before the
            // import.
            Assert.Equal(before, Listed(page).Length);
            // A file that cannot be imported must not be left in the automatic add folder.
            Assert.Empty(Directory.GetFiles(GlobalSettings.Default.AutomaticallyAddPath));
        }

        [Fact]
        public void View_PackageWithFileInFolderWithoutFolderEntry_ShowsIt()
        {
            var id = Guid.NewGuid();
            string file = Sound(id, "V8");
            // ToArray still works after ZipOutputStream, which owns the stream by default, closes
            // it on dispose.
            var zipped = new MemoryStream();
            using (var zip = new ZipFile(file))
            using (var output = new ZipOutputStream(zipped))
            {
                // Keeps the original archive comment on the rewritten package.
                output.SetComment(zip.ZipFileComment);
                // Written first, with no separate "docs/" directory entry, so the viewer has to
                // create the folder itself when it extracts the file.
                output.PutNextEntry(new ZipEntry("docs/readme.txt"));
                output.Write(Pcm, 0, 10);
                foreach (ZipEntry entry in zip)
                {
                    output.PutNextEntry(new ZipEntry(entry.Name));
                    // The original entries are copied after it, recompressed under the same names.
                    zip.GetInputStream(entry).CopyTo(output);
                }
            }
            // Written only after the using block, once ZipFile has released the original file.
            File.WriteAllBytes(file, zipped.ToArray());

            var form = new PackageViewForm(file);
            form.Show();

            Assert.True(Pump(() => Field<PictureBox>(form, "pictureBoxIcon").Image != null));
            // The viewer extracts into cache/<id in N format> beside the package file, keeping the
            // docs subfolder.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(file), "cache", id.ToString("N"), "docs", "readme.txt")));
        }

        [Fact]
        public void View_StreamedPackageForOtherVehicleType_ShowsIt_OffersNoModule()
        {
            string file = Sound(Guid.NewGuid(), "V8", product: VehicleTypes.Boat);
            // Replaces the file with the streamed form of the same package.
            File.WriteAllBytes(file, Streamed(file));
            var form = new PackageViewForm(file);
            form.Show();
            Assert.True(Pump(() => Field<PictureBox>(form, "pictureBoxIcon").Image != null));
            // The module is connected only after the package has loaded, so the test checks the
            // viewer's handling of DeviceAdded rather than its first scan.
            using (var module = new SimulatedModule("pro"))
            {
                Connect(module);
                // The boat package is meant for another vehicle type, so the module must not be
                // offered and installing stays disabled.
                Assert.Equal(0, Field<ComboBox>(form, "cmbDeviceList").Items.Count);
                Assert.False(Field<Button>(form, "btnToDevice").Enabled);
            }
        }
    }
}
