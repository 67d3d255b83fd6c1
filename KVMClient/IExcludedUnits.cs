using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient
{
   /// <summary>
   /// Contract for excluding target machines by uuid, single address or address range. Exclude
   /// calls report nothing, while single-item restores return whether they succeeded.
   /// </summary>
   public interface IExcludedUnits
   {
      /// <summary>
      /// All Uuids excluded from adding as a target machine.
      /// </summary>
      string[] ExcludedUuids { get; }

      /// <summary>
      /// All Ip-Addresses excluded from adding as a target machine.
      /// </summary>
      string[] ExcludedAddresses { get; }

      /// <summary>
      /// All Ip-Address ranges excluded from adding as a target machine.
      /// </summary>
      string[] ExcludedRanges { get; }

      /// <summary>
      /// Uuids from KVM models that are allowed to connect.
      /// </summary>
      string[] AllowedRxUuids { get; }

      /// <summary>
      /// Exclude Uuids in range from adding as a target machine.
      /// </summary>
      /// <param name="uuids">The uuids.</param>
      /// <param name="cancelToken">The cancel token.</param>
      Task ExcludeUuidsAsync(IEnumerable<string> uuids, CancellationToken cancelToken);


      /// <summary>
      /// Exclude Uuid from adding as a target machine.
      /// </summary>
      /// <param name="uuid">The uuid.</param>
      /// <param name="cancelToken">The cancel token.</param>
      Task ExcludeUuidAsync(string uuid, CancellationToken cancelToken = default);

      /// <summary>
      /// Restore Uuids that have been previously been excluded.
      /// </summary>
      /// <returns>True on success, false on failure</returns>
      Task<bool> RestoreUuidsAsync(IEnumerable<string> uuids, CancellationToken cancelToken = default);

      /// <summary>
      /// Restore a Uuid that has been previously been excluded.
      /// </summary>
      Task<bool> RestoreUuidAsync(string uuid, CancellationToken cancelToken = default);

      /// <summary>
      /// Exclude Ip-Addresses from adding as a target machine.
      /// </summary>
      /// <param name="addresses">The addresses.</param>
      /// <param name="cancelToken">The cancel token.</param>
      Task ExcludeIpAddressesAsync(IEnumerable<string> addresses, CancellationToken cancelToken);

      /// <summary>
      /// Exclude Ip-Address from adding as a target machine.
      /// </summary>
      /// <param name="address">The address.</param>
      /// <param name="cancelToken">The cancel token.</param>
      Task ExcludeIpAddressAsync(string address, CancellationToken cancelToken);

      /// <summary>
      /// Restore Ip-Address that has previously been excluded.
      /// </summary>
      /// <returns>True on success, false on failure</returns>
      Task<bool> RestoreIpAddressAsync(string address, CancellationToken cancelToken);

      /// <summary>
      /// Exclude Ip-Address ranges from adding as a target machine.
      /// </summary>
      /// <param name="ranges">The ip-address ranges.</param>
      /// <param name="cancelToken">The cancel token.</param>
      Task ExcludeIpAddressRangesAsync(IEnumerable<string> ranges, CancellationToken cancelToken);

      /// <summary>
      /// Exclude Ip-Address range from adding as a target machine.
      /// </summary>
      /// <param name="range">The ip-address range.</param>
      /// <param name="cancelToken">The cancel token.</param>
      Task ExcludeIpAddressRangeAsync(string range, CancellationToken cancelToken);

      /// <summary>
      /// Restore Ip-Address range that has previously been excluded.
      /// </summary>
      /// <param name="range">One ip-address range</param>
      Task<bool> RestoreIpAddressRangeAsync(string range, CancellationToken cancelToken);

      /// <summary>
      /// Restore all excluded units.
      /// </summary>
      Task RestoreAllAsync(CancellationToken cancelToken = default);
   }
}
