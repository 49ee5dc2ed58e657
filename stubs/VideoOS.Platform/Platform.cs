// Stand-in for the video management client's SDK (VideoOS.Platform): the item tree, the
// environment and the client control the plug-in calls. No real client or server behind it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public enum FolderType { No, SystemDefined, UserDefined }
    public enum HasChildren { No, Yes }
    public enum ItemHierarchy { SystemDefined, UserDefined, Both }
    public enum EnvironmentType { SmartClient, Administration, Service, Standalone }
    public enum Mode { ClientLive, ClientPlayback, ClientSetup }

    public static class Kind
    {
        public static readonly Guid Server = new Guid("00000000-0000-0000-0001-000000000001");
        public static readonly Guid Camera = new Guid("00000000-0000-0000-0001-000000000002");
        public static readonly Guid Preset = new Guid("00000000-0000-0000-0001-000000000003");
        public static readonly Guid TriggerEvent = new Guid("00000000-0000-0000-0001-000000000004");
        public static readonly Guid Screen = new Guid("00000000-0000-0000-0001-000000000005");
        public static readonly Guid Window = new Guid("00000000-0000-0000-0001-000000000006");
        public static readonly Guid View = new Guid("00000000-0000-0000-0001-000000000007");
        public static readonly Guid ViewItemInstance = new Guid("00000000-0000-0000-0001-000000000008");
    }

    public class ServerId
    {
        public Guid Id = Guid.Empty;
        public override string ToString() { return "Server"; }
    }

    public class FQID
    {
        public ServerId ServerId = Site.ServerId;
        public Guid ObjectId;
        public Guid ParentId;
        public Guid Kind;
        public FolderType FolderType = FolderType.No;
        public override string ToString() { return "(" + ObjectId + ")"; }
    }

    public class Item
    {
        internal readonly List<Item> Children = new List<Item>();
        public FQID FQID { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Properties { get; set; }
        public Item() { FQID = new FQID(); Properties = new Dictionary<string, string>(); }
        public Item(FQID fqid, string name) : this() { FQID = fqid; Name = name; }
        public virtual HasChildren HasChildren { get { return Children.Count > 0 ? HasChildren.Yes : HasChildren.No; } }
        public virtual List<Item> GetChildren() { lock (Site.Lock) return new List<Item>(Children); }
        public override string ToString() { return Name; }
    }

    public class ConfigItem : Item
    {
        public ConfigItem AddChild(string name, Guid kind, FolderType folderType)
        {
            var child = new Client.ViewAndLayoutItem { Name = name };
            child.FQID = new FQID { ObjectId = Guid.NewGuid(), Kind = kind, FolderType = folderType };
            lock (Site.Lock) { Children.Add(child); Site.Register(child); }
            return child;
        }
        public void RemoveChild(Item child) { lock (Site.Lock) Children.Remove(child); }
        /// <summary>
        /// Empty in this stub, so changed properties stay in memory only, whereas the SDK's
        /// PropertiesModified saves the item's configuration.
        /// </summary>
        public void PropertiesModified() { }
    }

    /// <summary>The loaded site: the item tree, alarm definitions and alarms, read from a site XML file.</summary>
    public static class Site
    {
        internal static readonly object Lock = new object();
        internal static readonly ServerId ServerId = new ServerId();
        internal static readonly Dictionary<Guid, List<Item>> Tops = new Dictionary<Guid, List<Item>>();
        internal static readonly Dictionary<Guid, Item> All = new Dictionary<Guid, Item>();
        internal static readonly List<Item> PluginItems = new List<Item>();
        internal static readonly List<ConfigurationItems.AlarmDefinition> AlarmDefinitions = new List<ConfigurationItems.AlarmDefinition>();
        internal static readonly List<Data.Alarm> Alarms = new List<Data.Alarm>();

        internal static void Register(Item item) { All[item.FQID.ObjectId] = item; }

        internal static List<Item> Top(Guid kind)
        {
            if (!Tops.ContainsKey(kind)) Tops[kind] = new List<Item>();
            return Tops[kind];
        }

        /// <summary>Loads (or reloads) the site file, as a new client session: windows opened at run time are gone, the main window is selected.</summary>
        public static void Load(string path, EnvironmentType environmentType = EnvironmentType.SmartClient)
        {
            var root = System.Xml.Linq.XDocument.Load(path).Root;
            lock (Lock)
            {
                EnvironmentManager.Instance.EnvironmentType = environmentType;
                Tops.Clear(); All.Clear(); PluginItems.Clear(); AlarmDefinitions.Clear(); Alarms.Clear();
                foreach (var e in root.Elements())
                {
                    switch (e.Name.LocalName)
                    {
                        case "alarmDefinition":
                            AlarmDefinitions.Add(new ConfigurationItems.AlarmDefinition { Id = Guid.Parse(Attr(e, "id")), Name = Attr(e, "name"), RelatedCameraList = Attr(e, "relatedCameras"), TriggerEventlist = Attr(e, "triggerEvent") });
                            break;
                        case "alarm":
                            Alarms.Add(Data.Alarm.FromXml(e));
                            break;
                        case "pluginItem":
                            PluginItems.Add(Build(e));
                            break;
                        default:
                            var item = Build(e);
                            Top(item.FQID.Kind).Add(item);
                            break;
                    }
                }
                var windows = Top(Kind.Window);
                ClientHandling.MainWindowId = windows.Count > 0 ? windows[0].FQID.ObjectId : Guid.Empty;
                ClientHandling.SelectedWindowId = ClientHandling.MainWindowId;
            }
        }

        static string Attr(System.Xml.Linq.XElement e, string name)
        {
            var a = e.Attribute(name);
            return a == null ? "" : a.Value;
        }

        static readonly Dictionary<string, Guid> Kinds = new Dictionary<string, Guid>
        {
            { "recorder", Kind.Camera }, { "events", Kind.TriggerEvent }, { "camera", Kind.Camera }, { "preset", Kind.Preset }, { "event", Kind.TriggerEvent },
            { "screen", Kind.Screen }, { "window", Kind.Window }, { "view", Kind.View }, { "viewGroup", Kind.View },
            { "viewItem", Kind.ViewItemInstance }, { "pluginItem", Guid.Empty }
        };

        static Item Build(System.Xml.Linq.XElement e)
        {
            string tag = e.Name.LocalName;
            Item item = tag == "view" ? new Client.ViewAndLayoutItem() : tag == "viewGroup" ? new ConfigItem() : new Item();
            item.Name = Attr(e, "name");
            string id = Attr(e, "id");
            item.FQID = new FQID { ObjectId = id == "" ? Guid.NewGuid() : Guid.Parse(id), Kind = Kinds[tag] };
            if (tag == "recorder" || tag == "events" || tag == "viewGroup")
                item.FQID.FolderType = (FolderType)Enum.Parse(typeof(FolderType), Attr(e, "folder") == "" ? "UserDefined" : Attr(e, "folder"));
            foreach (var p in e.Elements("property")) item.Properties[Attr(p, "key")] = Attr(p, "value");
            if (tag == "viewItem") item.Properties["CurrentCameraId"] = Attr(e, "camera");
            if (tag == "window")
                foreach (var a in new[] { "Location.X", "Location.Y", "Size.Width", "Size.Height" })
                    if (Attr(e, a) != "") item.Properties[a] = Attr(e, a);
            foreach (var c in e.Elements().Where(c => c.Name.LocalName != "property"))
            {
                var child = Build(c);
                child.FQID.ParentId = item.FQID.ObjectId;
                item.Children.Add(child);
            }
            if (tag == "view") ((Client.ViewAndLayoutItem)item).SetSiteLayout(Attr(e, "layout"));
            Register(item);
            return item;
        }
    }

    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();
        public FQID ServerFQID { get { return EnvironmentManager.Instance.MasterSite; } }

        public List<Item> GetItems()
        {
            lock (Site.Lock) return Site.Tops.Values.SelectMany(l => l).ToList();
        }
        /// <summary>
        /// This stub ignores the hierarchy and returns every top item of every kind, whereas the
        /// SDK returns the top items of the chosen hierarchy.
        /// </summary>
        public List<Item> GetItems(ItemHierarchy hierarchy) { return GetItems(); }
        public List<Item> GetItemsByKind(Guid kind)
        {
            lock (Site.Lock) return new List<Item>(Site.Top(kind));
        }
        public Item GetItem(FQID fqid) { return fqid == null ? null : GetItem(fqid.ObjectId, fqid.Kind); }
        public Item GetItem(Guid objectId, Guid kind)
        {
            lock (Site.Lock)
            {
                Item item;
                if (!Site.All.TryGetValue(objectId, out item) || item.FQID.Kind != kind) return null;
                if (kind == Kind.Window && !Site.Top(Kind.Window).Contains(item)) return null;
                return item;
            }
        }
        /// <summary>
        /// This stub ignores all three arguments and returns every pluginItem read from the site
        /// file, whereas the SDK returns the plug-in's configurations of that kind under the
        /// parent.
        /// </summary>
        public List<Item> GetItemConfigurations(Guid pluginId, Item parentItem, Guid kind)
        {
            lock (Site.Lock) return new List<Item>(Site.PluginItems);
        }
    }

    public class EnvironmentManager
    {
        public static EnvironmentManager Instance { get; } = new EnvironmentManager();
        public EnvironmentType EnvironmentType { get; set; } = EnvironmentType.SmartClient;
        public FQID MasterSite { get; } = new FQID { ObjectId = Guid.Empty, Kind = Kind.Server };

        public Collection<object> SendMessage(Message message) { return SendMessage(message, null, null); }
        public Collection<object> SendMessage(Message message, FQID destination) { return SendMessage(message, destination, null); }
        public Collection<object> SendMessage(Message message, FQID destination, FQID sender)
        {
            return MessageCommunication.Dispatcher.Deliver(message, destination, sender);
        }
        public void PostMessage(Message message, FQID destination)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => MessageCommunication.Dispatcher.Deliver(message, destination, null));
        }
        /// <summary>
        /// Writes one console line in this stub instead of showing the SDK's exception dialog.
        /// </summary>
        public void ExceptionDialog(string source, Exception ex)
        {
            Console.WriteLine("ExceptionDialog " + source + ": " + ex.Message);
        }
    }

    public class ClientControl
    {
        public static ClientControl Instance { get; } = new ClientControl();
        public static readonly Guid LiveBuildInWorkSpaceId = new Guid("00000000-0000-0000-0002-000000000001");
        public static readonly Guid PlaybackBuildInWorkSpaceId = new Guid("00000000-0000-0000-0002-000000000002");

        public delegate void NewImageViewerControlHandler(Client.ImageViewerAddOn imageViewerAddOn);
        /// <summary>Raised by a renderer for each new image viewer; there is none here.</summary>
        public event NewImageViewerControlHandler NewImageViewerControlEvent;

        /// <summary>Runs the action on the host's UI thread when it has a window, else on the calling thread.</summary>
        public void CallOnUiThread(Action action)
        {
            var forms = System.Windows.Forms.Application.OpenForms;
            var form = forms.Count > 0 ? forms[0] : null;
            if (form != null && form.InvokeRequired && form.IsHandleCreated) form.Invoke(action);
            else action();
        }

        public ConfigItem CreateTemporaryGroupItem(string name)
        {
            var group = new ConfigItem { Name = name };
            group.FQID = new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.View, FolderType = FolderType.UserDefined };
            lock (Site.Lock) Site.Register(group);
            return group;
        }
    }
}
