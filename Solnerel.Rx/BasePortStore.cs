using System;
using System.Collections.Generic;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Rx
{
  /// <summary>
  /// Keeps track of the base ports that can be assigned to stream sessions.
  /// </summary>
  internal class BasePortStore
  {
    /// <summary>
    /// Contains valid base port numbers.
    /// </summary>
    private readonly HashSet<int> validBasePort;

    /// <summary>
    /// Contains unassigned base port numbers.
    /// </summary>
    private readonly Queue<int> unassignedBasePort;

    public BasePortStore()
    {
      // Not used by the loops below, which enqueue 14 ports (12346 to 12736) plus 11 ports (13401
      // to 13701), 25 in all, 30 apart.
      const int numBasePorts = (27 - 4);
      unassignedBasePort = new Queue<int>(numBasePorts);
      for (var idx = 12346; idx < 12752; idx += 30)
      {
        unassignedBasePort.Enqueue(idx);
        WriterAccess.Instance?.AddOrUpdate("Controller.ConnectionController.Net Channel Port Store.unassignedBasePort", unassignedBasePort.ToArray());
      }
      for (var idx = 13401; idx < 13719; idx += 30)
      {
        unassignedBasePort.Enqueue(idx);
        WriterAccess.Instance?.AddOrUpdate("Controller.ConnectionController.Net Channel Port Store.unassignedBasePort", unassignedBasePort.ToArray());
      }

      // Built after both loops, so Free accepts only ports from these two ranges.
      validBasePort = new HashSet<int>(unassignedBasePort);
      WriterAccess.Instance?.AddOrUpdate("Controller.ConnectionController.Net Channel Port Store.validBasePort", string.Join(", ", validBasePort));
    }

    /// <summary>
    /// Attempts to obtain a base port that will be no longer assigned elsewhere.
    /// If no base port is available, an exception will be thrown.
    /// </summary>
    /// <returns>Unassigned base port number</returns>
    /// <exception cref="InvalidOperationException" />
    public int Obtain(RoutingScheme routingScheme)
    {
      // Unicast always gets the same fixed port and never takes from the pool, so it must not be
      // passed to Free either; Free ignores it anyway because it is outside the valid set.
      if (routingScheme == RoutingScheme.Unicast)
      {
        //// the unicast stream for HTTP server is always at the base port number of 9223
        return 9223;
      }

      if (unassignedBasePort.Count == 0)
      {
        throw new InvalidOperationException("Range of unassigned base port range not available.");
      }

      var basePort = unassignedBasePort.Dequeue();
      WriterAccess.Instance?.AddOrUpdate("Controller.ConnectionController.Net Channel Port Store.unassignedBasePort", unassignedBasePort.ToArray());
      return basePort;
    }

    /// <summary>
    /// Registers a base port as no longer needed.
    /// Therefore, it can be become available via <see cref="Obtain" /> again.
    /// </summary>
    /// <param name="basePort">Base port number to be freed up</param>
    public void Free(int basePort)
    {
      // Unknown ports and ports already free are ignored, so freeing twice cannot duplicate a port
      // in the queue.
      if (validBasePort.Contains(basePort) && !unassignedBasePort.Contains(basePort))
      {
        unassignedBasePort.Enqueue(basePort);
        WriterAccess.Instance?.AddOrUpdate("Controller.ConnectionController.Net Channel Port Store.unassignedBasePort", unassignedBasePort.ToArray());
      }
    }
  }
}
