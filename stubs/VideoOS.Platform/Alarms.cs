// Stand-in for the client SDK's alarm and event types, its alarm client and the management
// server's alarm definitions. The alarms are the site file's, kept in memory: no event server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace VideoOS.Platform.Data
{
    public class EventSource
    {
        public FQID FQID { get; set; }
        public string Name { get; set; }
    }

    public class EventHeader
    {
        public DateTime Timestamp { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
        public string CustomTag { get; set; }
        public EventSource Source { get; set; }
    }

    public class AnalyticsObject
    {
        public string Value { get; set; }
    }

    public class BaseEvent
    {
        public EventHeader EventHeader { get; set; }
    }

    public class AnalyticsEvent : BaseEvent
    {
        public List<AnalyticsObject> ObjectList { get; set; }
    }

    public class Reference
    {
        public FQID FQID { get; set; }
    }

    public class ReferenceList : List<Reference> { }

    public class Alarm : BaseEvent
    {
        public Guid Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int State { get; set; }
        public string Description { get; set; }
        public ReferenceList ReferenceList { get; set; }
        public List<AnalyticsObject> ObjectList { get; set; }

        static DateTime Time(XElement e, string name)
        {
            var a = e.Attribute(name);
            return a == null ? DateTime.MinValue : DateTime.Parse(a.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        internal static Alarm FromXml(XElement e)
        {
            Func<string, string> attr = n => e.Attribute(n) == null ? "" : e.Attribute(n).Value;
            var refs = new ReferenceList();
            foreach (var id in attr("cameras").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                refs.Add(new Reference { FQID = new FQID { ObjectId = Guid.Parse(id), Kind = Kind.Camera } });
            Item source = attr("source") == "" ? null : Configuration.Instance.GetItem(Guid.Parse(attr("source")), Kind.Camera);
            return new Alarm
            {
                Id = Guid.Parse(attr("id")),
                State = attr("state") == "" ? 1 : int.Parse(attr("state")),
                StartTime = Time(e, "start"),
                EndTime = Time(e, "end"),
                Description = attr("description"),
                ReferenceList = refs,
                EventHeader = new EventHeader
                {
                    Timestamp = Time(e, "timestamp"),
                    Name = attr("name"),
                    Message = attr("message"),
                    Source = new EventSource { FQID = source == null ? null : source.FQID, Name = source == null ? "" : source.Name }
                }
            };
        }
    }
}

namespace VideoOS.Platform.Proxy.Alarm
{
    public enum Operator { Equals, NotEqual, GreaterThan, LessThan }
    public enum Target { StateId, Timestamp }
    public enum Order { Ascending, Descending }

    public class Condition
    {
        public Operator Operator { get; set; }
        public Target Target { get; set; }
        public object Value { get; set; }
    }

    public class OrderBy
    {
        public Order Order { get; set; }
        public Target Target { get; set; }
    }

    public class AlarmFilter
    {
        public Condition[] Conditions { get; set; }
        public OrderBy[] Orders { get; set; }
    }

    public class AlarmLine
    {
        public Guid Id { get; set; }
        public int State { get; set; }
        public DateTime Timestamp { get; set; }
        public string Name { get; set; }
    }
}

namespace VideoOS.Platform.Proxy.AlarmClient
{
    using VideoOS.Platform.Proxy.Alarm;

    public interface IAlarmClient
    {
        Data.Alarm Get(Guid id);
        AlarmLine[] GetAlarmLines(int from, int maxCount, AlarmFilter filter);
        void UpdateAlarm(Guid id, string comment, int stateValue, int priorityValue, DateTime reminderTime, string assignedTo);
    }

    public class AlarmClientManager
    {
        /// <summary>
        /// Any server id gets the same in-memory alarm client here, where the SDK gives a client
        /// connected to that server's event server.
        /// </summary>
        public IAlarmClient GetAlarmClient(ServerId serverId) { return Store; }
        static readonly SiteAlarmClient Store = new SiteAlarmClient();

        /// <summary>The site's alarms as an event server would serve them.</summary>
        class SiteAlarmClient : IAlarmClient
        {
            public Data.Alarm Get(Guid id)
            {
                lock (Site.Lock) return Site.Alarms.FirstOrDefault(a => a.Id == id);
            }

            static IComparable Value(Data.Alarm a, Target target)
            {
                return target == Target.StateId ? (IComparable)a.State.ToString() : a.EventHeader.Timestamp;
            }

            static bool Matches(Data.Alarm a, Condition c)
            {
                var value = Value(a, c.Target);
                int cmp = value.CompareTo(value is string ? Convert.ToString(c.Value) : (object)Convert.ToDateTime(c.Value));
                switch (c.Operator)
                {
                    case Operator.NotEqual: return cmp != 0;
                    case Operator.GreaterThan: return cmp > 0;
                    case Operator.LessThan: return cmp < 0;
                    default: return cmp == 0;
                }
            }

            public AlarmLine[] GetAlarmLines(int from, int maxCount, AlarmFilter filter)
            {
                lock (Site.Lock)
                {
                    IEnumerable<Data.Alarm> alarms = Site.Alarms.Where(a => (filter.Conditions ?? new Condition[0]).All(c => Matches(a, c)));
                    foreach (var order in (filter.Orders ?? new OrderBy[0]).Reverse())
                        alarms = order.Order == Order.Descending ? alarms.OrderByDescending(a => Value(a, order.Target)) : alarms.OrderBy(a => Value(a, order.Target));
                    return alarms.Skip(from).Take(maxCount)
                        .Select(a => new AlarmLine { Id = a.Id, State = a.State, Timestamp = a.EventHeader.Timestamp, Name = a.EventHeader.Name }).ToArray();
                }
            }

            /// <summary>
            /// Only the new state is kept here; the comment, priority, reminder time and assignee
            /// are ignored, whereas the event server records them with the alarm.
            /// </summary>
            public void UpdateAlarm(Guid id, string comment, int stateValue, int priorityValue, DateTime reminderTime, string assignedTo)
            {
                lock (Site.Lock)
                    foreach (var a in Site.Alarms.Where(a => a.Id == id)) a.State = stateValue;
                Console.WriteLine("UpdateAlarm " + id + " state=" + stateValue);
            }
        }
    }
}

namespace VideoOS.Platform.ConfigurationItems
{
    public class AlarmDefinition
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string RelatedCameraList { get; set; }
        public string TriggerEventlist { get; set; }
    }

    public class AlarmDefinitionFolder
    {
        public List<AlarmDefinition> AlarmDefinitions { get { lock (Site.Lock) return new List<AlarmDefinition>(Site.AlarmDefinitions); } }
    }

    public class ManagementServer
    {
        /// <summary>
        /// The server id is ignored and no connection is made here, unlike the SDK's
        /// ManagementServer, which reads its configuration from that server.
        /// </summary>
        public ManagementServer(ServerId serverId) { }
        public AlarmDefinitionFolder AlarmDefinitionFolder { get; } = new AlarmDefinitionFolder();
    }
}

namespace VideoOS.Platform.Data
{
    /// <summary>A camera's recorded streams; there are no recordings here.</summary>
    public class StreamDataSource
    {
        public StreamDataSource(Item item) { if (item == null) throw new ArgumentNullException("item"); }
        public List<string> GetTypes() { return new List<string>(); }
    }
}
