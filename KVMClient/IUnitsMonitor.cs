using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace KVMClient
{
	/// <summary>
	/// The type of progress being reported about a device's unit snapshot
	/// </summary>
	public enum UnitSnapshotProgressType
	{
		/// <summary>
		/// Some unit status has changed
		/// </summary>
		UnitChanged = 0,

		/// <summary>
		/// A unit has been added to the list of managed units
		/// </summary>
		UnitAdded,

		/// <summary>
		/// A unit has been removed from the list of managed units
		/// </summary>
		UnitRemoved,

		/// <summary>
		/// A unit settings change has been applied
		/// </summary>
		UnitSettingsApplied,

		/// <summary>
		/// A unit's user table mapping has changed
		/// </summary>
		UnitUserTableChanged,

		/// <summary>
		/// A unit's user table mapping has applied
		/// </summary>
		UnitUserTableApplied,
	}

	/// <summary>
	/// A call that can be made when monitoring units to find out which units are being monitored.
	/// The IUnitSnapshot reported key must be matched to md.Device.HardwareAddress.Uuid or URI
	/// properties to find the relevant units.
	/// </summary>
	/// <param name="unitSnapshot">The units snapshot describing all the device's discovered units</param>
	public delegate void UnitProgressSnapshotDelegate(UnitProgressSnapshot unitSnapshot);

	/// <summary>
	/// General enumeration to describe the responsiveness of the HTTP-level contact with the unit
	/// (not whether the video stream contact is responsive, this is only the administrative level contact)
	/// </summary>
	public enum UnitResponsiveness
	{
		/// <summary>
		/// Default when no HTTP-level poll has completed yet, so a newly added or freshly loaded
		/// unit reports this until its first administrative contact succeeds or fails. Treat it as
		/// "no information", not as a failure; a view that maps it to an error state would flag
		/// every unit on startup.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The unit answered its administrative HTTP contact normally. This says nothing about the
		/// video stream, which is tracked separately. The order of members matters only to code
		/// that stores or compares the numeric values, since Unknown is pinned to zero and the rest
		/// follow in sequence.
		/// </summary>
		Responsive,
		
		/// <summary>
		/// Unit is telling us it's still there, it's just very busy.
		/// </summary>
		SlowToRespond,

		/// <summary>
		/// Unit is not responding to any kind of polling, but it has given no explicit indication 
		/// yet that it no longer exists.
		/// </summary>
		InError
	}

	/// <summary>
	///   Interface exposed by a helper class that constructs current snapshots of the
	///   discovered units managed by a <see cref="PinpointDevice" />.
	///   This class includes a background thread that notifies interested parties of
	///   updates that may be important to them.
	/// </summary>
	public interface IUnitsMonitor : IExcludedUnits, IDisposable
	{
		/// <summary>
		/// Gets the snapshots of all available <see cref="IUnitSnapshot">unit states</see>.
		/// </summary>
		UnitSnapshot[] Units { get; }

		/// <summary>
		/// Gets the snapshots of <see cref="IUnitSnapshot">unit states</see> that come from the explicit exclusion list.
		/// </summary>
		IExcludedUnits Exclusion { get; }

		/// <summary>
		/// Registers the progress.
		/// </summary>
		/// <param name="progress">The progress.</param>
		/// <remarks>
		/// This sets up a callback that provides immediate progress updates for both 
		/// unit snapshot detection, and for file synchronization progress.
		/// 
		/// The output of these updates is in the form of a 
		/// <see cref="IUnitSnapshot"/> that lists the units, 
		/// NOT THE LIST OF UNIT SYNCHRONIZATION <see cref="IFileSynchronizationProgress">progresses</see>.
		/// Those are provided on the <see cref="IUnitSynchronizer"/> interface.
		/// 
		/// The expectation is that the presentation provider will call this method on a
		/// synchronization context thread in order to re-marshal the calls to the UI thread
		/// so we're thread safe in this class and the presentation class.
		/// Call the <see cref="UnregisterProgress"/> passing the same callback passed
		/// originally to this method in order to unregister the callback.
		/// </remarks>
		void RegisterProgress(IProgress<UnitProgressSnapshot> progress);

		/// <summary>
		/// Unregisters the progress.
		/// </summary>
		/// <param name="progress">The progress.</param>
		void UnregisterProgress(IProgress<UnitProgressSnapshot> progress);

		/// <summary>
		/// Registers a delegate directly for being notified about unit information updates.
		/// </summary>
		/// <param name="unitProgressSnapshotDelegate">The unit progress snapshot delegate.</param>
		void RegisterDelegate(UnitProgressSnapshotDelegate unitProgressSnapshotDelegate);

		/// <summary>
		/// Unregisters the delegate from being notified about unit information updates.
		/// </summary>
		/// <param name="unitProgressSnapshotDelegate">The unit progress snapshot delegate.</param>
		void UnregisterDelegate(UnitProgressSnapshotDelegate unitProgressSnapshotDelegate);

		/// <summary>
		/// Gets the default timings.
		/// </summary>
		/// <value>The default timings.</value>
		ContextAndPresenceMonitorTimings DefaultTimings { get; set; }

		/// <summary>
		/// Gets the specific timing per uuid.
		/// </summary>
		/// <value>The specific timing per uuid.</value>
		Dictionary<string, ContextAndPresenceMonitorTimings> SpecificTimingPerUuid { get; set; }

		/// <summary>
		/// Adds the unit similar to three-click add in CPro for manual discovery.
		/// </summary>
		/// <param name="unitTypeUrn">The unit type URN.</param>
		/// <param name="uri">The URI.</param>
		/// <param name="cancelToken">The cancel token.</param>
		/// <returns></returns>
		/// <remarks>CPro does app-layer connection verification similar to new unit discovery ("Verifying device information and capabilities...step")</remarks>
		Task<bool> TryAddUnitAsync(string unitTypeUrn, Uri uri, CancellationToken cancelToken);
		
		/// <summary>
		/// Attempts to verify new unit connection
		/// </summary>
		/// <param name="unitTypeUrn">The unit type URN.</param>
		/// <param name="uri">The URI.</param>
		/// <param name="cancelToken">The cancel token.</param>
		/// <returns></returns>
		Task<bool> TryAddUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancelToken);
		
		/// <summary>
        /// Attempts to verify new unit connection
        /// </summary>
        /// <param name="unitTypeUrn">The unit type URN.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns></returns>
		Task<bool> TryAddUnitAsync(string unitTypeUrn, UnitUri uri, CancellationToken cancelToken, bool isManualDiscovery);

		/// <summary>
		/// Removes the specified unit.
		/// </summary>
		/// <param name="uuid">The uuid.</param>
		/// <param name="cancelToken">The cancel token.</param>
		/// <returns></returns>
		/// <remarks><see cref="OperationException.ResponseStatus.ErrorCode"/> are:
		/// CSMO-401: Failed to remove unit
		/// </remarks>
		Task RemoveUnitAsync(string uuid, CancellationToken cancelToken);
		
		/// <summary>
		/// Adds the known units as legacy units.
		/// </summary>
		/// <param name="knownUnits">The known units.</param>
		/// <returns></returns>
		/// <remarks>This does not contact the unit in any way, but if the uuid is present in the unit list, it will get ignored.</remarks>
		Task AddKnownUnitsAsync(IEnumerable<KnownUnit> knownUnits);
		
		/// <summary>
		/// Converts the latest IUnitsMonitor.Units snapshots to KnownUnits
		/// for the purpose of storing them and then can applying them through
		/// a call to AddKnownUnitsAsync(found from that array again).
		/// </summary>
		/// <returns></returns>
		/// <remarks>This requires the unit monitor is running and has already found units for it to be meaningful.</remarks>
		KnownUnit[] GetKnownUnitsFromSnapshots();

		/// <summary>
		/// Requests an immediate unit snapshot update.
		/// </summary>
		/// <remarks>Units are going through a scenario where they may become unavailable (while
		/// they are copying over content from another device).  We want to update the status
		/// sooner than the next normal timing, so this forces the monitor to request a snapshot
		/// update ASAP from the device.</remarks>
		void RequestImmediateSnapshotUpdate();

		/// <summary>
		/// Requests an immediate unit snapshot update for just one unit.
		/// </summary>
		/// <param name="uuid">The uuid.</param>
		void RequestImmediateSnapshotUpdate(string uuid);

		/// <summary>
		/// Requests an immediate unit snapshot update for only the passed units.
		/// </summary>
		/// <param name="uuids">The uuids.</param>
		void RequestImmediateSnapshotUpdate(IEnumerable<string> uuids);
	}

}
