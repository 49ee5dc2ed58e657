// Stand-in for the client SDK's plug-in base classes (VideoOS.Platform.Client, .Admin, .Background)
// and its view and layout items. No real client or renderer behind it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace VideoOS.Platform
{
    public abstract class PluginDefinition
    {
        public abstract void Init();
        public abstract void Close();
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual Guid SharedNodeId { get { return Guid.Empty; } }
        public virtual string Manufacturer { get { return ""; } }
        public virtual string VersionString { get { return ""; } }
        public virtual Image Icon { get { return null; } }
        public virtual List<string> PluginDefinedMessageIds { get { return new List<string>(); } }
        public virtual List<Admin.SecurityAction> SecurityActions { get; set; }
        public virtual List<Admin.ItemNode> ItemNodes { get { return new List<Admin.ItemNode>(); } }
        public virtual ICollection<Admin.TabPlugin> TabPlugins { get { return new List<Admin.TabPlugin>(); } }
        public virtual List<Admin.ToolsOptionsDialogPlugin> ToolsOptionsDialogPlugins { get { return new List<Admin.ToolsOptionsDialogPlugin>(); } }
        public virtual System.Windows.Forms.UserControl GenerateUserControl() { return null; }
        public virtual bool UserControlFillEntirePanel { get { return false; } }
        public virtual List<Client.ViewItemPlugin> ViewItemPlugins { get { return new List<Client.ViewItemPlugin>(); } }
        public virtual System.Collections.ObjectModel.Collection<Client.SettingsPanelPlugin> SettingsPanelPlugins { get { return new System.Collections.ObjectModel.Collection<Client.SettingsPanelPlugin>(); } }
        public virtual List<Client.SidePanelPlugin> SidePanelPlugins { get { return new List<Client.SidePanelPlugin>(); } }
        public virtual List<Client.WorkSpacePlugin> WorkSpacePlugins { get { return new List<Client.WorkSpacePlugin>(); } }
        public virtual List<Client.ViewItemToolbarPlugin> ViewItemToolbarPlugins { get { return new List<Client.ViewItemToolbarPlugin>(); } }
        public virtual List<Client.WorkSpaceToolbarPlugin> WorkSpaceToolbarPlugins { get { return new List<Client.WorkSpaceToolbarPlugin>(); } }
        public virtual List<Client.ViewLayout> ViewLayouts { get { return new List<Client.ViewLayout>(); } }
        public virtual List<Background.BackgroundPlugin> BackgroundPlugins { get { return new List<Background.BackgroundPlugin>(); } }
    }
}

namespace VideoOS.Platform.Admin
{
    public enum Category { Text, VideoIn, Server }
    public enum ItemsAllowed { None, One, Many }
    public class SecurityAction { }
    public class TabPlugin { }
    public class ToolsOptionsDialogPlugin { }
    public abstract class ItemManager { }

    public class ItemNode
    {
        public ItemNode(Guid kind, Guid parentKind, string name, Image image, string namePlural, Image imagePlural,
            Category category, bool isTop, ItemsAllowed itemsAllowed, ItemManager itemManager, List<ItemNode> children)
        {
            // Only kind, name and item manager are kept here; the other arguments, such as parent
            // kind, images, category and children, are ignored, unlike the SDK's ItemNode.
            Kind = kind; Name = name; ItemManager = itemManager;
        }
        public Guid Kind { get; }
        public string Name { get; }
        public ItemManager ItemManager { get; }
    }
}

namespace VideoOS.Platform.Background
{
    public abstract class BackgroundPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public abstract void Init();
        public abstract void Close();
    }
}

namespace VideoOS.Platform.Client
{
    public enum WorkSpaceState { Normal, Setup, Maximized }

    public class SidePanelPlaceDefinition
    {
        public Guid WorkSpaceId { get; set; }
        public List<WorkSpaceState> WorkSpaceStates { get; set; }
    }

    /// <summary>A plug-in's property store, kept in memory for the run.</summary>
    public abstract class PropertyHolder
    {
        readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        public string GetProperty(string key) { string v; return _properties.TryGetValue(key, out v) ? v : null; }
        public void SetProperty(string key, string value) { _properties[key] = value; }
    }

    public abstract class SidePanelPlugin
    {
        public abstract void Init();
        public abstract void Close();
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual SidePanelUserControl GenerateUserControl() { return null; }
        public virtual SidePanelWpfUserControl GenerateWpfUserControl() { return null; }
        public virtual List<SidePanelPlaceDefinition> SidePanelPlaceDefinitions { get { return new List<SidePanelPlaceDefinition>(); } }
    }

    public class SidePanelUserControl : System.Windows.Forms.UserControl
    {
        public virtual void Init() { }
        public virtual void Close() { }
    }

    public class SidePanelWpfUserControl : System.Windows.Controls.UserControl
    {
        public virtual void Init() { }
        public virtual void Close() { }
    }

    public class PropertiesWpfUserControl : System.Windows.Controls.UserControl
    {
        public virtual void Init() { }
        public virtual void Close() { }
    }

    public class ViewItemWpfUserControl : System.Windows.Controls.UserControl
    {
        public virtual void Init() { }
        public virtual void Close() { }
    }

    public abstract class SettingsPanelPlugin : PropertyHolder
    {
        public abstract Guid Id { get; }
        public abstract string Title { get; }
        public abstract void Init();
        public abstract void Close();
        public abstract void CloseUserControl();
        public abstract System.Windows.Controls.UserControl GenerateUserControl();
        public abstract bool TrySaveChanges(out string errorMessage);
        /// <summary>
        /// Loading and saving are empty here, unlike the SDK, which reads these properties from and
        /// writes them to the configuration.
        /// </summary>
        public void LoadProperties(bool userProperties) { }
        public void SaveProperties(bool userProperties) { }
    }

    public abstract class ViewItemPlugin
    {
        public abstract void Init();
        public abstract void Close();
        public abstract Guid Id { get; }
        public abstract Image Icon { get; }
        public abstract string Name { get; }
        public abstract ViewItemManager GenerateViewItemManager();
    }

    public abstract class ViewItemManager : PropertyHolder
    {
        protected ViewItemManager(string name) { }
        public virtual void PropertiesLoaded() { }
        /// <summary>
        /// Empty here; in the SDK this saves the view item's properties with the view's
        /// configuration.
        /// </summary>
        public void SaveProperties() { }
        public virtual ViewItemWpfUserControl GenerateViewItemWpfUserControl() { return null; }
        public virtual PropertiesWpfUserControl GeneratePropertiesWpfUserControl() { return null; }
    }

    public abstract class ViewItemToolbarPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
    }

    public abstract class ViewLayout
    {
        public abstract Guid Id { get; }
        public abstract string DisplayName { get; }
    }

    public abstract class WorkSpacePlugin { }
    public abstract class WorkSpaceToolbarPlugin { }

    /// <summary>A view: its layout's cells are its view items (tiles), in layout order.</summary>
    public class ViewAndLayoutItem : ConfigItem
    {
        public static readonly Guid CameraBuiltinId = new Guid("00000000-0000-0000-0003-000000000001");
        public static readonly Guid EmptyBuiltinId = new Guid("00000000-0000-0000-0003-000000000002");
        Rectangle[] _layout = new Rectangle[0];

        /// <summary>Setting a layout makes one empty view item for each cell of a positive size.</summary>
        public Rectangle[] Layout
        {
            get { return _layout; }
            set
            {
                lock (Site.Lock)
                {
                    _layout = value;
                    Children.Clear();
                    foreach (var r in value.Where(r => r.Width > 0 && r.Height > 0))
                        Children.Add(NewTile(""));
                }
            }
        }

        internal void SetSiteLayout(string layout)
        {
            int n = layout == "" ? 1 : int.Parse(layout.Split('x')[0]);
            _layout = Enumerable.Range(0, n * n).Select(i => new Rectangle(i % n * 1000 / n, i / n * 1000 / n, 1000 / n, 1000 / n)).ToArray();
        }

        Item NewTile(string cameraId)
        {
            var tile = new Item(new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.ViewItemInstance }, "View item");
            tile.Properties["CurrentCameraId"] = cameraId;
            Site.Register(tile);
            return tile;
        }

        /// <summary>Puts a built-in view item (a camera, or empty) into the cell at index.</summary>
        public void InsertBuiltinViewItem(int index, Guid builtinId, Dictionary<string, string> properties)
        {
            lock (Site.Lock)
            {
                // Only the CameraId property is kept here, and only for the camera built-in; any
                // other properties passed in are dropped.
                string camera = builtinId == CameraBuiltinId && properties.ContainsKey("CameraId") ? properties["CameraId"] : "";
                Children[index].Properties["CurrentCameraId"] = camera;
            }
        }

        /// <summary>
        /// Does nothing here; in the SDK this writes the view's changes to the server.
        /// </summary>
        public void Save() { }
    }

    public class ActiveElementsOverlayRenderParameters
    {
        public bool FollowDigitalZoom { get; set; }
        public bool ShowAlways { get; set; }
        public int ZOrder { get; set; }
    }

    public class WindowInformation
    {
        public Item Window { get; set; }
        public ViewAndLayoutItem ViewAndLayoutItem { get; set; }
    }

    /// <summary>An image viewer of the client, as a renderer hands it to plug-ins; none is made here.</summary>
    public class ImageViewerAddOn
    {
        public bool ShowMetadataOverlay { get; set; }
        public Size PaintSize { get; set; }
        public Point PaintLocation { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public FQID CameraFQID { get; set; }
        public WindowInformation WindowInformation { get; set; }
        /// <summary>
        /// Neither event is ever raised in this stub, unlike the client, which raises them when the
        /// viewer closes or moves.
        /// </summary>
        public event EventHandler CloseEvent;
        public event EventHandler UserControlSizeOrLocationChangedEvent;
        /// <summary>
        /// Nothing is drawn here; in the client the elements are shown over the camera image.
        /// </summary>
        public void ActiveElementsOverlayAdd(List<System.Windows.FrameworkElement> elements, ActiveElementsOverlayRenderParameters parameters) { }
    }
}
