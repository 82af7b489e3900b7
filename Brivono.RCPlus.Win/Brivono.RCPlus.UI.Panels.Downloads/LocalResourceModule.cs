/*
 * Lists the packages that DownloadManager.Default holds, with name, publisher and revision, each
 * row tagged with its package key. The list is rebuilt on Navigate, after an import, and whenever
 * the manager raises PackageListChanged, which is posted to the UI thread with BeginInvoke.
 * Double-clicking a row passes its key to the main form, which writes that package.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Brivono.RCPlus.Win.Forms;

namespace Brivono.RCPlus.UI.Panels.Downloads
{
    /// <summary>
    /// The packages of the local library; a package file is imported from here.
    /// </summary>
    public class LocalResourceModule : ModuleBase
    {
        private readonly ListView lstPackages = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly Button btnImport = new Button { Text = "Import...", Dock = DockStyle.Top };

        public LocalResourceModule()
        {
            this.Title = "Resources";
            this.lstPackages.Columns.Add("Name", 240);
            this.lstPackages.Columns.Add("Publisher", 140);
            this.lstPackages.Columns.Add("Revision", 70);
            this.Controls.Add(this.lstPackages);
            this.Controls.Add(this.btnImport);
            this.btnImport.Click += (s, e) => this.Import();
            this.lstPackages.DoubleClick += (s, e) =>
            {
                if (this.lstPackages.SelectedItems.Count > 0)
                {
                    // The Tag is the Guid key that ShowPackages stored for the row.
                    RCPlusSubject.MainForm.WriteAudio((Guid)this.lstPackages.SelectedItems[0].Tag);
                }
            };
            // BeginInvoke rebuilds the list on the UI thread whatever thread raises the event.
            DownloadManager.Default.PackageListChanged += (s, e) => this.BeginInvoke(new Action(this.ShowPackages));
        }

        public override void Navigate(NavigateArguments args)
        {
            this.ShowPackages();
            base.Navigate(args);
        }

        private void Import()
        {
            // Only .rcx files can be chosen; cancelling the file dialog ends the import.
            using (var dialog = new OpenFileDialog { Filter = "Sound packages (*.rcx)|*.rcx" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                using (var form = new ImportResourcesForm(dialog.FileName))
                {
                    // The manager reloads its packages only when the import form reports OK.
                    if (form.ShowDialog(this) == DialogResult.OK)
                    {
                        DownloadManager.Default.ReloadPackages();
                    }
                }
            }
            // The list is refreshed whether or not anything was imported.
            this.ShowPackages();
        }

        private void ShowPackages()
        {
            var manager = DownloadManager.Default;
            this.lstPackages.Items.Clear();
            // ToList takes a snapshot of the keys before the loop asks the manager for each one.
            foreach (var id in manager.PackageKeys.ToList())
            {
                var package = manager.GetResource(id);
                // A key without a resource is skipped, so it gets no row.
                if (package == null)
                {
                    continue;
                }
                var resource = package.Resource;
                var item = new ListViewItem(new[] { resource.Name, resource.Publisher, resource.Revision.ToString() }) { Tag = id };
                this.lstPackages.Items.Add(item);
            }
        }
    }
}
