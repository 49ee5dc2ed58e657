// Stand-in for the client SDK's messaging (VideoOS.Platform.Messaging): one dispatcher that hands a
// message to the receivers registered for its id, then to the client's own handling, which prints
// every command it handles as one line on standard output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VideoOS.Platform.Messaging
{
    public delegate object MessageReceiver(Message message, FQID destination, FQID sender);

    public class Message
    {
        public Message(string messageId) { MessageId = messageId; }
        public Message(string messageId, object data) { MessageId = messageId; Data = data; }
        public string MessageId { get; set; }
        public object Data { get; set; }
        public FQID RelatedFQID { get; set; }
        public override string ToString() { return MessageId; }
    }

    public static class MessageId
    {
        public static class SmartClient
        {
            public const string MultiWindowCommand = "SmartClient.MultiWindowCommand";
            public const string SetSelectedViewItemCommand = "SmartClient.SetSelectedViewItemCommand";
            public const string PlaybackCommand = "SmartClient.PlaybackCommand";
            public const string ChangeModeCommand = "SmartClient.ChangeModeCommand";
            public const string ApplicationControlCommand = "SmartClient.ApplicationControlCommand";
            public const string SelectedViewItemChangedIndication = "SmartClient.SelectedViewItemChangedIndication";
        }
        public static class Control
        {
            public const string PTZMoveCommand = "Control.PTZMoveCommand";
            public const string PTZMoveStartCommand = "Control.PTZMoveStartCommand";
            public const string PTZMoveStopCommand = "Control.PTZMoveStopCommand";
            public const string TriggerCommand = "Control.TriggerCommand";
        }
    }

    public static class MultiWindowCommands
    {
        public const string OpenFloatingWindow = "OpenFloatingWindow";
        public const string SelectWindow = "SelectWindow";
        public const string MinimizeWindow = "MinimizeWindow";
        public const string RestoreWindow = "RestoreWindow";
    }

    public class MultiWindowCommandData
    {
        public string MultiWindowCommand { get; set; }
        public FQID Screen { get; set; }
        public FQID Window { get; set; }
        public FQID View { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool PlaybackSupportedInFloatingWindow { get; set; }
    }

    public class SetSelectedViewItemData
    {
        public int LayoutIndex { get; set; }
        public string MoveCommand { get; set; }
    }

    public class PlaybackCommandData
    {
        public string Command { get; set; }
        public DateTime DateTime { get; set; }
        public double Speed { get; set; }
    }

    public class PTZMoveStartCommandData2
    {
        public double Pan, Tilt, Zoom;
        public double PanSpeed, TiltSpeed, ZoomSpeed;
    }

    public class CommunicationIdFilter
    {
        public CommunicationIdFilter(string messageId) { MessageId = messageId; }
        public string MessageId { get; }
    }

    public class MessageCommunication
    {
        internal static readonly MessageCommunication Dispatcher = new MessageCommunication();
        readonly List<KeyValuePair<object, KeyValuePair<string, MessageReceiver>>> _receivers = new List<KeyValuePair<object, KeyValuePair<string, MessageReceiver>>>();

        public object RegisterCommunicationFilter(MessageReceiver receiver, CommunicationIdFilter filter)
        {
            var token = new object();
            lock (_receivers) _receivers.Add(new KeyValuePair<object, KeyValuePair<string, MessageReceiver>>(token, new KeyValuePair<string, MessageReceiver>(filter.MessageId, receiver)));
            return token;
        }

        public void UnRegisterCommunicationFilter(object registration)
        {
            lock (_receivers) _receivers.RemoveAll(r => r.Key == registration);
        }

        internal Collection<object> Deliver(Message message, FQID destination, FQID sender)
        {
            List<MessageReceiver> receivers;
            lock (_receivers) receivers = _receivers.Where(r => r.Value.Key == message.MessageId).Select(r => r.Value.Value).ToList();
            var results = new Collection<object>();
            foreach (var receiver in receivers)
            {
                var result = receiver(message, destination, sender);
                if (result != null) results.Add(result);
            }
            var own = ClientHandling.Handle(message, destination);
            if (own != null) results.Add(own);
            return results;
        }
    }

    public static class MessageCommunicationManager
    {
        /// <summary>
        /// Starts nothing here, unlike the SDK, which opens the messaging connection to that
        /// server.
        /// </summary>
        public static void Start(ServerId serverId) { }
        /// <summary>
        /// Every server id gets the one in-process dispatcher here, so all registrations and
        /// messages share it.
        /// </summary>
        public static MessageCommunication Get(ServerId serverId) { return MessageCommunication.Dispatcher; }
    }
}

namespace VideoOS.Platform
{
    using VideoOS.Platform.Client;
    using VideoOS.Platform.Messaging;

    /// <summary>What the client itself does with the commands it is sent: windows, selection, printing.</summary>
    internal static class ClientHandling
    {
        internal static Guid MainWindowId;
        internal static Guid SelectedWindowId;
        static int _floatingCount;
        static readonly object PrintLock = new object();

        static void Print(string line) { lock (PrintLock) Console.WriteLine(line); }

        static string Short(string messageId) { return messageId.Substring(messageId.IndexOf('.') + 1); }

        static string Name(FQID fqid)
        {
            Item item;
            lock (Site.Lock) return fqid != null && Site.All.TryGetValue(fqid.ObjectId, out item) ? item.Name + fqid : "-";
        }

        internal static object Handle(Message message, FQID destination)
        {
            string id = message.MessageId;
            if (!id.Contains("Command")) return null;
            var window = message.Data as MultiWindowCommandData;
            if (window != null) return Window(window);
            var select = message.Data as SetSelectedViewItemData;
            if (select != null) { Select(select.LayoutIndex); return null; }
            var playback = message.Data as PlaybackCommandData;
            var ptz = message.Data as PTZMoveStartCommandData2;
            string data = playback != null ? playback.Command + " " + playback.DateTime.ToString("yyyy-MM-dd HH:mm:ss")
                : ptz != null ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "pan={0} tilt={1} zoom={2} speed={3},{4},{5}", ptz.Pan, ptz.Tilt, ptz.Zoom, ptz.PanSpeed, ptz.TiltSpeed, ptz.ZoomSpeed)
                : Convert.ToString(message.Data);
            Print(Short(id) + " " + data + (destination != null ? " to " + Name(destination) : ""));
            return null;
        }

        static object Window(MultiWindowCommandData d)
        {
            Print("MultiWindowCommand " + d.MultiWindowCommand + " window=" + Name(d.Window) + " view=" + Name(d.View)
                + (d.MultiWindowCommand == "OpenFloatingWindow" ? " " + d.X + "," + d.Y + " " + d.Width + "x" + d.Height : ""));
            lock (Site.Lock)
            {
                Item view = d.View == null || !Site.All.ContainsKey(d.View.ObjectId) ? null : Site.All[d.View.ObjectId];
                Item target = d.Window == null ? null : Configuration.Instance.GetItem(d.Window.ObjectId, Kind.Window);
                switch (d.MultiWindowCommand)
                {
                    case "OpenFloatingWindow":
                        var w = new Item(new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.Window }, "Floating Window " + ++_floatingCount);
                        w.Properties["Location.X"] = d.X.ToString();
                        w.Properties["Location.Y"] = d.Y.ToString();
                        w.Properties["Size.Width"] = d.Width.ToString();
                        w.Properties["Size.Height"] = d.Height.ToString();
                        if (view != null) w.Children.Add(view);
                        Site.Register(w);
                        Site.Top(Kind.Window).Add(w);
                        SelectedWindowId = w.FQID.ObjectId;
                        return w.FQID;
                    case "SetViewInWindow":
                        if (target != null && view != null) { target.Children.Clear(); target.Children.Add(view); }
                        break;
                    case "SelectWindow":
                        if (target != null) SelectedWindowId = target.FQID.ObjectId;
                        break;
                    case "MinimizeWindow":
                    case "RestoreWindow":
                        if (target != null) target.Properties["Minimized"] = (d.MultiWindowCommand == "MinimizeWindow").ToString();
                        break;
                    case "CloseSelectedWindow":
                        Site.Top(Kind.Window).RemoveAll(x => x.FQID.ObjectId == SelectedWindowId && x.FQID.ObjectId != MainWindowId);
                        break;
                }
            }
            return null;
        }

        /// <summary>Selects the tile at index in the selected window's view and tells the receivers.</summary>
        static void Select(int index)
        {
            Item tile;
            lock (Site.Lock)
            {
                Item window = Configuration.Instance.GetItem(SelectedWindowId, Kind.Window) ?? Configuration.Instance.GetItem(MainWindowId, Kind.Window);
                var view = window == null ? null : window.Children.FirstOrDefault();
                if (view == null || index < 0 || index >= view.Children.Count) return;
                SelectedWindowId = window.FQID.ObjectId;
                tile = view.Children[index];
            }
            Print("SetSelectedViewItemCommand " + index + " camera=" + tile.Properties["CurrentCameraId"]);
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.SelectedViewItemChangedIndication") { RelatedFQID = tile.FQID });
        }
    }
}
