// Stand-in for the client SDK's item picker dialog (VideoOS.Platform.UI): lists the items of one
// kind from the given tree; OK takes the selected one.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace VideoOS.Platform.UI
{
    public class ItemPickerForm : Form
    {
        readonly ListBox _list = new ListBox { Dock = DockStyle.Fill };
        public Guid KindFilter { get; set; }
        public bool AutoAccept { get; set; }
        /// <summary>
        /// Kept but never shown in this stub, unlike the SDK picker, which shows it above the
        /// items.
        /// </summary>
        public string TopLabel { get; set; }
        public Item SelectedItem { get { return _list.SelectedItem as Item; } }

        public ItemPickerForm()
        {
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.Add(_list);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            _list.DoubleClick += (s, e) => { if (AutoAccept && SelectedItem != null) DialogResult = DialogResult.OK; };
        }

        public void Init(List<Item> items)
        {
            foreach (var item in items) Add(item);
        }

        void Add(Item item)
        {
            if (item.FQID.Kind == KindFilter && item.FQID.FolderType == FolderType.No) _list.Items.Add(item);
            foreach (var child in item.GetChildren()) Add(child);
        }
    }
}
