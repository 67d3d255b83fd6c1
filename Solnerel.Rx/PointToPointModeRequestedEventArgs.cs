/*
 * Carries the index, UUID and IP address string of a point-to-point mode request as event data;
 * each value is read-only after construction.
 */
using System;

namespace Solnerel.Rx
{
    public class PointToPointModeRequestedEventArgs : EventArgs
    {
        public PointToPointModeRequestedEventArgs(int index, string uuid, string iPAddress)
        {
            Index = index;
            Uuid = uuid;
            IPAddress = iPAddress;
        }

        public int Index { get; private set; }

        public string Uuid { get; private set; }

        public string IPAddress { get; private set; }
    }
}
