/*
 * Aggregation config details built from a connection mapping, named by the
 * "VolatileConnectionName" string and given a new GUID string.
 */
using Solnerel.Types;

using System;

namespace Solnerel.Rx
{
    public class VolatileAggregationConfigDetails : AggregationConfigDetails
    {
        public VolatileAggregationConfigDetails(ConnectionMapping mapping)
            : base(StringHelper.LoadString("VolatileConnectionName"), Guid.NewGuid().ToString(), mapping)
        {
        }
    }
}
