/*
 * Timestamped, mutable record of a unit's monitoring state, tagged as a discovery, a removal or an
 * update. Each static Create method packs the state into a MonitoringProgressInfo and passes it,
 * with the time, kind and Urn, to the private constructor. The implicit conversion turns a
 * recording back into a MonitoringProgressInfo.
 */
using System;

using Solnerel.Types;

namespace KVMClient.Internal
{
    internal class MonitoringProgressRecording
    {
        /// <summary>
        /// RecordingType is not assigned here, so it keeps the enum default, Discovery. Uuid starts
        /// as "Unknown" rather than null.
        /// </summary>
        public MonitoringProgressRecording()
        {
            this.RecordingTime = DateTime.MinValue;
            this.Urn = null;
            this.Uuid = "Unknown";
            this.IsPresentOnNetwork = null;
            this.Uri = null;
            this.Responsiveness = null;
            this.Context = null;
        }

        private MonitoringProgressRecording(DateTime recordingTime, RecordType recordingType, string urn, MonitoringProgressInfo info)
        {
            this.RecordingTime = recordingTime;
            this.RecordingType = recordingType;
            this.Urn = urn;
            this.Uuid = info.Uuid;
            this.IsPresentOnNetwork = info.IsPresentOnNetwork;
            this.Uri = info.Uri;
            this.Responsiveness = info.Responsiveness;
            this.Context = info.Context;
        }

        public enum RecordType
        {
            Discovery,
            Removal,
            Update,
        }

        public DateTime RecordingTime { get; set; }

        public RecordType RecordingType { get; set; }

        public string Urn { get; set; }

        public string Uuid { get; set; }

        public bool? IsPresentOnNetwork { get; set; }

        public Uri Uri { get; set; }

        public UnitResponsiveness? Responsiveness { get; set; }

        public Context Context { get; set; }

        // Conversion operator to allow using a recording as a MonitoringProgressInfo.
        public static implicit operator MonitoringProgressInfo(MonitoringProgressRecording recording)
        {
            // Drops RecordingTime, RecordingType and Urn; only the five state fields carry over.
            return new MonitoringProgressInfo(recording.Uuid, recording.IsPresentOnNetwork, recording.Uri, recording.Responsiveness, recording.Context);
        }

        public static MonitoringProgressRecording CreateDiscoveryRecord(
            DateTime recordingTime,
            string urn,
            string uuid,
            bool isPresent,
            Uri uri)
        {
            // A new discovery always reports responsiveness as Unknown and has no context yet.
            var info = new MonitoringProgressInfo(uuid, isPresent, uri, UnitResponsiveness.Unknown, null);
            return new MonitoringProgressRecording(recordingTime, RecordType.Discovery, urn, info);
        }
        
        public static MonitoringProgressRecording CreateRemovalRecord(
            DateTime recordingTime,
            string uuid)
        {
            // A removal marks the unit as absent and leaves URI, responsiveness and context empty.
            // Its Urn is null.
            var info = new MonitoringProgressInfo(uuid, false, null, default(UnitResponsiveness?), null);
            return new MonitoringProgressRecording(recordingTime, RecordType.Removal, null, info);
        }

        public static MonitoringProgressRecording CreateRecordFromProgress(
            DateTime recordingTime,
            MonitoringProgressInfo info)
        {
            // Update records take every state value from info and never carry a Urn.
            return new MonitoringProgressRecording(recordingTime, RecordType.Update, null, info);
        }
    }
}
