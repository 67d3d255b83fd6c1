using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using NLog;
using Utilities.Device;

namespace Solnerel.Device
{
	/// <summary>
	/// This class is a dictonary for SolneRel content keys.
	/// It stores and send timestamped and IP addressed content keys.
	/// However, from there out the key shall be identified with its UUID.
	/// </summary>
	public class ContentKeyController : IDisposable
	{
		#region fields

		/// <summary>A common prefix for user log messages belonging to this class for easier message-filtering.</summary>
		public const string ContentKeyLogPrefix = "[ContentKey]";
		// Some additional messages for content key removal/invalidation.
		/// <summary>Used as parameter additionalMessage at ContentKeyStatusChangedEventArgs when the corresponding content key has expired.</summary>
		private const string ContentKeyExpired = "ContentKeyExpired";
		/// <summary>This value of parameter additionalMessage at ContentKeyStatusChangedEventArgs when the corresponding content key has been discarded because its UUID is no longer known.</summary>
		private const string UuidDiscarded = "UUID_Discarded";
		/// <summary>This value of parameter additionalMessage at ContentKeyStatusChangedEventArgs when the corresponding content key has been discarded because its address is no longer known.</summary>
		private const string AddressDiscarded = "Address_Discarded";
		/// <summary>Used as parameter additionalMessage at ContentKeyStatusChangedEventArgs when the corresponding content key is no longer valid according to the low-level module.</summary>
		private const string ContentKeyInvalidatedLowLevel = "ContentKeyInvalidatedLowLevel";

		/// <summary>The logger of this class.</summary>
		private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

		/// <summary>Reference to an object that handles low-level events and calls.</summary>
		private readonly LowLevelFrontEnd lowLevelFrontEnd;
		/// <summary>Reference to an object that handles UUID-IP interdependencies.</summary>
		private readonly UuidAddressInterdependencyController uuidAddressInterdependencyController;

		/// <summary>Lock object for contentKeyElementsBy Address and UUID dictionaries. Needed to avoid synchronization issues at multiple operations on these dictionaries.</summary>
		private readonly object contentKeyElementsDictionariesLock = new object();
		/// <summary>The content key elements ordered by their IP address.</summary>
		private readonly Dictionary<System.Net.IPAddress, ContentKeyElement> contentKeyElementsByAddress = new Dictionary<System.Net.IPAddress, ContentKeyElement>(25);
		/// <summary>The content key elements ordered by their UUID.</summary>
		private readonly Dictionary<string, ContentKeyElement> contentKeyElementsByUUID = new Dictionary<string, ContentKeyElement>(25);
		/// <summary>Queue for content key status changed event arguments, so that it can be processed async and there is no need to do it synchronized by the lock.</summary>
		private BlockingCollection<ContentKeyStatusChangedEventArgs> contentKeyEventQueue = new BlockingCollection<ContentKeyStatusChangedEventArgs>();

		/// <summary>Thread for processing the contentKeyEventQueue.</summary>
		private Thread contentKeyEventQueueProcThread;

		/// <summary>
		/// 	<c>True</c> when this instance is already disposed.
		/// </summary>
		private bool isDisposed;
		#endregion fields

		#region events

		/// <summary>Event raised when content key changed for one device.</summary>
		public event EventHandler<ContentKeyStatusChangedEventArgs> ContentKeyStatusChanged;

		#endregion events

		#region construction, destruction, finalization

		/// <summary>Creates a new content key controller instance.</summary>
		/// <param name="lowLevelFrontEnd">The low level front end used for event handling and for discarding IP addresses.</param>
		/// <param name="uuidAddressInterdependencyController">The controller instance that controls UUID-IP interdependencies.</param>
		public ContentKeyController(LowLevelFrontEnd lowLevelFrontEnd, UuidAddressInterdependencyController uuidAddressInterdependencyController)
		{
			// The queue thread is started before any handler is subscribed, so events posted by
			// elements created from the first low-level callback always have a consumer.
			StartContentKeyEventQueueProcThread();

			this.lowLevelFrontEnd = lowLevelFrontEnd;
			this.uuidAddressInterdependencyController = uuidAddressInterdependencyController;

			// Subscribe to events of low-level interface.
			this.lowLevelFrontEnd.NewContentKey += this.LowLevelFrontEnd_NewContentKeyHandler;
			// Handlers run on low-level threads; every one takes
			// contentKeyElementsDictionariesLock, so the two dictionaries only change as a pair
			// under that lock.
			this.lowLevelFrontEnd.ContentKeyInvalidated += LowLevelFrontEnd_ContentKeyInvalidated;
			this.lowLevelFrontEnd.StoppedOnFailure += this.LowLevelFrontEnd_StoppedOnFailure;
			// Subscribe to events of the UUID/address interdependency controller.
			this.uuidAddressInterdependencyController.InterdependencyChanged += this.IpUuidInterdependencyController_InterdependencyChanged;
		}

		/// <summary>Gets deep clones of the data of all stored content keys.</summary>
		/// <returns>A list holding UUID, address, content key and validity of every stored content key.</returns>
		public List<(string uuid, IPAddressEx address, byte[] contentKey, bool isContentKeyValid)> GetContentKeysDataDeepClone()
		{
			// An element lives in exactly one of the two dictionaries, so the result holds one
			// entry per stored key; the capacity is the sum of both counts.
			lock (this.contentKeyElementsDictionariesLock)
			{
				var contentKeysData = new List<(string uuid, IPAddressEx address, byte[] contentKey, bool isContentKeyValid)>(this.contentKeyElementsByUUID.Count + this.contentKeyElementsByAddress.Count);
				foreach (ContentKeyElement contentKeyElement in this.contentKeyElementsByUUID.Values)
				{
					// Each entry is copied under the element's own lock, so callers can keep or
					// change the returned arrays without touching the stored key.
					contentKeysData.Add(contentKeyElement.ContentKeyDataDeepClone);
				}
				foreach (ContentKeyElement contentKeyElement in this.contentKeyElementsByAddress.Values)
				{
					contentKeysData.Add(contentKeyElement.ContentKeyDataDeepClone);
				}
				return contentKeysData;
			}
		}

		/// <summary>
		/// 	Implements IDisposable.
		/// 	Do not make this method virtual.
		/// 	A derived class should not be able to override this method.
		/// </summary>
		public void Dispose()
		{
			// Take yourself off the Finalization queue (in case the object was disposed without GC being involved).
			Dispose(true);
			// No finalizer is declared here, so this call only matters for derived classes that
			// add one.
			GC.SuppressFinalize(this);
		}

		/// <summary>Disposes the used ressources.<para/>If "Dispose" was not called explicitly (disposing=false), managed objects are not disposed, as they're maintained by the .net gc.</summary>
		/// <param name="disposing"><c>True</c> when called from "Dispose".<para/><c>False</c> if called implicitly (i.e. from destructor).</param>
		protected virtual void Dispose(bool disposing)
		{
			// A second Dispose returns at once; without the check, CompleteAdding and the element
			// disposal would run again.
			if (this.isDisposed) // Don't do const anything if we have already been disposed.
				return;
			// Only the explicit path touches managed members; the flag is still set when disposing
			// is false.
			if (disposing)
			{
				// Get rid of managed resources that have a disposedable-interface
				//
				// Unsubscribe events.
				this.uuidAddressInterdependencyController.InterdependencyChanged -= this.IpUuidInterdependencyController_InterdependencyChanged;
				// Unsubscribing comes before CompleteAdding so that no new low-level event can
				// create an element that posts to a queue that no longer accepts items.
				this.lowLevelFrontEnd.NewContentKey -= this.LowLevelFrontEnd_NewContentKeyHandler;
				this.lowLevelFrontEnd.ContentKeyInvalidated -= this.LowLevelFrontEnd_ContentKeyInvalidated;
				this.lowLevelFrontEnd.StoppedOnFailure -= this.LowLevelFrontEnd_StoppedOnFailure;

				// Stop adding thread.
				this.contentKeyEventQueue.CompleteAdding();

				// Elements are disposed without Invalidate, so disposing the controller posts no
				// invalidation events for the stored keys.
				lock (this.contentKeyElementsDictionariesLock)
				{
					// Dispose all content keys.
					foreach (var contentKeyElement in this.contentKeyElementsByAddress.Values)
					{
						contentKeyElement.Dispose();
					}
					foreach (var contentKeyElement in this.contentKeyElementsByUUID.Values)
					{
						contentKeyElement.Dispose();
					}
					this.contentKeyElementsByAddress.Clear();
					this.contentKeyElementsByUUID.Clear();
				}
			}

			// Get rid of unmanaged resources that have no "Dispose"-function.
			// Dispose function is handles by .net gc.

			// The state is set as disposed after the execution of the dispose operation.
			this.isDisposed = true;
		}

		#endregion construction, destruction, finalization

		#region event handling and processing

		/// <summary>Handles changes in UUID-address interdependency.</summary>
		/// <param name="sender">Ignored.</param>
		/// <param name="e">The event arguments describing the interdependency change and including the new value.</param>
		private void IpUuidInterdependencyController_InterdependencyChanged(object sender, UuidAddressInterdependencyChangedEventArgs e)
		{
			// A pair with both UUID and Address null means a discard only; any other pair means a
			// new UUID-address binding whose displaced parts arrive in DiscardedUUID and
			// DiscardedAddress.
			lock (this.contentKeyElementsDictionariesLock) // Avoid synchronisation issues and exeptions.
			{
				// Check if any new pair was discarded.
				if (e.NewPair.UUID == null && e.NewPair.Address == null)
				{
					// Remove non-needed content keys.
					// discardedUUID is not null at this point.
					if (this.contentKeyElementsByUUID.TryGetValue(e.DiscardedUUID, out ContentKeyElement contentKeyElement))
					{
						// The UUID has been discarded, need to remove the content key.
						this.contentKeyElementsByUUID.Remove(e.DiscardedUUID);
						// Invalidate posts the event before Dispose stops the timer, so listeners
						// still learn that the key is gone.
						contentKeyElement.Invalidate(UuidDiscarded);
						// As it is removed from everywhere and will not be re-added, the IDisposable pattern should be used.
						contentKeyElement.Dispose();
					}
					// discardedAddress is not null at this point.
					if (this.contentKeyElementsByAddress.TryGetValue(e.DiscardedAddress, out contentKeyElement))
					{
						// The key is the element's own address copy, which equals DiscardedAddress
						// because the lookup found it under that key.
						this.contentKeyElementsByAddress.Remove(contentKeyElement.Address);
						contentKeyElement.Invalidate(AddressDiscarded);
						contentKeyElement.Dispose();
					}
				}
				else
				{
					// The new pair was added.
					// Check if the strings are not null first as string-tuples are value types and cannot be compared to null.
					if (!string.IsNullOrWhiteSpace(e.DiscardedUUID) && this.contentKeyElementsByUUID.TryGetValue(e.DiscardedUUID, out ContentKeyElement contentKeyElement))
					{
						// A UUID that now binds to another address drops its old key, which
						// belonged to the previous address.
						this.contentKeyElementsByUUID.Remove(e.DiscardedUUID);
						contentKeyElement.Invalidate(UuidDiscarded);
						contentKeyElement.Dispose();
					}
					// The key filed under the new UUID is only dropped when it came from the
					// address that has just been discarded.
					if (e.DiscardedAddress != null && this.contentKeyElementsByUUID.TryGetValue(e.NewPair.UUID, out contentKeyElement) && contentKeyElement.Address == e.DiscardedAddress)
					{
						this.contentKeyElementsByUUID.Remove(contentKeyElement.UUID);
						contentKeyElement.Invalidate(UuidDiscarded);
						contentKeyElement.Dispose();
						// Any key still filed under the new address is dropped as well, so the
						// re-filing step below never sees a stale address entry.
						if (this.contentKeyElementsByAddress.TryGetValue(e.NewPair.Address, out contentKeyElement))
						{
							this.contentKeyElementsByAddress.Remove(contentKeyElement.Address);
							contentKeyElement.Invalidate(AddressDiscarded);
							contentKeyElement.Dispose();
						}
					}
					// Re-order content key elements
					if (this.contentKeyElementsByAddress.TryGetValue(e.NewPair.Address, out contentKeyElement))
					{
						// The element moves from the address dictionary to the UUID dictionary
						// before its UUID is set; setting it posts SwitchedFromAddressToUUID. When a
						// key is already filed under the UUID, this element is dropped instead.
						this.contentKeyElementsByAddress.Remove(e.NewPair.Address);
						if (this.contentKeyElementsByUUID.ContainsKey(e.NewPair.UUID))
						{
							contentKeyElement.Invalidate(AddressDiscarded);
							contentKeyElement.Dispose();
						}
						else
						{
							this.contentKeyElementsByUUID.Add(e.NewPair.UUID, contentKeyElement);
							// The setter throws InvalidOperationException if the element already has a
							// UUID; address-filed elements are created with null, so this holds.
							contentKeyElement.UUID = e.NewPair.UUID;
						}
					}
				}
			}
		}

		/// <summary>Handles new content keys provided from the low-level device.<para/>Updates existing content key elements or creates new ones if necessary</summary>
		/// <param name="sender">Ignored.</param>
		/// <param name="e">The xmsl content key event arguments containing the content key.</param>
		private void LowLevelFrontEnd_NewContentKeyHandler(object sender, XMSLNewContentKeyEventArgs e)
		{
			// The address is wrapped once and used both for the UUID lookup and as the dictionary
			// key.
			IPAddressEx receivedAddress = new IPAddressEx(e.IPAddress);
			lock (this.contentKeyElementsDictionariesLock) // Avoid synchronisation issues and exections.
			{
				// Is a UUID associated with this address?
				if (this.uuidAddressInterdependencyController.TryGetUUID(receivedAddress, out string uuid))
				{
					// We know an UUID. Does a content key with this UUID exist?
					if (this.contentKeyElementsByUUID.TryGetValue(uuid, out ContentKeyElement contentKeyElement))
					{
						// Update the existing content key element.
						contentKeyElement.Update(e.ContentKey);
					}
					else
					{
						// Content key does not exist with this UUID.
						// Create a new content key element.
						this.contentKeyElementsByUUID.Add(uuid, new ContentKeyElement(uuid, receivedAddress, e.ContentKey, this.contentKeyEventQueue, this.ContentKeyElementAutoRemoveCallback));
					}
				}
				else
				{
					// No UUID known for this address.
					// Find a content key element for this address, it may be without
					// an UUID.
					if (this.contentKeyElementsByAddress.TryGetValue(receivedAddress, out ContentKeyElement contentKeyElement))
					{
						// Update the existing content key.
						contentKeyElement.Update(e.ContentKey);
					}
					else
					{
						// Content key does not exist with this address, create a new one.
						this.contentKeyElementsByAddress.Add(receivedAddress, new ContentKeyElement(null, receivedAddress, e.ContentKey, this.contentKeyEventQueue, this.ContentKeyElementAutoRemoveCallback));
					}
				}
			}
		}

		/// <summary>Handles the low-level contentKeyInvalidated-event.</summary>
		/// <param name="sender">Ignored.</param>
		/// <param name="e">The xmsl contentKeyInvalidated event arguments containing the address for which the content key is invalidated.</param>
		private void LowLevelFrontEnd_ContentKeyInvalidated(object sender, XMSLInvalidateContentKeyEventArgs e)
		{
			// The address dictionary lookup below uses e.IPAddress directly, while the UUID lookup
			// uses this wrapped copy.
			IPAddressEx receivedAddress = new IPAddressEx(e.IPAddress);
			lock (this.contentKeyElementsDictionariesLock) // Avoid synchronisation issues and exeptions.
			{
				// Despite its name, this flag stays true when nothing was found and becomes false
				// once an element has been removed.
				bool addressElementFound = true;
				// Is a UUID associated with this address?
				if (this.uuidAddressInterdependencyController.TryGetUUID(receivedAddress, out string uuid))
				{
					// We know a UUID.
					if (this.contentKeyElementsByUUID.TryGetValue(uuid, out ContentKeyElement contentKeyElement))
					{
						addressElementFound = false;
						this.contentKeyElementsByUUID.Remove(contentKeyElement.UUID);
						contentKeyElement.Invalidate(ContentKeyInvalidatedLowLevel);
						contentKeyElement.Dispose();
					}
				}
				else
				{
					// There is no UUID associated with this particular address.
					if (this.contentKeyElementsByAddress.TryGetValue(e.IPAddress, out ContentKeyElement contentKeyElement))
					{
						// Found a content key entry at that address.
						addressElementFound = false;
						// Removing by the element's stored address keeps the removal correct even
						// if it was matched through e.IPAddress.
						this.contentKeyElementsByAddress.Remove(contentKeyElement.Address);
						contentKeyElement.Invalidate(ContentKeyInvalidatedLowLevel);
						contentKeyElement.Dispose();
					}
				}

				// Invalidating an unknown key only logs; no event is posted and nothing is stored.
				if (addressElementFound)
				{
					// The current pair of UUID and address is unknown at the moment.
					IPAddressEx address = receivedAddress;
					string uuidToReport = string.IsNullOrWhiteSpace(uuid) ? "Unknown UUID" : uuid;
					string invalidatedMessage = $"Content key at \"{uuidToReport}\"({address}) was invalidated but we did not have any content key stored at this destination.";
					Log.Info(ContentKeyLogPrefix + " " + invalidatedMessage);
					// Each message is logged twice, once with ContentKeyLogPrefix for filtering
					// and once without.
					Log.Info(invalidatedMessage);
				}
			}
		}

		/// <summary>Handles the stoppedOnFailure-event raised by the low-level module.
		/// The content keys are no longer valid.</summary>
		/// <param name="sender">The ignored.</param>
		/// <param name="e">The event arguments containing the ReturnCode. Do nothing if it is no NOT_VALID!</param>
		private void LowLevelFrontEnd_StoppedOnFailure(object sender, XMSLModuleReturnCodeEventArgs e)
		{
			// Any other return code leaves every stored key untouched.
			if (e.ReturnCode == Solnerel.Types.LowLevelReturnCode.NOT_VALID)
			{
				lock (this.contentKeyElementsDictionariesLock) // Avoid synchronisation issues and exeptions.
				{
					string returnCodeString = e.ReturnCode.ToString();
					// Invalidate every content key.
					foreach (ContentKeyElement contentKeyElement in this.contentKeyElementsByUUID.Values)
					{
						// The return code name becomes the additional message of every
						// invalidation event.
						contentKeyElement.Invalidate(returnCodeString);
						contentKeyElement.Dispose();
					}
					foreach (ContentKeyElement contentKeyElement in this.contentKeyElementsByAddress.Values)
					{
						contentKeyElement.Invalidate(returnCodeString);
						contentKeyElement.Dispose();
					}

					// The dictionaries are cleared after the loops because removing entries while
					// enumerating Values would throw.
					this.contentKeyElementsByUUID.Clear();
					this.contentKeyElementsByAddress.Clear();
				}
			}
		}

		/// <summary>Callback (entry for content key event handler) from ContentKeyElement instances when the timeout for content key has occured.</summary>
		/// <param name="contentKeyElement">The dataEntry that calls the callback.</param>
		private void ContentKeyElementAutoRemoveCallback(ContentKeyElement contentKeyElement)
		{
			// Runs on a timer thread; the lock keeps it from racing with the low-level handlers
			// over the same element.
			lock (this.contentKeyElementsDictionariesLock) // Avoid synchronisation issues and exeptions.
			{
				// There may or may not be multiple entries wit hthis contentKeyElement.
				// Just remove everything.
				if (!string.IsNullOrWhiteSpace(contentKeyElement?.UUID))
					this.contentKeyElementsByUUID.Remove(contentKeyElement.UUID);

				// The null checks cover a null element only for the lookups; Invalidate below
				// would still be called on it.
				if (contentKeyElement?.Address != null)
					this.contentKeyElementsByAddress.Remove(contentKeyElement.Address);

				// Call the delegate.
				contentKeyElement.Invalidate(ContentKeyExpired);
				// Finish its work.
				contentKeyElement.Dispose();
			}
		}

		/// <summary>Starts the content key event queue proc thread.</summary>
		private void StartContentKeyEventQueueProcThread()
		{
			// One background thread delivers every ContentKeyStatusChanged event in posting order,
			// outside the dictionary lock, so subscribers cannot block or reenter the handlers
			// while they hold it.
			this.contentKeyEventQueueProcThread = new Thread(() =>
				{
					try
					{
						// GetConsumingEnumerable blocks until an item arrives and ends after
						// CompleteAdding once the queue is drained.
						foreach (var eventArgs in this.contentKeyEventQueue.GetConsumingEnumerable())
						{
							try
							{
								// The count is taken when the event is delivered, not when it was
								// posted, so it reflects the stored keys at delivery time.
								lock (contentKeyElementsDictionariesLock)
								{
									eventArgs.ContentKeyCount = this.contentKeyElementsByAddress.Count + this.contentKeyElementsByUUID.Count;
								}
								// A throwing subscriber is logged and does not stop delivery of
								// the following events.
								this.ContentKeyStatusChanged?.Invoke(this, eventArgs);
							}
							catch (Exception ex)
							{
								string exceptionWhileInvokingMessage = "An exception occured while handling an update of content key.";
								Log.Error(ContentKeyLogPrefix + " " + exceptionWhileInvokingMessage, ex);
								Log.Error(exceptionWhileInvokingMessage, ex);
							}
						}
					}
					catch (InvalidOperationException)
					{
						// The queue is no longer usable, stop processing.
					}
					catch (OperationCanceledException)
					{
						// Processing was cancelled, stop processing.
					}
					catch (Exception ex)
					{
						string unexpectedExceptionMessage = "An unexpected exception occured.";
						Log.Error(ContentKeyLogPrefix + " " + unexpectedExceptionMessage, ex);
						Log.Error(unexpectedExceptionMessage, ex);
					}
					finally
					{
						// Once the loop has ended, the queue is disposed and the field cleared
						// here; elements still holding the reference would then fail on Add.
						this.contentKeyEventQueue.Dispose();
						this.contentKeyEventQueue = null;
					}
				})
			{
				// IsBackground lets the process exit even while this thread is still waiting on
				// the queue.
				Name = "ContKey/ProcEvt",
				IsBackground = true
			};
			this.contentKeyEventQueueProcThread.Start();
		}
		#endregion event handling and processing

		#region fields
		/// <summary>
		/// Class for storing SolneRel content keys. Contains methods for handling of timeouts, IP address changes and conversions.
		/// </summary>
		private class ContentKeyElement : IDisposable
		{
			#region fields, properties
			/// <summary>The logger of this class.</summary>
			private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());
			/// <summary>Contains a timeout/time constraint for the content key. Must be updated before the timeouted content key is deleted and a new one arrived.</summary>
			private static TimeSpan contentKeyTimeoutInterval = TimeSpan.FromSeconds(10.5);
			/// <summary>A reference to the queue for tracking content key changed events.</summary>
			private readonly BlockingCollection<ContentKeyStatusChangedEventArgs> contentKeyEventQueue;
			/// <summary>
			/// Callback for removing the content key from the controller dictionaries when the timeoutTimer has occured.
			/// </summary>
			private readonly SelfRemoveTimedOutDelegate contentKeyTimedOutCallback;
			/// <summary>Address of the host which holds the key.</summary>
			private readonly IPAddressEx address;

			/// <summary>A timer that counts how long is left to update the content key, otherwise it is deleted.</summary>
			private Timer timeoutTimer;

			/// <summary>The content key.</summary>
			private byte[] contentKey;
			/// <summary>A property returning the deep cloned content key (targeted for stroing or forwarding it away).</summary>
			public (string uuid, IPAddressEx address, byte[] contentKey, bool isContentKeyValid) ContentKeyDataDeepClone
			{
				// The tuple holds copies of the address and key, so the caller shares no mutable
				// state with the element.
				get
				{
					lock (this.contentKeyElementLock)
					{
						return (this.uuid, new IPAddressEx(this.address), DeepCloneByteArray(this.contentKey), this.isValid);
					}
				}
			}
			/// <summary>An identifier of the content key remote endpoint, assigned after first content key arrives.</summary>
			private string uuid;
			/// <summary>Time stamp of the last update of the content key.</summary>
			private DateTime lastUpdateTime;
			/// <summary>An identifier of the content key remote endpoint, assigned after first content key arrived..</summary>
			public string UUID
			{
				get
				{
					lock (this.contentKeyElementLock)
					{
						return this.uuid;
					}
				}
				// A null or whitespace value is ignored silently; a second real UUID throws.
				set
				{
					if (!string.IsNullOrWhiteSpace(value))
					{
						lock (this.contentKeyElementLock)
						{
							if (string.IsNullOrWhiteSpace(this.uuid))
							{
								this.uuid = value;
								// Posting happens inside the element lock, so the event carries
								// the UUID that was just set.
								this.GenerateAndPostContentKeyStatusChangedEventArgsInternal(ContentKeyStatusChangedEventType.SwitchedFromAddressToUUID);
							}
							else
								throw new InvalidOperationException("UUID can only be set once");
						}
					}
				}
			}
			/// <summary>Address of the host which holds the key.</summary>
			public IPAddressEx Address
			{
				get
				{
					lock (this.contentKeyElementLock)
					{
						// Every read returns a new copy, so callers cannot change the stored
						// address.
						return new IPAddressEx(this.address);
					}
				}
			}
			/// <summary>
			/// 	<c>True</c> when this instance is already disposed.
			/// </summary>
			private bool isDisposed;
			/// <summary>Lock object to avoid synchronisation issues.</summary>
			private readonly object contentKeyElementLock = new object();

			/// <summary><c>True</c> while the content key is valid.</summary>
			private bool isValid = true;
			#endregion fields

			#region public methods

			/// <summary>Creates a new ContentKeyElement.</summary>
			/// <param name="uuid">The UUID at what the content key can be found.</param>
			/// <param name="address">The address of the device for that the content key is valid for.</param>
			/// <param name="contentKey">The content key of device.</param>
			/// <param name="contentKeyEventQueue">Reference to the collection in what event arguments will be posted.</param>
			/// <param name="contentKeyTimedOutCallback">Method of the parent class for removing this instance from all dictionaries..</param>
			public ContentKeyElement(string uuid, IPAddressEx address, byte[] contentKey, BlockingCollection<ContentKeyStatusChangedEventArgs> contentKeyEventQueue, SelfRemoveTimedOutDelegate contentKeyTimedOutCallback)
			{
				// The lock is taken in the constructor because UpdateInternal starts a timer whose
				// callback can run before construction returns.
				lock (this.contentKeyElementLock)
				{
					this.uuid = uuid;
					// The address is copied so later changes to the caller's instance do not reach
					// the element.
					this.address = new IPAddressEx(address);
					this.contentKeyTimedOutCallback = contentKeyTimedOutCallback;

					this.contentKeyEventQueue = contentKeyEventQueue;
					// Generate event args and bring the object to a valid state by first update.
					this.UpdateInternal(contentKey, true);
				}
			}

			/// <summary>Implements IDisposable.</summary>
			public void Dispose()
			{
				// Take yourself off the Finalization queue (in case the object was disposed without GC being involved).
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>Updates this instance with a new content key.</summary>
			/// <param name="contentKey">The new content key array.</param>
			public void Update(byte[] contentKey)
			{
				lock (this.contentKeyElementLock)
				{
					this.UpdateInternal(contentKey, false);
				}
			}

			/// <summary>Invalidates this instance.</summary>
			/// <param name="additionalMessage">An additional message.</param>
			public void Invalidate(string additionalMessage)
			{
				lock (this.contentKeyElementLock)
				{
					this.InvalidateInternal(additionalMessage);
				}
			}

			/// <summary>Disposes the used ressources.<para/>If "Dispose" was not called explicitly (disposing=false), managed objects are not disposed, as they're maintained by the .net gc.</summary>
			/// <param name="disposing"><c>True</c> when called from "Dispose".<para/><c>False</c> if called implicitly (i.e. from destructor).</param>
			protected virtual void Dispose(bool disposing)
			{
				// Calls after the first return at once; the timer is already disposed and set to
				// null.
				if (this.isDisposed) // Don't do const anything if we have already been disposed.
				{
					return;
				}

				if (disposing)
				{
					// Get rid of managed resources that have a disposedable-interface
					lock (this.contentKeyElementLock)
					{
						this.timeoutTimer?.Dispose();
						this.timeoutTimer = null;
					}
				}

				// Get rid of unmanaged resources that have no "Dispose"-function.
				// Dispose function is handles by .net gc.

				// The state is set as dieposed AFTER the execution of the dispose operation.
				this.isDisposed = true;
			}

			#endregion public methods

			#region private methods
			/// <summary>Does a deep clone of the byte array used for content keys.</summary>
			/// <param name="originalByteArray">The byte array to clone.</param>
			/// <returns>A clone of the original byte array.</returns>
			private static byte[] DeepCloneByteArray(byte[] originalByteArray)
			{
				// A null array throws here; every caller passes the low-level key or the stored
				// copy.
				var newByteArray = new byte[originalByteArray.Length];
				Array.Copy(originalByteArray, newByteArray, originalByteArray.Length);
				return newByteArray;
			}

			/// <summary>Handles the elapsed event of the timeoutTimer.</summary>
			/// <param name="sender">The Timer next to the KeyElement.</param>
			private void TimeoutTimerElapsedHandler(object sender)
			{
				// Runs on a thread pool thread once the interval has passed without an Update; the
				// controller removes, invalidates and disposes this element.
				this.contentKeyTimedOutCallback(this);
			}

			/// <summary>Internal update method for the shared code of the constructor and the Update "override".</summary>
			/// <param name="contentKey">The content key.</param>
			/// <param name="isFirstUpdate">True when it is the first update at instance creation.</param>
			private void UpdateInternal(byte[] contentKey, bool isFirstUpdate)
			{
				// Reset or start the timeout timer.
				if (this.timeoutTimer == null)
				{
					// A period of TimeSpan.Zero makes the timer fire once; each Update pushes the
					// deadline back by the full 10.5 s again.
					this.timeoutTimer = new Timer(this.TimeoutTimerElapsedHandler, null, contentKeyTimeoutInterval, TimeSpan.Zero);
				}
				else
				{
					// Just re-set the timer.
					this.timeoutTimer.Change(contentKeyTimeoutInterval, TimeSpan.Zero);
				}

				// An update after an invalidation makes the key valid again.
				this.isValid = true;

				// Store stuff.
				this.lastUpdateTime = DateTime.Now;
				// The key is copied, so the low-level buffer can be reused after the event.
				this.contentKey = DeepCloneByteArray(contentKey);

				// The event type depends on whether this is the first update and on whether a UUID
				// is set: first with or without UUID, or updated with or without UUID.
				this.GenerateAndPostContentKeyStatusChangedEventArgsInternal(isFirstUpdate ?
					(string.IsNullOrWhiteSpace(this.uuid) ? ContentKeyStatusChangedEventType.NewContentKeyWithoutUUID : ContentKeyStatusChangedEventType.NewContentKeyWithUUID)
					: (string.IsNullOrWhiteSpace(this.uuid) ? ContentKeyStatusChangedEventType.UpdatedContentKeyWithoutUUID : ContentKeyStatusChangedEventType.UpdatedContentKeyWithUUID));
			}

			/// <summary>Internal invalide method for the shared code of the "public" Invalidate method.(inside of lock)</summary>
			/// <param name="additionalMessage">An additional message.</param>
			private void InvalidateInternal(string additionalMessage)
			{
				// Remove the timer..
				this.timeoutTimer?.Dispose();
				// The timer is cleared before the flag changes, so no later elapse can fire for an
				// invalidated element.
				this.timeoutTimer = null;

#pragma warning disable SA1312 // Variable names must begin with lower-case letter
				// The event is sent only on the valid-to-invalid transition; a second Invalidate
				// posts nothing.
				var isNotATimeoutEvent = this.isValid;
#pragma warning restore SA1312 // Variable names must begin with lower-case letter
				this.isValid = false;

				if(isNotATimeoutEvent)
				{
					// Send event.
					this.GenerateAndPostContentKeyStatusChangedEventArgsInternal(string.IsNullOrWhiteSpace(this.uuid) ? ContentKeyStatusChangedEventType.InvalidatedContentKeyWithoutUUID : ContentKeyStatusChangedEventType.InvalidatedContentKeyWithUUID, additionalMessage);
				}
			}

			#endregion private methods

			#region events, event raising methods

			/// <summary>Generates (ContentKeyStatusChangedEventArgs) event arguments and adds them to the event queue.</summary>
			/// <param name="eventType">The event type.</param>
			/// <param name="additionalMessage">The additional message.</param>
			private void GenerateAndPostContentKeyStatusChangedEventArgsInternal(ContentKeyStatusChangedEventType eventType, string additionalMessage = null)
			{
				// Add throws InvalidOperationException after CompleteAdding and
				// ObjectDisposedException once the queue thread has disposed the queue.
				this.contentKeyEventQueue.Add(new ContentKeyStatusChangedEventArgs(
															this.uuid,
															this.address,
															DeepCloneByteArray(this.contentKey),
															this.isValid,
															this.lastUpdateTime,
															eventType,
															additionalMessage));
			}

			#endregion events, event raising methods
		}
		#endregion private methods

		/// <summary>Delegate for removing instances of ContentKeyElements from this dictionary when the timeoutTimer has occured.</summary>
		/// <param name="contentKeyElement">The instance of ContentKeyElement that has run into timeout.</param>
		private delegate void SelfRemoveTimedOutDelegate(ContentKeyElement contentKeyElement);
	}
}
