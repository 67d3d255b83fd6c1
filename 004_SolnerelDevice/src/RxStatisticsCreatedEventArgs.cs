/*
 * Event data that maps each RegionKey to its output statistics, paired with an IsMonitor flag for
 * that region.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using AppAndDevice;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using JetBrains.Annotations;

namespace Solnerel.Device
{
    [PublicAPI]
    public class RxStatisticsCreatedEventArgs : IOStatisticsCreatedEventArgs
    {
        /// <summary>
        /// ReadOnlyDictionary wraps the given dictionary rather than copying it, so later changes
        /// made through the argument show up in RegionToOutputStatistics.
        /// </summary>
        public RxStatisticsCreatedEventArgs(IDictionary<RegionKey, (bool IsMonitor, OutputStatistics Statistics)> outputStatisticsByRegion) => RegionToOutputStatistics = new ReadOnlyDictionary<RegionKey, (bool IsMonitor, OutputStatistics Statistics)>(outputStatisticsByRegion);

        public ReadOnlyDictionary<RegionKey, (bool IsMonitor, OutputStatistics Statistics)> RegionToOutputStatistics { get; }
    }
}
