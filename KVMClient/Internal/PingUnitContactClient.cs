/*
 * Reports whether a unit answers an ICMP echo, returning a UnitPresenceEntry that marks it present
 * only when the ping status is Success. A TaskCompletionSource, completed by the token's
 * registration, is raced against the ping so cancellation can end the wait early. Cancellation and
 * exceptions both produce a not-present entry.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient.Internal
{
  internal class PingUnitContactClient : IUnitContactClient
  {
    public PingUnitContactClient()
    {
    }

    public async Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancellationToken)
    {
      TaskCompletionSource<bool> cancellationTaskCompletionSource = new TaskCompletionSource<bool>();

      try
      {
        using (cancellationToken.Register(CancellationAction, cancellationTaskCompletionSource, false))
        {
          using (Ping ping = new Ping())
          {
            Task<PingReply> sendAsyncTask;

            // A literal IP address is pinged directly; any other host string is passed to Ping as
            // a name.
            if (IPAddress.TryParse(uri.Primary.Host, out IPAddress ip))
            {
              sendAsyncTask = ping.SendPingAsync(ip);
            }
            else
            {
              sendAsyncTask = ping.SendPingAsync(uri.Primary.Host);
            }

            // If cancellation wins the race, the pending ping is abandoned and the using blocks
            // dispose it.
            if (await Task.WhenAny(new Task[] {sendAsyncTask, cancellationTaskCompletionSource.Task}).ConfigureAwait(false) == cancellationTaskCompletionSource.Task)
              return (new UnitPresenceEntry(unitTypeUrn, false, uri, String.Empty));

            PingReply pingReply = await sendAsyncTask;

            return (new UnitPresenceEntry(unitTypeUrn, (pingReply.Status == IPStatus.Success), uri, String.Empty));
          }
        }
      }
      catch(Exception)
      {
        return (new UnitPresenceEntry(unitTypeUrn, false, uri, String.Empty));
      }
      finally
      {
        // Completes the source on every exit path; TrySetResult ignores a second completion.
        CancellationAction(cancellationTaskCompletionSource);
      }
    }

    /// <summary>
    /// Shared static delegate that receives the source as its state argument.
    /// </summary>
    readonly static Action<object> CancellationAction = new Action<object>(obj => (obj as TaskCompletionSource<bool>).TrySetResult(true));
  }
}
