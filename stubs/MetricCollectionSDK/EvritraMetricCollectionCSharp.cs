// Stand-in for the maker's telemetry SDK (Evritra.MetricCollectionSDK), which can't be had here.
// It appends each event with its values to metrics.log in the folder named by the setting
// SUP_METRICS_FOLDER; with no such setting nothing is recorded.
namespace Evritra.MetricCollectionSDK
{
    using System;
    using System.IO;
    using System.Linq;

    public class eVarElement
    {
        public eVarElement(int id, string value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; }
        public string Value { get; }
    }

    public class EvritraMetricCollectionCSharp
    {
        private readonly string header;

        public EvritraMetricCollectionCSharp(string appName, string appVersion, string language, string language2, string biosVersion,
            string macAddress, string country, string userLanguage, string appId, bool debugMode)
        {
            header = appName + " " + appVersion;
        }

        public void LogEvent(int eventId, eVarElement[] values)
        {
            string folder = Environment.GetEnvironmentVariable("SUP_METRICS_FOLDER");
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "metrics.log"),
                header + " event " + eventId + string.Concat(values.Select(v => " " + v.Id + "=" + v.Value)) + Environment.NewLine);
        }
    }
}
