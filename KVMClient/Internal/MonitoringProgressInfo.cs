/*
 * Immutable snapshot of one unit's monitoring state: its uuid, network presence, URI,
 * responsiveness and context. The constructor sets all five once. Presence and responsiveness are
 * nullable and may be left without a value.
 */
using System;

using Solnerel.Types;

namespace KVMClient.Internal
{
    internal class MonitoringProgressInfo
    {
        public MonitoringProgressInfo(string uuid, bool? isPresent, Uri uri, UnitResponsiveness? responsiveness, Context context)
        {
            this.Uuid = uuid;
            this.IsPresentOnNetwork = isPresent;
            this.Uri = uri;
            this.Responsiveness = responsiveness;
            this.Context = context;
        }

        public string Uuid { get; }

        public bool? IsPresentOnNetwork { get; }

        public Uri Uri { get; }

        public UnitResponsiveness? Responsiveness { get; }

        public Context Context { get; }
    }
}
