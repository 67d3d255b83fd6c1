/*
 * Keeps a live table of units up to date. Units enter it from network discovery, first-contact
 * probes, a saved known-unit list or exclusion restores, and a ContextAndPresenceMonitor watches
 * each one and posts MonitoringProgressInfo items onto a queue. A dedicated background thread
 * drains that queue one item at a time: it optionally writes each item as a JSON line, merges it
 * into the unit's EditableUnitSnapshot and reports the result to at most one registered IProgress
 * and one registered delegate. UUIDs, single IPv4 addresses and IPv4 ranges can be excluded, which
 * parks matching units in a side table until their rule is lifted. Monitoring can be suspended and
 * resumed, and a recorded stream can be played back instead, after which manual adds and removals
 * are refused. Each collection has its own lock object, and the fields of one unit change only
 * under that snapshot's SyncLock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using KVMClient.Internal;
using Utilities.Internal.Shared;

using Nito.AsyncEx;
using Autofac;
using ServiceStack.Text;



namespace KVMClient
{
	// Real implementation of IUnitsMonitor.

	internal sealed class UnitsMonitor : IUnitsMonitor, IExcludedUnits, IDisposable
	{
	// IUnitsMonitor Implementation Public Members

		public IExcludedUnits	Exclusion	{ get { return this; } }

		/// <summary>
		/// No receiver is on the allowed list: nothing fills it.
		/// </summary>
		public string[] AllowedRxUuids { get; } = new string[0];


		// IExcludedUnits Implementation Public Members		

		public string[]			ExcludedUuids
		{
			get
			{
				// The set is copied under its lock, so callers get a stable array in the set's
				// sorted order while other threads add or remove UUIDs.
				lock	( uuidSyncLock )
				{ 
					var result	= new string[ uuids.Count ];
					uuids.CopyTo( result );

					return ( result );
				}
			}
		}


		public string[]	ExcludedAddresses
		{
			get
			{
				lock	( addressesSyncLock )
				{ 
					var result	= new string[ addresses.Count ];
					addresses.CopyTo( result );

					return ( result );
				}
			}
		}


		public string[]	ExcludedRanges
		{
			get
			{
				// Ranges come back as their ToString text. RestoreIpAddressRangeAsync matches
				// against this same text, so a caller restoring a range should pass a string taken
				// from this array.
				lock	( rangesSyncLock )
				{ 
					var result	= new List<string>();
					foreach	( var r in ranges )
					{
						result.Add( r.ToString() );
					}

					return ( result.ToArray() );
				}
			}
		}
		
		
		/// <summary>
		/// Starts one ExcludeUuidAsync per item at once and waits for all of them. Because
		/// ExcludeUuidAsync is async, a blank UUID faults only its own task: valid items are still
		/// added and rescanned, and WhenAll then rethrows the ArgumentException. Each UUID that is
		/// new to the set runs its own full rescan, so a batch of n new UUIDs runs up to n scans.
		/// </summary>
		public async Task	ExcludeUuidsAsync( IEnumerable<string> uuids, CancellationToken cancelToken )
		{
			var taskList	= new List<Task>();
			foreach	( var u in uuids )
			{
				taskList.Add( this.ExcludeUuidAsync( u, cancelToken ) );
			}

			await ( Task.WhenAll( taskList ).ConfigureAwait( false ) );
		}


		public async Task	ExcludeUuidAsync( string uuid, CancellationToken cancelToken )
		{
			if	( String.IsNullOrWhiteSpace( uuid ) )
			{
				var ex	= ( new ArgumentException( "uuid is null or empty", nameof( uuid ) ) );
				throw ( ex );
			}

			// Add returns false for a UUID already in the set, so a repeated exclusion skips the
			// rescan. Only a newly added UUID moves matching units out of the live table.
			var needToExclude	= false;
			lock	( uuidSyncLock )
			{  
				needToExclude	= uuids.Add( uuid );
			}
		
			if	( needToExclude )
			{
				await ( this.ExcludeUnitsAsync( cancelToken ).ConfigureAwait( false ) );
			}
		}


		/// <summary>
		/// Unlike the exclude batch, the set is edited in one locked pass, and a single rescan runs
		/// if anything was removed. Example: restoring {A, B} where only B was excluded removes B,
		/// returns true and re-adds the units that B alone was keeping out.
		/// </summary>
		public async Task<bool>	RestoreUuidsAsync( IEnumerable<string> uuids, CancellationToken cancelToken )
		{
			if	( uuids == null )
			{
				var ex	= ( new ArgumentException( "UUIDs is null", nameof( uuids ) ) );
				throw ( ex );
			}

			var removed	= false;
			lock	( uuidSyncLock )
			{
				foreach	( var uuid in uuids )
				{
					removed	|= this.uuids.Remove( uuid );
				}
			}

			if	( removed )
			{
				await ( this.RestoreUnitsAsync( cancelToken ).ConfigureAwait( false ) );
			}

			return ( removed );
		}


		public async Task<bool>	RestoreUuidAsync( string uuid, CancellationToken cancelToken )
		{
			if	( String.IsNullOrWhiteSpace( uuid ) )
			{
				var ex	= ( new ArgumentException( "uuid is null or empty", nameof( uuid ) ) );
				throw ( ex );
			}

			var removed	= false;
			lock	( uuidSyncLock )
			{  
				// Remove returns false for a UUID that was never excluded; then no rescan runs. A
				// unit also matched by an address or range rule stays excluded even when true is
				// returned, because RestoreUnitsAsync re-checks every rule.
				removed	= uuids.Remove( uuid );
			}
		
			if	( removed )
			{
				await ( this.RestoreUnitsAsync( cancelToken ).ConfigureAwait( false ) );
			}

			return ( removed );
		}


		/// <summary>
		/// Same pattern as ExcludeUuidsAsync: a malformed address faults only its own task, while
		/// the valid ones are still excluded.
		/// </summary>
		public async Task	ExcludeIpAddressesAsync( IEnumerable<string> addresses, CancellationToken cancelToken )
		{
			var taskList	= new List<Task>();
			foreach	( var a in addresses )
			{
				taskList.Add( this.ExcludeIpAddressAsync( a, cancelToken ) );
			}

			await ( Task.WhenAll( taskList ).ConfigureAwait( false ) );
		}


		public async Task ExcludeIpAddressAsync( string address, CancellationToken cancelToken )
		{
			if	( String.IsNullOrWhiteSpace( address ) )
			{
				var ex	= ( new ArgumentException( "address is null or empty", nameof( address ) ) );
				throw ( ex );
			}

			// The address must split into exactly four dot-separated parts, and each part must
			// parse as a byte (0 to 255). Example: a last part of 300 fails because it exceeds a
			// byte, and a three-part text fails the length test. Both throw ArgumentException, and
			// so does a host name.
			const char	delim	= '.';
			var addressParts	= address.Split( delim );
			if	( addressParts.Length == 4 )
			{
				// Validate the format of the IP address numbers
				for	( var i = 0; i < addressParts.Length; ++i )
				{
					var b	= ( byte )0;
					if	( !Byte.TryParse( addressParts[ i ], out b ) )
					{
						var msg	= ( $"address ({address}) is invalid" );
						var ex	= ( new ArgumentException( msg, nameof( address ) ) );
						throw ( ex );
					}
				}
			}
			else
			{
				var msg	= ( $"address ({address}) is invalid" );
				var ex	= ( new ArgumentException( msg, nameof( address ) ) );
				throw ( ex );
			}

			var needToExclude	= false;
			lock	( addressesSyncLock )
			{  
				// Stored exactly as given. IsAddressExcluded compares it as plain text with a
				// unit's URI host, and a duplicate add returns false and skips the rescan.
				needToExclude	= addresses.Add( address );
			}
		
			if	( needToExclude )
			{
				await ( this.ExcludeUnitsAsync( cancelToken ).ConfigureAwait( false ) );
			}
		}


		public async Task<bool>	RestoreIpAddressAsync( string address, CancellationToken cancelToken )
		{
			if	( String.IsNullOrWhiteSpace( address ) )
			{
				var ex	= ( new ArgumentException( "Address is null or empty", nameof( address ) ) );
				throw ( ex );
			}

			var removed	= false;
			lock	( addressesSyncLock )
			{  
				removed	= this.addresses.Remove( address );
			}
		
			if	( removed )
			{
				await ( this.RestoreUnitsAsync( cancelToken ).ConfigureAwait( false ) );
			}

			return ( removed );
		}


		public async Task ExcludeIpAddressRangesAsync( IEnumerable<string> ranges, CancellationToken cancelToken )
		{
			var taskList	= new List<Task>();
			foreach	( var r in ranges )
			{
				taskList.Add( this.ExcludeIpAddressRangeAsync( r, cancelToken ) );
			}

			await ( Task.WhenAll( taskList ).ConfigureAwait( false ) );
		}

		/// <summary>
		/// A range that IPV4AddressRange.TryParse rejects is silently ignored: nothing is stored,
		/// no rescan runs and no exception is raised, unlike ExcludeIpAddressAsync. The list allows
		/// duplicates, so the same range added twice is stored twice and rescans each time.
		/// </summary>
		public async Task ExcludeIpAddressRangeAsync( string range, CancellationToken cancelToken )
		{
			var needToExclude	= false;
			lock	( rangesSyncLock )
			{
				var ipv4Range	= default( IPV4AddressRange );
				if	( IPV4AddressRange.TryParse( range, out ipv4Range ) )
				{
					this.ranges.Add( ipv4Range );
					needToExclude	= true;
				}				
			}

			if	( needToExclude )
			{
				await ( this.ExcludeUnitsAsync( cancelToken ).ConfigureAwait( false ) );
			}
		}

		/// <summary>
		/// Finds the stored range whose ToString equals the given text; when several match, the
		/// last one in the list is removed. Example: a range excluded twice needs two restores.
		/// After the first, true is returned, yet the remaining copy keeps its units excluded
		/// through the rescan.
		/// </summary>
		public async Task<bool>	RestoreIpAddressRangeAsync( string range, CancellationToken cancelToken )
		{
			var removed	= false;
			lock	( rangesSyncLock )
			{
				var rangeToRemove	= default( IPV4AddressRange );
				foreach	( var r in this.ranges )
				{
					if	( r.ToString() == range )
					{
						rangeToRemove	= r;
					}
				}

				if	( rangeToRemove != null )
				{
					removed	= this.ranges.Remove( rangeToRemove );
				}
			}

			if	( removed )
			{
				await ( this.RestoreUnitsAsync( cancelToken ).ConfigureAwait( false ) );
			}

			return ( removed );
		}


		/// <summary>
		/// Each set is cleared under its own lock, one after another, so the three clears are not
		/// one atomic step. The rescan afterwards moves every parked unit back, since no rule is
		/// left to match it.
		/// </summary>
		public async Task	RestoreAllAsync( CancellationToken cancelToken )
		{
			lock	( uuidSyncLock )
			{
				this.uuids.Clear();
			}

			lock	( addressesSyncLock )
			{
				this.addresses.Clear();
			}

			lock	( rangesSyncLock )
			{
				this.ranges.Clear();
			}

			await ( RestoreUnitsAsync( cancelToken ).ConfigureAwait( false ) );
		}
		
		
		/// <summary>
		/// Reached through IsExcluded during rescans and adds. A blank UUID throws
		/// ArgumentException, so a unit with a blank UUID makes AddThisUnitAsync and the rescans
		/// throw.
		/// </summary>
		private bool	IsUuidExcluded( string uuid )
		{
			if	( String.IsNullOrWhiteSpace( uuid ) )
			{
				var ex	= ( new ArgumentException( "uuid is null or empty", nameof( uuid ) ) );
				throw ( ex );
			}

			lock	( uuidSyncLock )
			{  
				return	uuids.Contains( uuid );
			}
		}


		/// <summary>
		/// The literal address set is checked first, and only then is the address parsed as IPv4
		/// and tested against each range. A host that does not parse as IPv4 can match only the
		/// literal set. The two locks are taken one after the other, never together, and a blank
		/// host throws ArgumentException.
		/// </summary>
		private bool	IsAddressExcluded( string address )
		{
			if	( String.IsNullOrWhiteSpace( address ) )
			{
				var ex	= ( new ArgumentException( "address is null or empty", nameof( address ) ) );
				throw ( ex );
			}

			lock	( addressesSyncLock )
			{ 
				if	( addresses.Contains( address ) )
				{ 
					return ( true );
				}
			}

			lock	( rangesSyncLock )
			{
				foreach	( var r in ranges )
				{
					var ipv4Address	= default( IPV4Address );
					if	( IPV4Address.TryParse( address, out ipv4Address ) &&
						  r.Contains( ipv4Address ) )
					{
						return ( true );
					}
				}
			}

			return	false;
		}


		private bool		IsExcluded( string uuid, string address )
		{
			// Short-circuits: the address test, with its blank-host check, runs only when the UUID
			// is not excluded.
			return	IsUuidExcluded( uuid ) || IsAddressExcluded( address );
		}


		/// <summary>
		/// Rescan after a rule is added. Matching units are gathered under snapshotsByUuidSyncLock,
		/// with IsExcluded taking the rule locks inside it; keep that nesting order, because in
		/// this class the rule locks are never held while a table lock is taken. Units already
		/// parked only get their URI refreshed, and the others are parked and then removed from
		/// live monitoring. RemoveUnitAsync throws while monitoring is suspended or in playback, so
		/// in those states this rescan faults after the side table was updated.
		/// </summary>
		private async Task		ExcludeUnitsAsync( CancellationToken cancelToken )
		{
			var unitsToExclude	= new List<EditableUnitSnapshot>();
			var unitsToRemove	= new List<EditableUnitSnapshot>();

			lock	( snapshotsByUuidSyncLock )
			{ 
				foreach	( var snapshot in snapshotsByUuid.Values )
				{ 
					if	( this.IsExcluded( snapshot.Uuid, snapshot.Uri.Host ) )
					{
						unitsToExclude.Add( snapshot );
					}
				}
			}

			foreach	( var snapshot in unitsToExclude )
			{
				lock	( excludedSnapshotsByUuidSyncLock )
				{ 
					var sameExcludedUnit	= default( EditableUnitSnapshot );
					if	( this.excludedSnapshotsByUuid.TryGetValue( snapshot.Uuid, out sameExcludedUnit )	)
					{
						// Refresh the Uri to track the latest known good connection info
						sameExcludedUnit.Uri	= snapshot.Uri;
						continue;
					}
					else
					{ 
						this.excludedSnapshotsByUuid.Add( snapshot.Uuid, snapshot );
						// The snapshot object itself moves to the side table, which keeps its
						// gathered names, addresses and types for a later restore. RemoveUnitAsync
						// then drops it from snapshotsByUuid and reports UnitRemoved.
						unitsToRemove.Add( snapshot );
					}
				}
			}
			
			var taskList	= new List<Task>();
			foreach	( var snapshot in unitsToRemove )
			{
				taskList.Add( this.RemoveUnitAsync( snapshot.Uuid, cancelToken ) );
			}

			await ( Task.WhenAll( taskList ).ConfigureAwait( false ) );
		}


		/// <summary>
		/// Reverse of ExcludeUnitsAsync. Every parked entry whose UUID and host no longer match any
		/// rule is taken out under the side-table lock and re-added through AddThisUnitAsync as
		/// absent. Since its UUID is not in snapshotsByUuid, AddThisUnitAsync builds a fresh
		/// snapshot from the saved fields, reports UnitAdded and restarts presence monitoring,
		/// which later sets the real presence. Context, responsiveness and user privileges are not
		/// carried over.
		/// </summary>
		private async Task	RestoreUnitsAsync( CancellationToken cancelToken )
		{
			var unitsToInclude	= new List<EditableUnitSnapshot>();

			lock	( excludedSnapshotsByUuidSyncLock )
			{
				foreach	( var x in excludedSnapshotsByUuid )
				{
					if	( !this.IsExcluded( x.Value.Uuid, x.Value.Uri.Host ) )
					{ 
						unitsToInclude.Add( x.Value );
					}
				}
				// Entries are removed after the scan rather than during it, because a Dictionary
				// cannot be changed while it is being enumerated.
				foreach	( var snapshot in unitsToInclude )
				{
					excludedSnapshotsByUuid.Remove( snapshot.Uuid );
				}
			}
			
			var taskList	= new List<Task>();
			foreach	( var snapshot in unitsToInclude )
			{
				taskList.Add( this.AddThisUnitAsync( snapshot.Urn,
													 snapshot.Uuid,
													 false,
													 snapshot.Uri,
													 snapshot.PhysicalAddress,
													 snapshot.DeviceType,
													 snapshot.LastKnownFriendlyName,
													 snapshot.DetailedDeviceType,
													 snapshot.ProductName,
													 snapshot.PhysicalAddresses?.DeepClone(),
													 cancelToken
						                            ) );
			}

			await ( Task.WhenAll( taskList ).ConfigureAwait( false ) );
		}
		
		
		/// <summary>
		/// Discovery counts units and stops adding them only while this limit is positive; at the
		/// value here the check is skipped.
		/// </summary>
		private static readonly int			ArtificialUnitCountLimit	= 0;
		private static readonly ILogger 	Log 						= LoggerManager.GetLogger( typeof( UnitsMonitor ) );

		private ContextAndPresenceMonitor		contextAndPresenceMonitor;
		private UnitDiscoveryEntryDelegate		discoveryDelegate;
		private IProgress<UnitProgressSnapshot>	externalSnapshotProgress;
		private UnitProgressSnapshotDelegate	externalSnapshotDelegate;
		/// <summary>
		/// Set by SuspendMonitoringAsync and cleared by ResumeMonitoringAsync. While it is set,
		/// manual adds, removals and known-unit adds throw InvalidOperationException.
		/// </summary>
		private bool							isSuspended;
		/// <summary>
		/// Non-null means playback mode. Only StartPlayback assigns it and nothing in this class
		/// clears it, so once playback starts, discovery is ignored and manual adds, removals,
		/// suspend and resume are refused or skipped for the rest of the object's life.
		/// </summary>
		private TextReader						recordingReader;
		private CancellationTokenSource			playbackCancelSource;
		private int								detectedUnitCount;
		private Thread							monitoringQueueThread;
		/// <summary>
		/// Holds 0 or 1 and is flipped with Interlocked.Exchange, so only the first DisposeAsync
		/// call does the teardown.
		/// </summary>
		private int								isDisposed;
		private TextWriter						recordingWriter;
		
		/// <summary>
		/// Units found or loaded while a rule excluded them, keyed by UUID, kept so that a restore
		/// can re-add them with their saved details.
		/// </summary>
		private object							excludedSnapshotsByUuidSyncLock		= ( new object() );
		private Dictionary<string, EditableUnitSnapshot>
												excludedSnapshotsByUuid				= new Dictionary<string, EditableUnitSnapshot>();

		private object							uuidSyncLock						= ( new object() );
		private SortedSet<string>				uuids								= new SortedSet<string>();

		private object							addressesSyncLock					= ( new object() );
		private SortedSet<string>				addresses							= new SortedSet<string>();

		private object							rangesSyncLock						= ( new object() );
		private List<IPV4AddressRange>			ranges								= new List<IPV4AddressRange>();

		/// <summary>
		/// Handed to ContextAndPresenceMonitor in the constructor; the thread from
		/// StartMonitorUnitsThread is the reader here.
		/// </summary>
		private AsyncProducerConsumerQueue<MonitoringProgressInfo>
												monitoringProgressQueue				= new AsyncProducerConsumerQueue<MonitoringProgressInfo>();
		private CancellationTokenSource			monitoringCancelSource				= new CancellationTokenSource();
		/// <summary>
		/// Live table keyed by UUID. The dictionary itself is read or changed only under
		/// snapshotsByUuidSyncLock, while each snapshot's fields change under that snapshot's
		/// SyncLock.
		/// </summary>
		private Dictionary<string, EditableUnitSnapshot>
												snapshotsByUuid						= new Dictionary<string, EditableUnitSnapshot>( 50 );
		private object							snapshotsByUuidSyncLock				= ( new object() );
		/// <summary>
		/// When true, playback waits out the gap between recording times; when false, records are
		/// applied back to back.
		/// </summary>
		private bool							isPlaybackTimingReproduced			= true;
		/// <summary>
		/// Serialises writer swaps and each JSON line written; it is held across awaits, where a
		/// plain lock cannot be.
		/// </summary>
		private AsyncLock						recordingAsyncLock					= new AsyncLock();
		
//-------------------------------------------------------------------------------------------------
		internal
		UnitsMonitor( ContextAndPresenceMonitor contextAndPresenceMonitor )
		{
			this.contextAndPresenceMonitor	= contextAndPresenceMonitor;
			// The monitor receives the queue before the consumer thread starts, and the thread is
			// started last, once every field it reads is set.
			this.contextAndPresenceMonitor.Initialize( this.monitoringProgressQueue );
			// Wrapped once and exposed through DiscoveryDelegate, so discovery code calls into
			// this instance.
			this.discoveryDelegate			= new UnitDiscoveryEntryDelegate( this.DiscoveryProgressChangedHandler );

			this.monitoringQueueThread		= this.StartMonitorUnitsThread( this.monitoringCancelSource.Token );
		}
//-------------------------------------------------------------------------------------------------


		public	UnitSnapshot[]			Units
		{
			get
			{ 
				// Create an immutable list snapshot for thread-safe enumeration
				var editableSnapshotList= default( EditableUnitSnapshot[] );
				var count				= default( int );

				// Only the array copy happens under the lock; AsUnitSnapshot runs outside it, so
				// converting does not hold the table lock. The count and the array come from the
				// same locked moment, so the result is filled exactly.
				lock	( snapshotsByUuidSyncLock )
				{ 
					editableSnapshotList	= snapshotsByUuid.Values.ToArray();
					count					= snapshotsByUuid.Count;
				}

				// Clone all snapshots

				var i					= 0;
				var clonedSnapshotList	= new UnitSnapshot[ count ];
				foreach	( var editableSnapshot in editableSnapshotList )
				{
					clonedSnapshotList[ i++ ]	= editableSnapshot.AsUnitSnapshot();
				}

				return ( clonedSnapshotList );
			}
		}

		public	ContextAndPresenceMonitorTimings	DefaultTimings
		{
			get
			{
				// Timings pass straight through to the presence monitor; nothing is stored in this
				// class.
				return ( this.contextAndPresenceMonitor.DefaultTimings );
			}

			set
			{
				this.contextAndPresenceMonitor.DefaultTimings	= value;
			}
		}
		
		public Dictionary<string, ContextAndPresenceMonitorTimings>
												SpecificTimingPerUuid
		{ 
			get
			{
				return ( this.contextAndPresenceMonitor.SpecificTimingPerUuid );
			}

			set
			{
				this.contextAndPresenceMonitor.SpecificTimingPerUuid	= value;
			}
		}

		internal UnitDiscoveryEntryDelegate		DiscoveryDelegate
		{
			get
			{
				return ( this.discoveryDelegate );
			}
		}
		
		public void RegisterProgress( IProgress<UnitProgressSnapshot> progress )
		{
			// CompareExchange stores the object only when the slot is empty, so at most one
			// progress object is registered. A second registration logs and throws and leaves the
			// first in place. Registering null while the slot is empty stores nothing and does not
			// throw.
			var priorValue	= Interlocked.CompareExchange( ref this.externalSnapshotProgress, progress, null );
			if	( priorValue != null )
			{
				var errorMessage	= ( "A progress object is already registered." );
				Log.Error( errorMessage, "RegisterProgress" );
				throw ( new InvalidOperationException( errorMessage ) );
			}
		}

		public void RegisterDelegate( UnitProgressSnapshotDelegate unitProgressSnapshotDelegate )
		{
			var priorValue	= Interlocked.CompareExchange( ref this.externalSnapshotDelegate,
														   unitProgressSnapshotDelegate,
														   null
						                                 );
			if	( priorValue != null )
			{
				var errorMessage	= ( "A delegate is already registered." );
				Log.Error( errorMessage, "RegisterDelegate" );
				throw ( new InvalidOperationException( errorMessage ) );
			}
		}


		public void UnregisterProgress( IProgress<UnitProgressSnapshot> progress )
		{
			// Clears the slot only if it holds exactly this object; otherwise the slot is left as
			// is and InvalidOperationException is thrown. Unregistering null while nothing is
			// registered is a silent no-op.
			var priorValue	= Interlocked.CompareExchange( ref this.externalSnapshotProgress, null, progress );
			if	( priorValue != progress )
			{
				var errorMessage	= ( "Registered progress object (if any) doesn't match the passed-in progress object to un-register." );
				Log.Error( errorMessage, "UnregisterProgress" );
				throw ( new InvalidOperationException( errorMessage ) );
			}
		}

		public void UnregisterDelegate( UnitProgressSnapshotDelegate unitProgressSnapshotDelegate )
		{
			var priorValue	= Interlocked.CompareExchange( ref this.externalSnapshotDelegate,
														   null,
														   unitProgressSnapshotDelegate
						                                 );
			if	( priorValue != unitProgressSnapshotDelegate )
			{
				var errorMessage	= ( "Registered delegate (if any) doesn't match the passed-in delegate to un-register." );
				Log.Error( errorMessage, "UnregisterDelegate" );
				throw ( new InvalidOperationException( errorMessage ) );
			}
		}
		
		/// <summary>
		/// The UnitUri overloads probe and monitor only the primary URI. A null UnitUri becomes a
		/// null Uri, which fails at the first use of uri.Host below.
		/// </summary>
		public Task<bool> TryAddUnitAsync( string unitTypeUrn, UnitUri uri, CancellationToken cancelToken ) => TryAddUnitAsync( unitTypeUrn, uri?.Primary, cancelToken );

		public Task<bool> TryAddUnitAsync( string unitTypeUrn, UnitUri uri, CancellationToken cancelToken, bool isManualDiscovery ) => TryAddUnitAsync( unitTypeUrn, uri?.Primary, cancelToken );

		public async Task<bool>	TryAddUnitAsync( string         unitTypeUrn,
												 Uri            uri,
												 CancellationToken cancelToken
											   )
		{
			// Probes a unit that discovery has not reported. The first-contact client comes from a
			// new Autofac lifetime scope that is disposed after the probe. The returned value is
			// the probe outcome: it is true even when AddThisUnitAsync skips the unit because of a
			// rule or finds it already known.
			if	( this.isSuspended )
			{
				var errorMessage	= ( "Unit monitoring is suspended - trying to add units manually isn't allowed" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			if	( this.recordingReader != null )
			{
				var errorMessage	= ( "Monitoring playback is enabled - trying to add units manually isn't allowed" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			var contactChallengeSuccess	= false;
			using	( var scope = IoCContainer.Instance.BeginLifetimeScope() )
			{
				var unitAddressChallengeClient	= scope.Resolve<IUnitFirstContactClient>();
				{ 
					Log.Debug( Log.GetCallSite( "TryAddUnitAsync" ) + Log.Separator + $"[Monitoring]: attempting initial contact with unknown unit at {uri.Host}",
							   "TryAddUnitAsync"
						     );

					var contactChallengeResult	= await unitAddressChallengeClient.ContactUnitAsync( unitTypeUrn, uri, cancelToken )
																				  .ConfigureAwait( false );
					Log.Debug( Log.GetCallSite( "TryAddUnitAsync" ) + Log.Separator + $"[Monitoring]: initial contact with unknown unit at {uri.Host} completed",
							   "TryAddUnitAsync"
						     );

					// Example: asking for the transmitter URN at a host that answers with the
					// receiver URN counts as a failed contact and returns false, even though the
					// unit is present.
					if	( contactChallengeResult.PresentOnNetwork && contactChallengeResult.UnitTypeUrn == unitTypeUrn )
					{
						if	( !String.IsNullOrWhiteSpace( contactChallengeResult.Uuid ) )
						{ 
							contactChallengeSuccess	= true;

							Log.Debug( $"{Log.GetCallSite( "TryAddUnitAsync" )}{Log.Separator}[Monitoring]{Log.Separator}{contactChallengeResult.Uuid}{Log.Separator}Initial contact with unknown unit at {uri.Host} succeeded",
									   "TryAddUnitAsync"
								     );
							// Only the two known URNs map to a device type. Any other URN is added
							// as Undefined, which UpdateAndReportProgressAsync fills from the
							// unit's first context.
							var unitType	= ( unitTypeUrn == UnitURN.Extio3Tx )?  Solnerel.Types.DeviceType.Transmitter :
											    ( unitTypeUrn == UnitURN.Extio3Rx )?  Solnerel.Types.DeviceType.Receiver :
																				      Solnerel.Types.DeviceType.Undefined;
							await ( this.AddThisUnitAsync( unitTypeUrn,
														   contactChallengeResult.Uuid,
														   true,
														   uri,
														   string.Empty,
														   unitType,
														   string.Empty,
														   Solnerel.Types.DetailedDeviceType.Undefined,
														   string.Empty,
														   null,
														   cancelToken
														 )
								                         .ConfigureAwait( false ) );
						}
						else
						{ 
							Log.WarnFormat( "{0}{1}[Monitoring]: initial contact with unknown unit at {2} succeeded but no UUID was retrieved - unit not added",
											Log.GetCallSite( "TryAddUnitAsync" ),
											Log.Separator,
											uri.Host
										  );
						}
					}
					else
					{ 
						Log.Debug( Log.GetCallSite( "TryAddUnitAsync" ) + Log.Separator + $"[Monitoring]: initial contact with unknown unit at {uri.Host} failed.",
							       "TryAddUnitAsync"
						         );
					}
				}
			}

			return ( contactChallengeSuccess );
		}


		public async Task	RemoveUnitAsync( string uuid, CancellationToken cancelToken )
		{
			if	( this.isSuspended )
			{
				var errorMessage	= ( "Unit monitoring is suspended - unit removal isn't allowed" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			if	( this.recordingReader != null )
			{
				var errorMessage	= ( "Monitoring playback is enabled - unit removal isn't allowed" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			// Presence monitoring is stopped first, then the snapshot is dropped. Progress items
			// for the UUID that arrive later are only logged by UpdateAndReportProgressAsync,
			// because its lookup fails. An unknown UUID is still passed to the presence monitor.
			// Rule rescans call this method too, so its suspend and playback checks apply to them.
			Log.Debug( Log.GetCallSite( "RemoveUnitAsync" ) + Log.Separator + "[Monitoring]" + Log.Separator + uuid + Log.Separator + "Removing unit...", "RemoveUnitAsync" );

			await ( this.contextAndPresenceMonitor.RemoveUnitAsync( uuid ).ConfigureAwait( false ) );

			var existingSnapshot	= default( EditableUnitSnapshot );
			lock	( this.snapshotsByUuidSyncLock )
			{
				if	( this.snapshotsByUuid.TryGetValue( uuid, out existingSnapshot ) )
				{
					Log.Debug( Log.GetCallSite( "RemoveUnitAsync" ) + Log.Separator + "[Monitoring]" + Log.Separator + uuid + Log.Separator + "Unit removed from snapshot collection", "RemoveUnitAsync" );
					this.snapshotsByUuid.Remove( uuid );
				}
			}

			Log.Debug( Log.GetCallSite( "RemoveUnitAsync" ) + Log.Separator + "[Monitoring]" + Log.Separator + uuid + Log.Separator + "Unit removed.", "RemoveUnitAsync" );

			// Recording and the UnitRemoved report happen only for a UUID that had a snapshot, and
			// only after the table lock is released.
			if	( existingSnapshot != null )
			{
				await ( this.RecordRemovalIfActive( uuid ).ConfigureAwait( false ) );
				await ( this.ReportProgressAsync( existingSnapshot, UnitSnapshotProgressType.UnitRemoved )
						.ConfigureAwait( false ) );
			}

		}


		public KnownUnit[]	GetKnownUnitsFromSnapshots()
		{
			// Exports the live table as KnownUnit records; parked excluded units are not included.
			// Each snapshot is read under its own SyncLock, so one record is internally
			// consistent. Throws when the platform ID is MacOSX or Unix.
			if	(( Environment.OSVersion.Platform == PlatformID.MacOSX ) ||
				 ( Environment.OSVersion.Platform == PlatformID.Unix ))
			{ 
				var errorMessage	= "Known units are only supported on Windows";
				throw ( new NotSupportedException( errorMessage ) );
			}

			var editableSnapshotList= default( EditableUnitSnapshot[] );
			var count				= default( int );

			lock	( snapshotsByUuidSyncLock )
			{ 
				editableSnapshotList	= snapshotsByUuid.Values.ToArray();
				count					= snapshotsByUuid.Count;
			}

			var clonedList	= new KnownUnit[ count ];
			var i			= 0;
			foreach	( var editableSnapshot in editableSnapshotList )
			{
				lock	( editableSnapshot.SyncLock )
				{
					clonedList[ i ]	= new KnownUnit
										{
											Urn						= editableSnapshot.Urn,
											Uuid					= editableSnapshot.Uuid,
											LastKnownUri			= editableSnapshot.Uri,
											PhysicalAddress			= editableSnapshot.PhysicalAddress,
											DeviceType				= editableSnapshot.DeviceType,
											LastKnownFriendlyName	= editableSnapshot.LastKnownFriendlyName,
											DetailedDeviceType		= editableSnapshot.DetailedDeviceType
										};
					clonedList[ i ].PhysicalAddresses	= editableSnapshot.PhysicalAddresses?.DeepClone();
				}

				i++;
			}

			return ( clonedList );
		}


		public async Task	AddKnownUnitsAsync( IEnumerable<KnownUnit> knownUnits )
		{
			// Here only MacOSX is refused. One 60-second token covers the whole batch and is
			// passed to every AddThisUnitAsync.
			if	( Environment.OSVersion.Platform == PlatformID.MacOSX )
			{ 
				var errorMessage	= "Known units are only supported on Windows and Linux";
				throw ( new PlatformNotSupportedException( errorMessage ) );
			}

			using	( var cancelToken = new CancellationTokenSource( TimeSpan.FromSeconds( 60.0 ) ) )
			{
				await ( this.AddKnownUnitsAsync( knownUnits, cancelToken.Token ).ConfigureAwait( false ) );
			}
		}


		public void	RequestImmediateSnapshotUpdate()
		{
			this.contextAndPresenceMonitor.RequestImmediateSnapshotUpdate();
		}

		public void RequestImmediateSnapshotUpdate( string uuid )
		{
			this.contextAndPresenceMonitor.RequestImmediateSnapshotUpdate( uuid );
		}

		public void RequestImmediateSnapshotUpdate( IEnumerable<string> uuids )
		{
			this.contextAndPresenceMonitor.RequestImmediateSnapshotUpdate( uuids );
		}


		public void Dispose()
		{
			// Blocks the caller until DisposeAsync has finished.
			this.DisposeAsync().Wait();
		}

		public async Task DisposeAsync()
		{
			// Teardown order matters. Suspension runs first, skipped in playback, so absent
			// reports reach listeners that are still registered. Callbacks are cleared and the
			// presence monitor is disposed. Cancelling ends the queue loop and any playback. Join
			// then waits for the monitor thread to leave DequeueAsync before the queue and sources
			// it uses are disposed.
			if	( Interlocked.Exchange( ref this.isDisposed, 1 ) != 0 )
			{
				return;
			}

			if	( this.recordingReader == null )
			{
				await ( this.SuspendMonitoringAsync( CancellationToken.None ).ConfigureAwait( false ) );
			}

			// The delegate call queued by ReportProgressAsync reads this field when it runs, so a
			// report queued just before this line may find no delegate.
			this.externalSnapshotProgress	= null;							
			this.externalSnapshotDelegate	= null;							

			if	( this.contextAndPresenceMonitor != null )
			{
				this.contextAndPresenceMonitor.Dispose();
			}
			
			if	( this.monitoringCancelSource?.IsCancellationRequested == false )
			{ 
				this.monitoringCancelSource?.Cancel();
			}

			if	( this.playbackCancelSource?.IsCancellationRequested == false )
			{ 
				this.playbackCancelSource?.Cancel();
			}

			this.monitoringQueueThread.Join();

			this.monitoringProgressQueue?.Dispose();
			this.monitoringProgressQueue	= null;
			this.monitoringCancelSource?.Dispose();
			this.monitoringCancelSource		= null;
			this.playbackCancelSource?.Dispose();
			this.playbackCancelSource		= null;
		}


		internal async Task	SuspendMonitoringAsync( CancellationToken cancelToken )
		{
			// Does nothing if already suspended or in playback. Presence monitoring of every unit
			// stops, but all snapshots stay in the table so ResumeMonitoringAsync can restart them
			// from their stored URI and URN. Each unit is then marked absent and Unknown, and a
			// UnitChanged report is sent for it. isSuspended is set only at the end, so manual
			// adds and removals still pass their checks while suspension is under way.
			if	( this.isSuspended || this.recordingReader != null )
			{
				return;
			}

			Log.Debug( "Suspending monitoring...", "SuspendMonitoringAsync" );

			// Remove all units 
			var allUuids	= default( string[] );
			lock	( snapshotsByUuidSyncLock )
			{
				// The UUIDs are copied under the lock and removed outside it, because C# does not
				// allow await inside a lock statement.
				allUuids	= snapshotsByUuid.Keys.ToArray();
			}

			var taskList	= new List<Task>();
			foreach	( var uuid in allUuids )
			{
				taskList.Add( this.contextAndPresenceMonitor.RemoveUnitAsync( uuid ) );
			}
			await ( Task.WhenAll( taskList ).ConfigureAwait( false ) );

			// Mark all units as absent - without raising changed-evens. This way
			// the clients will eventually get updated on the state of the world 
			// upon resuming. I.e. re-adding the units will cause the re-evaluating
			// of all units' timeout states as well.
			var reportChangedeList	= new List<EditableUnitSnapshot>();
			var allSnapshots		= default( EditableUnitSnapshot[] );

			lock	( snapshotsByUuidSyncLock )
			{
				allSnapshots	= snapshotsByUuid.Values.ToArray();
			}

			foreach	( var snapshot in allSnapshots )
			{
				lock	( snapshot.SyncLock )
				{
					snapshot.IsPresent		= false;
					snapshot.Responsiveness	= UnitResponsiveness.Unknown;
				}

				reportChangedeList.Add( snapshot );
			}

			foreach	( var snapshot in reportChangedeList )
			{
				await ( this.ReportProgressAsync( snapshot, UnitSnapshotProgressType.UnitChanged )
						.ConfigureAwait( false ) );
			}
			
			Log.Debug( "Monitoring suspended", "SuspendMonitoringAsync" );

			this.isSuspended	= true;
		}
		
		
		internal async Task	ResumeMonitoringAsync( CancellationToken cancelToken )
		{
			// Does nothing unless suspended and not in playback. Each stored snapshot goes back to
			// the presence monitor with its URI and URN, and stays absent and Unknown until the
			// monitor's progress items update it.
			if	( !this.isSuspended || this.recordingReader != null )
			{
				return;
			}

			Log.Debug( "Resuming monitoring...", "ResumeMonitoringAsync" );

			// Re-add all units
			var allSnapshots	= default( EditableUnitSnapshot[] );
			lock	( snapshotsByUuidSyncLock )
			{
				allSnapshots	= snapshotsByUuid.Values.ToArray();
			}

			var taskList	= new List<Task>();
			foreach	( var snapshot in allSnapshots )
			{
				var urn	= snapshot.Urn;
				taskList.Add( this.contextAndPresenceMonitor.AddUnitAsync( snapshot.Uuid,
																		   snapshot.Uri,
																		   urn ) );
			}
			await ( Task.WhenAll( taskList ).ConfigureAwait( false ) );

			Log.Debug( "Monitoring resumed", "ResumeMonitoringAsync" );

			this.isSuspended	= false;
		}


		internal void	UpdateUserRoleForAllUnits()
		{
			// Fire-and-forget refresh that runs on the thread pool and returns at once. Absent
			// units have their privileges cleared without a report. Present units are converted
			// with AsUnitSnapshot and queried through UpdateUserRoleAsync.
			var _	= Task.Run( async () =>
				   {
					var allSnapshots	= default( EditableUnitSnapshot[] );
					lock	( snapshotsByUuidSyncLock )
					{
						allSnapshots	= snapshotsByUuid.Values.ToArray();
					}

					var maxConcurrentCalls	= ( 20 );
					var unitToContact		= new List<UnitSnapshot>();
					var taskList			= new List<Task>();

					foreach	( var snapshot in allSnapshots )
					{ 
						var presentOnNetwork	= false;

						lock	( snapshot.SyncLock )
						{
							if	( snapshot.IsPresent )
							{
								presentOnNetwork	= true;
							}
							else
							{ 
								snapshot.UserPrivileges	= null;
							}
						}

						if	( presentOnNetwork )
						{ 
							unitToContact.Add( snapshot.AsUnitSnapshot() );
						}
					}

					// Start a set of tasks and add more as needed to maximize
					// saturation. Processing the results of the longest running
					// task is not needed to check when selecting a new task.
					// All running tasks are eventually completed.
					for	( var i = 0; ( i < maxConcurrentCalls ) && ( i < unitToContact.Count ); i++ )
					{
						if	( unitToContact.Count == 0 )
						{
							break;
						}
						var unitSnapshot	= unitToContact[ 0 ];
						unitToContact.RemoveAt( 0 );
						taskList.Add( this.UpdateUserRoleAsync( unitSnapshot.Urn, unitSnapshot.Uuid, unitSnapshot.Uri ) );
					}

					// Replace any completed task with a new one
					while ( taskList.Count > 0 )
					{
						var aTask	= await ( Task.WhenAny( taskList ).ConfigureAwait( false ) );
						taskList.Remove( aTask );

						if	( unitToContact.Count > 0 )
						{
							var unitSnapshot	= unitToContact[ 0 ];
							unitToContact.RemoveAt( 0 );
							taskList.Add( this.UpdateUserRoleAsync( unitSnapshot.Urn, unitSnapshot.Uuid, unitSnapshot.Uri ) );
						}
					}
				   }
			);
		}


		internal async Task<EditableUnitSnapshot>
							NotifySettingsAppliedAsync( string uuid, 
														Uri uri, 
														Solnerel.Types.Context context 
													  )
		{
			// Applies a fresh context straight to the table on the caller's thread, bypassing the
			// queue and recording. Presence is null, so the flag is left alone, and Responsive
			// takes effect only if the unit is present. Returns the snapshot, or null with no
			// report when the UUID is not in the live table.
			var progressInfo	= new MonitoringProgressInfo( uuid,
															  isPresent:			null,
															  uri:					uri,
															  responsiveness:		UnitResponsiveness.Responsive,
															  context:				context 
														    );
			return	await UpdateAndReportProgressAsync( progressInfo, UnitSnapshotProgressType.UnitSettingsApplied )
							.ConfigureAwait( false );
		}


		internal async Task<EditableUnitSnapshot>
							NotifyUnitChangedAsync( string uuid, 
													Uri uri, 
													Solnerel.Types.Context context 
												  )
		{
			// Same path as NotifySettingsAppliedAsync, but reported as UnitChanged.
			var progressInfo	= new MonitoringProgressInfo( uuid,
															  isPresent:			null,
															  uri:					uri,
															  responsiveness:		UnitResponsiveness.Responsive,
															  context:				context 
														    );
			return	await UpdateAndReportProgressAsync( progressInfo, UnitSnapshotProgressType.UnitChanged )
							.ConfigureAwait( false );

		}


		private static bool IsValidPhysicalAddress( string physicalAddress )
		{
			// Valid means non-blank, parseable as a hexadecimal number that fits in 64 bits, and
			// not zero. Example: "0A1B" is valid, "0000" is zero and invalid, and text with
			// separators such as colons fails to parse and is invalid.
			if	( String.IsNullOrWhiteSpace( physicalAddress ) )
			{
				return ( false );
			}
			
			var value	= default( ulong );
			if	( !ulong.TryParse( physicalAddress,
								   System.Globalization.NumberStyles.AllowHexSpecifier,
								   System.Globalization.CultureInfo.InvariantCulture,
								   out value
							     ) )
			{
				return ( false );
			}

			return ( value != 0 );
		}


		private async Task	AddKnownUnitsAsync( IEnumerable<KnownUnit> knownUnits, CancellationToken cancelToken )
		{
			// Only transmitter and receiver entries are added; others are skipped without notice.
			// Every entry is added as absent on its last known URI, so presence monitoring has to
			// confirm it. The input is enumerated once by ToList before any add starts.
			if	( this.isSuspended )
			{
				var errorMessage	= ( "Unit monitoring is suspended - adding units from known list isn't allowed" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			if	( this.recordingReader != null )
			{
				var errorMessage	= ( "Monitoring playback is enabled - adding units from known list isn't allowed" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			var taskList	= new List<Task>();

			Log.Debug( "[Monitoring]: begin adding known units", "AddKnownUnitsAsync" );

			// Add units that we know about
			var knownUnitList	= knownUnits.ToList();
			foreach	( var unitToAdd in knownUnitList )
			{
				if	( ( unitToAdd.Urn == UnitURN.Extio3Tx ) ||
					  ( unitToAdd.Urn == UnitURN.Extio3Rx )
					)
				{
					taskList.Add( this.AddThisUnitAsync( unitToAdd.Urn,
														 unitToAdd.Uuid,
														 false,
													     unitToAdd.LastKnownUri,
														 unitToAdd.PhysicalAddress,
														 unitToAdd.DeviceType,
														 unitToAdd.LastKnownFriendlyName,
														 unitToAdd.DetailedDeviceType,
														 unitToAdd.ProductName,
														 unitToAdd.PhysicalAddresses?.DeepClone(),
													     cancelToken
						                               ) );
				}
			}
			
			await ( Task.WhenAll( taskList ).ConfigureAwait( false ) );

			Log.Debug( "[Monitoring]{0}adding known units completed", Log.Separator );
		}


		private async Task<bool>	AddThisUnitAsync( string urn,
													  string uuid,
													  bool isPresent,
													  Uri lastKnownOrPresentUri,
													  string physicalAddress,
												      Solnerel.Types.DeviceType deviceType,
												      string lastKnowFriendlyName,
												      Solnerel.Types.DetailedDeviceType detailedDeviceType,
												      string productName,
													  HashSet<string> physicalAddresses,
													  CancellationToken cancelToken
											        )
		{
			// Use https for all web services

			var webServiceUri	= lastKnownOrPresentUri.WithScheme( "https" );

			// Exclusion is judged on the host of the URI as passed in, while the stored and
			// monitored URI is webServiceUri.
			if	( this.IsExcluded( uuid, lastKnownOrPresentUri.Host ) )
			{
				// This unit is intentionally being skipped (not to be added or monitored)
				lock	( this.excludedSnapshotsByUuidSyncLock )
				{
					var currentSnapshot	= default( EditableUnitSnapshot );
					if	( this.excludedSnapshotsByUuid.TryGetValue( uuid, out currentSnapshot ) )
					{ 
						// For an already parked unit only the URI is refreshed; the other
						// arguments are not used.
						currentSnapshot.Uri	= lastKnownOrPresentUri;
					}
					else
					{
						var excludedSnapshot	= new EditableUnitSnapshot( urn,
																	uuid,
																	isPresent,
																	webServiceUri,
																	UnitResponsiveness.Unknown,
																	null,
																	deviceType,
																	null,
																	null,
																	physicalAddress,
																	lastKnowFriendlyName,
																	detailedDeviceType,
																	productName,
																	physicalAddresses?.DeepClone()
													              );
						this.excludedSnapshotsByUuid.Add( uuid, excludedSnapshot );
					}
				}
				return ( false );
			}

			var unitAddedOrUpdated	= false;

			// Determine if the Uri of any existing unit is changing
			var uriUpdated			= false;
			var oldUri				= default( Uri );
			var newSnapshot			= default( EditableUnitSnapshot );
			var existingSnapshot	= default( EditableUnitSnapshot );
			lock	( snapshotsByUuidSyncLock )
			{ 
				if	( !this.snapshotsByUuid.TryGetValue( uuid, out existingSnapshot ) )
				{
					// This is a client-updated known unit. Remember for future discovery.
					newSnapshot	= new EditableUnitSnapshot( urn,
															uuid,
														    isPresent,
													        webServiceUri,
														    UnitResponsiveness.Unknown,
															null,
														    deviceType,
														    null,
														    null,
														    physicalAddress,
														    lastKnowFriendlyName,
														    detailedDeviceType,
														    productName,
															physicalAddresses?.DeepClone()
											              );
					this.snapshotsByUuid.Add( uuid, newSnapshot );

					unitAddedOrUpdated	= true;
				}
			}

			if	( existingSnapshot != null )
			{ 
				lock	( existingSnapshot.SyncLock )
				{
					// Example: a unit absent at host A and reported at host B gets B's web-service
					// URI, and its monitoring at A is stopped before B is started. A present unit
					// keeps its stored URI, though AddUnitAsync below is still called with the new
					// one.
					if	( existingSnapshot.IsPresent == false && existingSnapshot.Uri != webServiceUri )
					{ 
						uriUpdated			= 			  true;
						oldUri				= 			  existingSnapshot.Uri;
						existingSnapshot.IsPresent			= isPresent;
						existingSnapshot.Responsiveness		= UnitResponsiveness.Unknown;
						existingSnapshot.Uri				= webServiceUri;

						unitAddedOrUpdated					= true;
					}
				}
			}
								   
			if	( uriUpdated )
			{ 
				// The entry exists already but the Uris are mismatched.
				// Restart the monitoring with the new Uri.
				Log.Debug( $"{Log.GetCallSite( "AddThisUnitAsync" )}{Log.Separator}[Monitoring]{Log.Separator}{uuid}{Log.Separator}Stopping previous monitoring at {oldUri}",
						   "AddThisUnitAsync"
					     );

				await ( this.contextAndPresenceMonitor.RemoveUnitAsync( uuid ).ConfigureAwait( false ) );

				Log.Debug( $"{Log.GetCallSite( "AddThisUnitAsync" )}{Log.Separator}[Monitoring]{Log.Separator}{uuid}{Log.Separator}Existing monitoring at {oldUri}, was stopped",
						   "AddThisUnitAsync"
					     );
			}

			Log.Debug( $"{Log.GetCallSite( "AddThisUnitAsync" )}{Log.Separator}[Monitoring]{Log.Separator}{uuid}{Log.Separator}Begin monitoring unit at {webServiceUri}",
					   "AddThisUnitAsync"
				     );
			// Called for every non-excluded add, also when the UUID was already monitored and
			// nothing changed.
			await ( this.contextAndPresenceMonitor.AddUnitAsync( uuid, 
																 webServiceUri,
																 urn ).ConfigureAwait( false ) );

			Log.Debug( Log.GetCallSite( "AddThisUnitAsync" ) + Log.Separator + "[Monitoring]" + Log.Separator + uuid + Log.Separator + "Monitoring unit in progress",
					   "AddThisUnitAsync"
				     );


			// Only a brand-new snapshot is recorded and reported as UnitAdded. A URI change sends
			// no report here; later progress items carry the URI and report UnitChanged.
			if	( newSnapshot != null )
			{
				await ( this.RecordDiscoveryIfActive( urn, uuid, isPresent, webServiceUri ).ConfigureAwait( false ) );
				await ( this.ReportProgressAsync( newSnapshot, UnitSnapshotProgressType.UnitAdded )
						.ConfigureAwait( false ) );
			}
			
			return	unitAddedOrUpdated;
		}


		/// <summary>
		/// async void: no caller observes it, so exceptions from AddThisUnitAsync are logged here.
		/// </summary>
		private async void	DiscoveryProgressChangedHandler( UnitDiscoveryEntry e )
		{
			// Ignore new entries while playback mode is on
			if	( this.recordingReader != null )
			{
				return;
			}

			// The counter advances only while the limit is positive.
			if	( ArtificialUnitCountLimit > 0 )
			{
				if	( ++this.detectedUnitCount > ArtificialUnitCountLimit )
				{
					return;
				}
			}

			Log.Debug( Log.GetCallSite( "DiscoveryProgressChangedHandler" ) + Log.Separator + "[Monitoring]" + Log.Separator + e.Uuid + Log.Separator + "Unit detected at " + e.Uri.Host, "DiscoveryProgressChangedHandler" );
			// Discovered units are added as present, with blank names and addresses that later
			// context updates fill in.
			var unitType	= ( e.UnitTypeUrn == UnitURN.Extio3Tx )?  Solnerel.Types.DeviceType.Transmitter :
											    ( e.UnitTypeUrn == UnitURN.Extio3Rx )?  Solnerel.Types.DeviceType.Receiver :
																				        Solnerel.Types.DeviceType.Undefined;
			try
			{
			await ( this.AddThisUnitAsync( e.UnitTypeUrn,
										   e.Uuid,    
										   true,
										   e.Uri,
										   string.Empty,
										   unitType,
										   string.Empty,
										   Solnerel.Types.DetailedDeviceType.Undefined,
										   string.Empty,
										   null,
										   CancellationToken.None
						                 ).ConfigureAwait( false ) );
			}
			catch	( Exception exc )
			{
				Log.Error( exc, "DiscoveryProgressChangedHandler" );
			}
		}


		private Thread	StartMonitorUnitsThread( CancellationToken cancelToken )
		{
			// The queue consumer runs on its own background thread inside an AsyncContext. The
			// awaits in the loop lack ConfigureAwait(false), so they resume on this thread and
			// items are handled strictly one at a time in arrival order. IsBackground keeps the
			// thread from holding the process open.
			var theThread	= new Thread	( () =>
										  {
											// AsyncContext creates a SynchronizationContext that will block
											// the thread when there is no work for it to do. This is handy 
											// for thread-derived worker threads, but will cause tasks to
											// be stuck if run from a background thread-pool thread.
											AsyncContext.Run (
												async () =>
												{ 
													try
													{
														while	( true )
														{
															// When DisposeAsync cancels the token, DequeueAsync
															// throws OperationCanceledException. The outer catch
															// swallows it and the thread ends, which is what
															// DisposeAsync's Join waits for.
															var monitoringProgressInfo	= await this.monitoringProgressQueue.DequeueAsync( cancelToken );

															try
															{
															// Record monitoring progress, if recording is currently
															// active
															await ( this.RecordProgressIfActive( monitoringProgressInfo ) );

															await ( this.UpdateAndReportProgressAsync( monitoringProgressInfo,
																	                                   UnitSnapshotProgressType.UnitChanged
		 																							 )
																    );
															}
															catch	( Exception itemExc ) when ( !cancelToken.IsCancellationRequested )
															{
																// A failing item is logged and skipped, so one bad
																// item does not stop the loop. Once cancellation is
																// requested, the filter lets the exception end the
																// loop instead.
																Log.Error( itemExc, "StartMonitorUnitsThread" );
															}
														}
													}
													catch	( Exception exc )
													{
														if	( ( !( exc is OperationCanceledException ) ) && 
															  ( !( exc is TaskCanceledException ) )
															)
														{
															Log.Error( exc, "StartMonitorUnitsThread" );
														}
													}
												} );
										  } )
									{
										Name			= "MonitorUnitThrd",
										IsBackground	= true
									};

			theThread.Start();
			return ( theThread );
		}


		private async Task<EditableUnitSnapshot> UpdateAndReportProgressAsync( MonitoringProgressInfo monitoringProgressInfo,
																			   UnitSnapshotProgressType progressType
																			 )
		{
			// Merges one progress item into the live snapshot under its SyncLock, then reports it
			// with the given type after the lock is released. A null presence means unknown and
			// leaves the flag alone. A context is merged section by section when one is already
			// held, or adopted whole the first time. A UUID missing from the table is only logged,
			// and null is returned.
			var uuid			= monitoringProgressInfo.Uuid;

			var existingSnapshot	= default( EditableUnitSnapshot );
			lock	( this.snapshotsByUuidSyncLock )
			{
				this.snapshotsByUuid.TryGetValue( uuid, out existingSnapshot );
			}
			
			if	( existingSnapshot != null )
			{
				lock	( existingSnapshot.SyncLock )
				{
					// Update the presence flag only if it has changed from its current
					// updated value (note the nullable bool representing unknown-status)
					if	( monitoringProgressInfo.IsPresentOnNetwork != null )
					{ 
						if	( existingSnapshot.IsPresent )
						{ 
							if	( monitoringProgressInfo.IsPresentOnNetwork.Value == false )
							{ 
								// Old | New
								// ---------
								//   P | a   <- only this case is of interest for changing statuses
								//   P | P
								//   a | a
								//   a | P
								existingSnapshot.Responsiveness		= UnitResponsiveness.Unknown;
								existingSnapshot.UserPrivileges		= null;
							}
						}
						existingSnapshot.IsPresent			= monitoringProgressInfo.IsPresentOnNetwork.Value;
					}

					var highestResponsivenessJustChanged	= false;
					// Responsiveness applies only while the unit is present after the presence
					// update, so an absent unit stays Unknown. A move from SlowToRespond or
					// Unknown to Responsive, such as the first Responsive item after the unit
					// returns, sets the flag that triggers a user-role refresh below.
					if	( ( monitoringProgressInfo.Responsiveness != null ) && 
						  ( existingSnapshot.IsPresent )
						)
					{
						// Override a response only if the response is better
						if	( ( ( existingSnapshot.Responsiveness == UnitResponsiveness.SlowToRespond ) ||
							  ( existingSnapshot.Responsiveness == UnitResponsiveness.Unknown )
							)
							&&
							( monitoringProgressInfo.Responsiveness == UnitResponsiveness.Responsive )
						  )
						{
							highestResponsivenessJustChanged	= true;
						}
						existingSnapshot.Responsiveness	= monitoringProgressInfo.Responsiveness.Value;
					}
					// Every item replaces the stored URI, including items from the two Notify
					// methods.
					existingSnapshot.Uri					= monitoringProgressInfo.Uri;

					var newContext							= monitoringProgressInfo.Context;
					if	( newContext != null )
					{ 
						var oldContext						= existingSnapshot.Context;
						if	( oldContext != null )
						{ 
							var newGeneral					= newContext.General;
							var oldGeneral					= oldContext.General;
							if	( ( newContext != null ) && ( oldContext != null ) && 
								  ( oldGeneral != null ) && ( newGeneral != null )
								)
							{ 
								// A differing BootMark counts as a change; every other mark must
								// strictly increase. Example: old SettingsMark 4 and new 5 copies
								// the Rx and Tx settings, while new 4 again copies nothing. A
								// differing BootMark copies every section even if a mark went
								// down, say from 9 to 1.
								var bootMarkChanged					= newGeneral.BootMark != oldGeneral.BootMark;
								var commonInfoMarkChanged			= newGeneral.CommonInfoMark > oldGeneral.CommonInfoMark;
								var infoMarkChanged					= newGeneral.InfoMark > oldGeneral.InfoMark;
								var commonSettingsMarkChanged		= newGeneral.CommonSettingsMark > oldGeneral.CommonSettingsMark;
								var settingsMarkChanged				= newGeneral.SettingsMark > oldGeneral.SettingsMark;
								var statisticasMarkChanged			= newGeneral.StatisticsMark > oldGeneral.StatisticsMark;
								var userAccountMarkChanged			= newGeneral.UserAccountMark > oldGeneral.UserAccountMark;
								// The General section, which carries the marks, is always
								// replaced, so the next item is compared against these values.
								// Merging writes into the existing Context object rather than
								// replacing it.
								oldContext.General					= newGeneral;

								if	( ( bootMarkChanged || commonInfoMarkChanged ) && 
									  ( newContext.CommonInformation != null )
									)
								{
									oldContext.CommonInformation	= newContext.CommonInformation;
									var addr						= newContext.CommonInformation?.EthernetInterfaces?.
																	  FirstOrDefault( ei => ei.InUse )?.
																	  PhysicalAddress;
									// Don't allow overwriting valid physical addresses with invalid ones
									if (( !IsValidPhysicalAddress( existingSnapshot.PhysicalAddress ) ) &&
										IsValidPhysicalAddress( addr ))
									{
										existingSnapshot.PhysicalAddress		= addr;
									}

									// The address set only grows: valid interface addresses are
									// added and none is removed anywhere in this class.
									if	( newContext.CommonInformation.EthernetInterfaces != null )
									{
										foreach	( var ei in newContext.CommonInformation.EthernetInterfaces )
										{
											if	( IsValidPhysicalAddress( ei.PhysicalAddress ) )
											{
												if	( existingSnapshot.PhysicalAddresses == null )
												{ 
													existingSnapshot.PhysicalAddresses	= new HashSet<string>();
												}
												existingSnapshot.PhysicalAddresses.Add( ei.PhysicalAddress );
											}
										}
									}
									// Unlike the first-context path, product name and detailed
									// type are overwritten on every reboot or common-information
									// change, and DeviceType is not touched here.
									existingSnapshot.ProductName	= newContext.CommonInformation.ProductName;
									existingSnapshot.DetailedDeviceType	= newContext.CommonInformation.DetailedDeviceType;
								}
								if	( ( bootMarkChanged || infoMarkChanged ) )
								{ 
									// The Rx and Tx sections are copied even when the new context
									// has them as null.
									oldContext.RxInformation	= newContext.RxInformation;
									oldContext.TxInformation	= newContext.TxInformation;
								}
								if	( ( bootMarkChanged || commonSettingsMarkChanged ) && 
									  ( newContext.CommonSettings != null )
									)
								{
									oldContext.CommonSettings	= newContext.CommonSettings;

									// Track the friendly name
									var newFriendlyName	= newContext.CommonSettings.FriendlyName;
									if	( newFriendlyName != existingSnapshot.LastKnownFriendlyName )
									{
										existingSnapshot.LastKnownFriendlyName	= newFriendlyName;
									}
								}
								if	( ( bootMarkChanged || settingsMarkChanged ) )
								{ 
									oldContext.RxSettings	= newContext.RxSettings;
									oldContext.TxSettings	= newContext.TxSettings;
								}

								if	( ( bootMarkChanged || statisticasMarkChanged ) && 
									  ( newContext.Statistics != null )
									)
								{ 
									oldContext.Statistics	= newContext.Statistics;
								}

								// A reboot, an account change or regained full responsiveness
								// starts a user-role refresh. It is not awaited, and because
								// forceReport is true here, its UnitUserTableChanged report is
								// sent even if the privileges did not change.
								if	( bootMarkChanged || userAccountMarkChanged || highestResponsivenessJustChanged )
								{
									// Note:
									// Mark the REST API client cache as dirty so that clients
									// aren't stuck with an existing cached instance while the unit
									// has rebooted or while the user-role has changed.
									if	( userAccountMarkChanged )
									{
										// Only an account change discards the cached REST clients
										// for this URI text, so later calls build new clients.
										RestWebServiceClientServiceJson	.DisposeClients( monitoringProgressInfo
																			                .Uri
																			                .OriginalString
																							);
									}
									this.UpdateUserRoleAsync( existingSnapshot.Urn,
														      monitoringProgressInfo.Uuid,
														      monitoringProgressInfo.Uri,
														      bootMarkChanged || userAccountMarkChanged || highestResponsivenessJustChanged
							                                );
								}
								if	( bootMarkChanged )
								{ 
									this.UpdateDefaultSettings( existingSnapshot.Urn,
																monitoringProgressInfo.Uuid,
																monitoringProgressInfo.Uri
						                                      );
								}
							}
						}
						else
						{
							// No old context 
							existingSnapshot.Context				= monitoringProgressInfo.Context;

							this.UpdateUserRoleAsync( existingSnapshot.Urn, 
													  monitoringProgressInfo.Uuid, 
													  monitoringProgressInfo.Uri, 
													  false 
						                            );
							this.UpdateDefaultSettings( existingSnapshot.Urn,
														monitoringProgressInfo.Uuid,
														monitoringProgressInfo.Uri
						                              );

							// Extract the friendly name
							var context	= monitoringProgressInfo.Context;
							if	( context != null )
							{
								// The friendly name is taken even when null, replacing any name
								// loaded from a known-unit list.
								existingSnapshot.LastKnownFriendlyName	= context.CommonSettings?.FriendlyName;
								
								if	( context.CommonInformation != null )
								{
									// Extract the first available Ethernet address - we will treat
									// it as that unit's address
									var addr											= context.CommonInformation.EthernetInterfaces?.
																						  FirstOrDefault( ei => ei.InUse )?.
																						  PhysicalAddress;
									// Don't allow overwriting valid physical addresses with invalid ones			
									if	( ( !IsValidPhysicalAddress( existingSnapshot.PhysicalAddress ) ) &&
										  IsValidPhysicalAddress( addr )
										)
									{
										existingSnapshot.PhysicalAddress				= addr;
									}

									if	( context.CommonInformation.EthernetInterfaces != null )
									{
										foreach	( var ei in context.CommonInformation.EthernetInterfaces )
										{
											if	( IsValidPhysicalAddress( ei.PhysicalAddress ) )
											{
												if	( existingSnapshot.PhysicalAddresses == null )
												{ 
													existingSnapshot.PhysicalAddresses	= new HashSet<string>();
												}
												existingSnapshot.PhysicalAddresses.Add( ei.PhysicalAddress );
											}
										}
									}

									// Retrieve more info only if it hasn't been retrieved before

									if	( String.IsNullOrEmpty( existingSnapshot.ProductName ) )
									{ 
										existingSnapshot.ProductName					= context.CommonInformation.ProductName;
									}

									if	( existingSnapshot.DeviceType == Solnerel.Types.DeviceType.Undefined )
									{
										existingSnapshot.DeviceType						= context.CommonInformation.DeviceType;
									}
									
									if	( existingSnapshot.DetailedDeviceType == Solnerel.Types.DetailedDeviceType.Undefined )
									{
										existingSnapshot.DetailedDeviceType				= context.CommonInformation.DetailedDeviceType;
									}
								}
							}
						}
					}
				}
			}
			else
			{
				Log.DebugFormat( Log.GetCallSite( "UpdateAndReportProgressAsync" ) + Log.Separator + "[Monitoring]" + Log.Separator + "{1}" + Log.Separator + "Retrieving progress info from queue while unit is absent in the snapshot container",
							     Log.Separator,
							     monitoringProgressInfo.Uuid
						       );
			}
			
			if	( existingSnapshot != null )
			{ 
				await ( this.ReportProgressAsync( existingSnapshot, progressType ).ConfigureAwait( false ) );
			}

			return	( existingSnapshot );
		}

		
		private async Task UpdateUserRoleAsync( string urn, string uuid, Uri uri, bool forceReport = false )
		{
			// Privileges are queried only for the transmitter URN. For any other URN an error is
			// logged and null becomes the value compared. The snapshot is looked up again after
			// the query, since it may have been removed meanwhile. A report is sent when the
			// stored value changed or forceReport is set. Failures are logged as warnings and
			// rethrown to whoever awaits the task.
			try
			{
				var result	= default( UserPrivileges );

				if	( urn == UnitURN.Extio3Tx )
				{ 
					var sv2Controller	= IoCContainer.Instance.Resolve<SV2Controller>();
					result				= await sv2Controller.GetUserPrivilegesAsync( uuid, uri, CancellationToken.None )
															 .ConfigureAwait( false );
				}
				else
				{ 
					Log.Error( "Unknown URN: " + urn, "UpdateUserRoleAsync" );
				}
				
				var snapshot			= default( EditableUnitSnapshot );
				lock	( snapshotsByUuidSyncLock )
				{
					this.snapshotsByUuid.TryGetValue( uuid, out snapshot );
				}

				var changed	= false;

				if	( snapshot != null )
				{
					lock	( snapshot.SyncLock )
					{ 
						if	( snapshot.UserPrivileges != result )
						{ 
							snapshot.UserPrivileges		= result;
							changed						= true;
						}
					}
				}
				
				if	( changed || forceReport )
				{
					await ( this.ReportProgressAsync( snapshot, UnitSnapshotProgressType.UnitUserTableChanged )
							.ConfigureAwait( false ) );
				}
			}
			catch	( Exception exc )
			{
				// HTTP 401 means UnauthorizedException and HTTP 403 means ForbiddenException. EAFP programing may be used to determine permission.
				Log.Warn( "User role update failed", exc, "UpdateUserRoleAsync" );
				throw;
			}
		}


		private void	UpdateDefaultSettings( string urn, string uuid, Uri uri )
		{
			// Fire-and-forget work on the thread pool. A UnitChanged report goes out only for a
			// non-null result that differs from the stored defaults of a unit still in the table.
			var _	= Task.Run( async () =>
				   {
					object	result			= null;

					if	( urn == UnitURN.Extio3Tx ||
						  urn == UnitURN.Extio3Rx 
						)
					{ 
						var sv2Controller		= IoCContainer.Instance.Resolve<SV2Controller>();
						result	= null;
					}
					else
					{ 
						Log.Error( "Unknown URN: " + urn, "UpdateDefaultSettings" );
					}
				
					if	( result != null )
					{ 
						var snapshot			= default( EditableUnitSnapshot );
						lock	( snapshotsByUuidSyncLock )
						{
							this.snapshotsByUuid.TryGetValue( uuid, out snapshot );
						}

						var changed	= false;

						if	( snapshot != null )
						{ 
							lock	( snapshot.SyncLock )
							{ 
								if	( snapshot.DefaultSettings != result )
								{ 
									snapshot.DefaultSettings		= result;
									changed							= true;
								}
							}
						}
				
						if	( changed )
						{ 
							await ( this.ReportProgressAsync( snapshot, UnitSnapshotProgressType.UnitChanged )
									.ConfigureAwait( false ) );
						}
					}
			} );
		}


		private async Task
			     ReportProgressAsync( EditableUnitSnapshot snapshot, UnitSnapshotProgressType progressType )
		{
			// Both listeners get the same UnitSnapshot built once by AsUnitSnapshot.
			// IProgress.Report is called on the caller's thread. The delegate call is queued to
			// the thread pool so a slow delegate does not hold up the monitor thread, which means
			// queued calls from several reports can run concurrently or out of order. The zero
			// delay at the end completes at once.
			var snapshotUpdate	= new UnitProgressSnapshot( snapshot.AsUnitSnapshot(),
															progressType
															);
			
			// Report progress both to the early-registered IProgress and the later-registered
			// delegate simultaneously

			( this.externalSnapshotProgress )?.Report( snapshotUpdate );
			ThreadPool.QueueUserWorkItem
			(
				( obj ) => { ( this.externalSnapshotDelegate )?.Invoke( snapshotUpdate ); }
			);

			await ( Task.Delay( TimeSpan.Zero ) );
		}

		
		public async Task StartRecordingAsync( System.IO.TextWriter writer )
		{
			// Refused during playback. A second start replaces the current writer and only logs an
			// error. Writers belong to the caller: this class never flushes or closes them.
			if	( this.recordingReader != null )
			{
				var errorMessage	= ( "Can't begin monitoring recording while playback is in progress" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			using	( var _ = await this.recordingAsyncLock.LockAsync().ConfigureAwait( false ) )
			{
				if	( this.recordingWriter != null )
				{
					var errorMessage	= "Recording writer already specified";
					Log.Error( errorMessage, "StartRecordingAsync" );
				}
				this.recordingWriter	= writer;
			}
		}


		public async Task StopRecordingAsync( )
		{
			// Refused during playback. Stopping with no writer set logs an error but still
			// succeeds.
			if	( this.recordingReader != null )
			{
				var errorMessage	= ( "Can't stop monitoring recording while playback is in progress" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			using	( var _ = await this.recordingAsyncLock.LockAsync().ConfigureAwait( false ) )
			{
				if	( this.recordingWriter == null )
				{
					var errorMessage	= "Recording writer already set to null";
					Log.Error( errorMessage, "StopRecordingAsync" );
				}
				this.recordingWriter	= null;
			}
		}


		internal void	StartPlayback( System.IO.TextReader reader, bool reproducePlaybackTiming )
		{
			// Refused while recording. Only the first call installs a reader; later calls return
			// silently, even after StopPlayback, because recordingReader keeps its value.
			if	( this.recordingWriter != null )
			{
				var errorMessage	= ( "Can't start playback while recording is in progress" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			// Allow the playback-mode to start only once
			if	( Interlocked.CompareExchange( ref this.recordingReader, reader, null ) != null )
			{
				return;
			}

			this.isPlaybackTimingReproduced	= reproducePlaybackTiming;

			this.playbackCancelSource	= new CancellationTokenSource();
			var _	= this.PlaybackRecordedMonitoringAsync( reader, this.playbackCancelSource.Token );
		}


		internal void	StopPlayback()
		{
			if	( this.recordingWriter != null )
			{
				var errorMessage	= ( "Can't stop playback while recording is in progress" );
				throw ( new InvalidOperationException( errorMessage ) );
			}

			// Cancelling completes the delay that each line read races against; when the delay
			// wins that race, the playback loop ends.
			if	( this.playbackCancelSource != null )
			{
				this.playbackCancelSource.Cancel();
				this.playbackCancelSource.Dispose();
				this.playbackCancelSource = null;
			}
		}



		private async Task	RecordDiscoveryIfActive( string urn, string uuid, bool isPresent, Uri uri )
		{
			using	( var _ = await this.recordingAsyncLock.LockAsync().ConfigureAwait( false ) )
			{
				// Each record is one JSON object followed by a newline, the format
				// PlaybackRecordedMonitoringAsync reads back line by line. Holding the async lock
				// keeps concurrent lines apart and stops a writer swap mid-line. The local
				// DateTime.Now timestamps drive playback timing.
				if	( this.recordingWriter != null )
				{
					JsonSerializer.SerializeToWriter( MonitoringProgressRecording.CreateDiscoveryRecord( DateTime.Now, urn, uuid, isPresent, uri ),
													  this.recordingWriter
								                    );
					this.recordingWriter.WriteLine();
				}
			}
		}

		private async Task	RecordRemovalIfActive( string uuid )
		{
			using	( var _ = await this.recordingAsyncLock.LockAsync().ConfigureAwait( false ) )
			{
				if	( this.recordingWriter != null )
				{
					JsonSerializer.SerializeToWriter( MonitoringProgressRecording.CreateRemovalRecord( DateTime.Now, uuid ),
													  this.recordingWriter
								                    );
					this.recordingWriter.WriteLine();
				}
			}
		}
		

		private async Task	RecordProgressIfActive( MonitoringProgressInfo monitoringProgressInfo )
		{
			using	( var _ = await this.recordingAsyncLock.LockAsync().ConfigureAwait( false ) )
			{
				// Called by the monitor thread before each dequeued item is applied.
				if	( this.recordingWriter != null )
				{
					JsonSerializer.SerializeToWriter( MonitoringProgressRecording.CreateRecordFromProgress( DateTime.Now, monitoringProgressInfo ),
													  this.recordingWriter
								                    );
					this.recordingWriter.WriteLine();
				}
			}
		}


		private async Task	PlaybackRecordedMonitoringAsync( System.IO.TextReader reader,
															 CancellationToken cancelToken
					                                       )
		{
			// Replays one JSON record per line. A discovery record adds a present snapshot and
			// reports UnitAdded. A removal record drops the snapshot and reports UnitRemoved. An
			// update record, or any other type, goes through UpdateAndReportProgressAsync. Units
			// are never added to or removed from ContextAndPresenceMonitor here. The loop ends
			// when a read returns null at end of input, or when the cancellation delay wins the
			// race.
			var line				= null as string;
			// Starting at MaxValue makes the first gap negative, so the first record applies at
			// once. Example: records at 5 s and 7 s give a 2-second wait before the second; a
			// record older than the previous one gives a negative gap and applies at once.
			var previousTime		= DateTime.MaxValue;
			do
			{
				var readLineTask	= reader.ReadLineAsync();
				// The delay completes only through cancellation, so a stalled read can be
				// abandoned; the pending read itself is not cancelled.
				var _				= await Task.WhenAny( readLineTask, Task.Delay( Timeout.Infinite, cancelToken ) )
												.ConfigureAwait( false );
				if	( ReferenceEquals( _, readLineTask ) )
				{ 
					line			= await readLineTask.ConfigureAwait( false );
					var recording	= JsonSerializer.DeserializeFromString( line,
																			typeof( MonitoringProgressRecording )
																          )
													as MonitoringProgressRecording;
					// A line that yields no MonitoringProgressRecording is skipped, and the loop
					// continues.
					if	( recording != null )
					{ 
						// Apply record timing to approximate the time when this recording played back
						if	( this.isPlaybackTimingReproduced )
						{ 
							var delayAmmount	= recording.RecordingTime - previousTime;
							previousTime		= recording.RecordingTime;

							if	( delayAmmount.Ticks > 0 )
							{
								await Task.Delay( delayAmmount ).ConfigureAwait( false );
							}
						}

						var progressInfo	= ( MonitoringProgressInfo )recording;
						switch	( recording.RecordingType )
						{
							case MonitoringProgressRecording.RecordType.Discovery:
								var discoveredSnapshot	= default( EditableUnitSnapshot );
								lock	( this.snapshotsByUuidSyncLock )
								{
									// A discovery for a UUID already in the table is ignored and
									// sends no report.
									if	( !this.snapshotsByUuid.ContainsKey( progressInfo.Uuid ) )
									{ 
										// Playback snapshots carry only the URN, UUID and URI.
										// They start present with Unknown responsiveness, and
										// later update records fill them in.
										discoveredSnapshot	= new EditableUnitSnapshot( recording.Urn,
																						progressInfo.Uuid,
																						true,
																						progressInfo.Uri,
																						UnitResponsiveness.Unknown,
																						null,
																						Solnerel.Types.DeviceType.Undefined,
																						null, 
																						null,
																						"",	// physicalAddress
																						""	// lastKnowFriendlyName
									                                                  );
										Log.Debug( Log.GetCallSite( "PlaybackRecordedMonitoringAsync" ) + Log.Separator + "[Monitoring]" + Log.Separator + recording.Uuid + Log.Separator + "Adding unit to snapshot collection", "PlaybackRecordedMonitoringAsync" );
										this.snapshotsByUuid.Add( progressInfo.Uuid, discoveredSnapshot );
									}
								}
								if	( discoveredSnapshot != null )
								{ 
									await ( this.ReportProgressAsync( discoveredSnapshot,
																	  UnitSnapshotProgressType.UnitAdded
																	).ConfigureAwait( false ) );
								}
								break;

							case MonitoringProgressRecording.RecordType.Removal:
								var removedSnapshot		= default( EditableUnitSnapshot );
								lock	( this.snapshotsByUuidSyncLock )
								{
									if	( this.snapshotsByUuid.TryGetValue( recording.Uuid, out removedSnapshot ) )
									{
										Log.Debug( Log.GetCallSite( "PlaybackRecordedMonitoringAsync" ) + Log.Separator + "[Monitoring]" + Log.Separator + recording.Uuid + Log.Separator + "Unit removed from snapshot collection", "PlaybackRecordedMonitoringAsync" );
										this.snapshotsByUuid.Remove( recording.Uuid );
									}
								}
								if	( removedSnapshot != null )
								{ 
									await ( this.ReportProgressAsync( removedSnapshot,
																	  UnitSnapshotProgressType.UnitRemoved
																	).ConfigureAwait( false ) );
								}
								break;

							case MonitoringProgressRecording.RecordType.Update:
							// Unknown record types are handled as updates.
							default:
								await ( this.UpdateAndReportProgressAsync( progressInfo, UnitSnapshotProgressType.UnitChanged )
										.ConfigureAwait( false ) );
								break;
						}
					}
				}
				else
				{ 
					line	= null;
				}

			} while	( line != null );
		}
		


	}



}
