// Stand-in for System.Diagnostics.Eventing.Reader, Windows' event-log reader, which Mono's
// System.Core lacks at run time. Just the members sup_wermonitor uses; it reads the entries of
// Mono's own event log (MONO_EVENTLOG_TYPE) of the named log whose source is the provider the
// query names, newest first under ReverseDirection. An entry's InstanceId, Index, TimeGenerated and
// ReplacementStrings are the record's Id, RecordId, TimeCreated and Properties.
namespace System.Diagnostics.Eventing.Reader
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        public string Path { get; }
        public string Query { get; }
        public bool ReverseDirection { get; set; }
    }

    public class EventProperty
    {
        internal EventProperty(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class EventRecord
    {
        internal EventRecord(EventLogEntry entry)
        {
            Id = (int)entry.InstanceId;
            RecordId = entry.Index;
            TimeCreated = entry.TimeGenerated;
            Properties = entry.ReplacementStrings.Select(s => new EventProperty(s)).ToList();
        }

        public int Id { get; }
        public long? RecordId { get; }
        public DateTime? TimeCreated { get; }
        public IList<EventProperty> Properties { get; }
    }

    public class EventLogReader : IDisposable
    {
        private readonly Queue<EventLogEntry> entries;

        public EventLogReader(EventLogQuery query)
        {
            Match provider = Regex.Match(query.Query ?? "", "Provider/@Name=[\"']([^\"']+)[\"']");
            IEnumerable<EventLogEntry> all = new EventLog(query.Path).Entries.Cast<EventLogEntry>()
                .Where(e => !provider.Success || e.Source == provider.Groups[1].Value)
                .OrderBy(e => e.Index);
            entries = new Queue<EventLogEntry>(query.ReverseDirection ? all.Reverse() : all);
        }

        public EventRecord ReadEvent()
        {
            return entries.Count > 0 ? new EventRecord(entries.Dequeue()) : null;
        }

        public void CancelReading()
        {
            entries.Clear();
        }

        public void Dispose()
        {
            entries.Clear();
        }
    }
}
