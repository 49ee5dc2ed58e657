// Stands in for the video management client: one window with the plug-in's side panels and the
// tiles of a window's view. Commands the plug-in sends to the client are printed on standard output.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Message = VideoOS.Platform.Messaging.Message;

namespace SmartClient
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var host = new Host(args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml"));
            host.Start();
            var window = new HostWindow(host);
            window.FormClosing += (s, e) => host.Stop();
            Application.Run(window);
        }
    }

    public class HostWindow : Form
    {
        readonly ComboBox _windows = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        readonly TableLayoutPanel _tiles = new TableLayoutPanel { Dock = DockStyle.Fill };
        readonly Timer _timer = new Timer { Interval = 500 };

        public HostWindow(Host host)
        {
            Text = "Smart Client";
            Width = 1000;
            Height = 700;
            var panels = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 420, FlowDirection = FlowDirection.TopDown, AutoScroll = true, WrapContents = false };
            foreach (var panel in host.SidePanels()) panels.Controls.Add(panel);
            Controls.Add(_tiles);
            Controls.Add(_windows);
            Controls.Add(panels);
            _timer.Tick += (s, e) => Refresh();
            Shown += (s, e) =>
            {
                Refresh();
                Select(_windows.Items.Cast<Item>().FirstOrDefault(), 0);
                _timer.Start();
            };
            FormClosing += (s, e) => _timer.Stop();
        }

        /// <summary>As in the client: select the window, then the tile in its view.</summary>
        void Select(Item window, int index)
        {
            if (window == null) return;
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.MultiWindowCommand,
                new MultiWindowCommandData { MultiWindowCommand = "SelectWindow", Window = window.FQID }));
            EnvironmentManager.Instance.SendMessage(new Message(MessageId.SmartClient.SetSelectedViewItemCommand,
                new SetSelectedViewItemData { LayoutIndex = index, MoveCommand = "Index" }));
        }

        new void Refresh()
        {
            var windows = Configuration.Instance.GetItemsByKind(Kind.Window);
            if (!windows.SequenceEqual(_windows.Items.Cast<Item>()))
            {
                var selected = _windows.SelectedItem;
                _windows.Items.Clear();
                _windows.Items.AddRange(windows.ToArray());
                _windows.SelectedItem = windows.Contains(selected) ? selected : windows.FirstOrDefault();
            }
            var window = _windows.SelectedItem as Item;
            var view = window == null ? null : window.GetChildren().FirstOrDefault();
            var tiles = view == null ? new System.Collections.Generic.List<Item>() : view.GetChildren();
            int columns = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(tiles.Count)));
            if (_tiles.Controls.Count != tiles.Count || _tiles.Tag != view)
            {
                _tiles.Controls.Clear();
                _tiles.Tag = view;
                _tiles.ColumnCount = columns;
                _tiles.ColumnStyles.Clear();
                _tiles.RowStyles.Clear();
                for (int i = 0; i < columns; i++) _tiles.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / columns));
                int rows = Math.Max(1, (tiles.Count + columns - 1) / columns);
                for (int i = 0; i < rows; i++) _tiles.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / rows));
                for (int i = 0; i < tiles.Count; i++)
                {
                    int index = i;
                    var tile = new Button { Dock = DockStyle.Fill, Height = 120 };
                    tile.Click += (s, e) => Select(window, index);
                    _tiles.Controls.Add(tile);
                }
            }
            for (int i = 0; i < tiles.Count; i++)
            {
                string id = tiles[i].Properties.ContainsKey("CurrentCameraId") ? tiles[i].Properties["CurrentCameraId"] : "";
                Guid cameraId;
                Item camera = Guid.TryParse(id, out cameraId) ? Configuration.Instance.GetItem(cameraId, Kind.Camera) : null;
                _tiles.Controls[i].Text = (i + 1) + ": " + (camera != null ? camera.Name : id == "" ? "(empty)" : id);
            }
        }
    }
}
