/*
 * Fetches the sound catalogue with SoundListDocument.FromWeb each time the page is opened and
 * lists its items, each row tagged with its SoundItemDetails. The page writes nothing itself:
 * Install raises WriteAudioRequired with the selected item, and the handler of that event does the
 * write. SoundItemEventArgs carries the item to that handler.
 */
using System;
using System.Windows.Forms;

namespace Brivono.RCPlus.UI.Panels.Downloads
{
    public class SoundItemEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public SoundItemDetails Data { get; private set; }

        public SoundItemEventArgs(SoundItemDetails data)
        {
            this.Data = data;
        }
    }

    /// <summary>
    /// The sound catalogue of the update server; choosing a sound asks for it to be written.
    /// </summary>
    public class SoundListModule : ModuleBase
    {
        private readonly ListView lstSounds = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly Button btnInstall = new Button { Text = SR.Web_Install, Dock = DockStyle.Bottom };

        public event EventHandler<SoundItemEventArgs> WriteAudioRequired;

        public SoundListModule()
        {
            this.Title = SR.DeviceSoundList;
            this.lstSounds.Columns.Add("Name", 260);
            this.lstSounds.Columns.Add("Description", 300);
            this.Controls.Add(this.lstSounds);
            this.Controls.Add(this.btnInstall);
            // The button and a double-click both go through Install.
            this.btnInstall.Click += (s, e) => this.Install();
            this.lstSounds.DoubleClick += (s, e) => this.Install();
        }

        public override void Navigate(NavigateArguments args)
        {
            this.lstSounds.Items.Clear();
            try
            {
                Guid packageId;
                string name, desc, publisher;
                int revision;
                DateTime timestamp;
                // Of the values returned through out, only the name is shown, as the subtitle.
                var doc = SoundListDocument.FromWeb(out packageId, out name, out desc, out publisher, out revision, out timestamp);
                this.SubTitle = name;
                foreach (var item in doc.Items)
                {
                    this.lstSounds.Items.Add(new ListViewItem(new[] { item.Name, item.Description }) { Tag = item });
                }
            }
            catch (Exception ex)
            {
                // On failure the list holds one row with the error text and no Tag, so Install
                // ignores it.
                this.SubTitle = null;
                this.lstSounds.Items.Add(new ListViewItem(new[] { SR.RequestError, ex.Message }));
            }
            base.Navigate(args);
        }

        private void Install()
        {
            // No selection, or a row without an item in its Tag, gives null.
            var item = this.lstSounds.SelectedItems.Count > 0 ? this.lstSounds.SelectedItems[0].Tag as SoundItemDetails : null;
            // With no item or no subscriber, nothing happens.
            if (item != null && this.WriteAudioRequired != null)
            {
                this.WriteAudioRequired(this, new SoundItemEventArgs(item));
            }
        }
    }
}
