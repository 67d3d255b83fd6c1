/*
 * Keeps the latest content key seen for each remote peer, keyed by UUID when the current
 * address-to-UUID map names the peer's address and by address otherwise. Keys are dropped on
 * expiry, on low-level invalidation, on re-initialisation, or when the UUID/address pairing
 * changes. Low-level front-end events create, refresh or invalidate entries, while interdependency
 * events replace the lookup maps and move or discard entries. Each entry owns a one-shot 10.5
 * second timer that restarts on every refresh and, when it fires, calls back into the controller
 * to remove it. Entries post status events to a shared blocking queue that one background thread
 * drains into log lines. Wherever both are held, the controller lock is taken before an entry's
 * own lock.
 */
namespace Solnerel.Device
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;

    using Solnerel.Device.Interfaces;
    using Solnerel.Types;

    using AppAndDevice;
    using Utilities.Device;

    public class ContentKeyController : IDisposable
    {
        #region Public Fields

        public const string ContentKeyLogPrefix = "[ContentKey]";
        private const string ContentKeyExpired = "ContentKeyExpired";
        private const string UuidDiscarded = "UUID_Discarded";
        private const string AddressDiscarded = "Address_Discarded";
        private const string ContentKeyInvalidatedLowLevel = "ContentKeyInvalidatedLowLevel";
        private readonly LowLevelFrontEnd lowLevelFrontEnd;
        private readonly IUuidAddressInterdependencyController uuidAddressInterdependencyController;
        private Thread contentKeyEventQueueProcThread;
        private readonly object contentKeyElementsDictionariesLock = new object();
        /// <summary>
        /// Entries for peers whose address had no known UUID when their key arrived; these are
        /// created with a null UUID. Entries are inserted into only one of the two dictionaries,
        /// and a move removes from this one before adding to the UUID one.
        /// </summary>
        private readonly Dictionary<IPAddress, ContentKeyElement> contentKeyElementsByAddress = new Dictionary<IPAddress, ContentKeyElement>(25);
        private readonly Dictionary<string, ContentKeyElement> contentKeyElementsByUUID = new Dictionary<string, ContentKeyElement>(25);
        /// <summary>
        /// Last complete maps from the interdependency controller; the key handlers use
        /// latestUuidByAddress to decide which dictionary an address belongs in. Both are replaced
        /// together under the dictionaries lock.
        /// </summary>
        private Dictionary<string, IPAddressEx> latestAddressByUUID = new Dictionary<string, IPAddressEx>();
        private Dictionary<IPAddressEx, string> latestUuidByAddress = new Dictionary<IPAddressEx, string>();
        /// <summary>
        /// Receives status events from every entry; the background thread drains it, then disposes
        /// it and sets this field to null once adding has been completed.
        /// </summary>
        private BlockingCollection<ContentKeyStatusChangedEventArgs> contentKeyEventQueue = new BlockingCollection<ContentKeyStatusChangedEventArgs>();
        private bool isDisposed;
        #endregion

        #region Methods

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
        private delegate void SelfRemoveTimedOutDelegate(ContentKeyElement contentKeyElement);
        #endregion

        #region Constructors

        /// <summary>
        /// The consumer thread is started first; it only touches the queue, which the field
        /// initialiser has already created. The handlers subscribed here are removed again in
        /// Dispose(bool).
        /// </summary>
        public ContentKeyController(LowLevelFrontEnd lowLevelFrontEnd, IUuidAddressInterdependencyController uuidAddressInterdependencyController)
        {
            this.StartContentKeyEventQueueProcThread();
            this.lowLevelFrontEnd = lowLevelFrontEnd;
            this.uuidAddressInterdependencyController = uuidAddressInterdependencyController;

            this.lowLevelFrontEnd.NewContentKey += this.LowLevelFrontEnd_NewContentKeyHandler;
            this.lowLevelFrontEnd.ContentKeyInvalidated += this.LowLevelFrontEnd_ContentKeyInvalidated;
            this.lowLevelFrontEnd.StoppedOnFailure += this.LowLevelFrontEnd_StoppedOnFailure;
            this.uuidAddressInterdependencyController.Changed += this.IpUuidInterdependencyController_InterdependencyChanged;
            this.uuidAddressInterdependencyController.Updated += this.IpUuidInterdependencyController_InterdependencyUpdated;
        }
        #endregion

        #region Public methods and operators
        
        /// <summary>
        /// Snapshots every entry under the lock, UUID-keyed ones first and then address-keyed ones,
        /// whose UUID is null. Each tuple holds copies of the address and key bytes, so callers can
        /// keep or change the list without touching live entries.
        /// </summary>
        public List<(string UUID, IPAddressEx Address, byte[] ContentKey, bool isValid)> GetContentKeysDataDeepClone()
        {
            List<(string, IPAddressEx, byte[], bool)> contentKeyElementDataList;

            lock (this.contentKeyElementsDictionariesLock)
            {
                contentKeyElementDataList = new List<(string, IPAddressEx, byte[], bool)>(this.contentKeyElementsByUUID.Count + this.contentKeyElementsByAddress.Count);

                foreach (ContentKeyElement contentKeyElementByUUID in this.contentKeyElementsByUUID.Values)
                {
                    contentKeyElementDataList.Add(contentKeyElementByUUID.ContentKeyDataDeepClone);
                }

                foreach (ContentKeyElement contentKeyElementByAddress in this.contentKeyElementsByAddress.Values)
                {
                    contentKeyElementDataList.Add(contentKeyElementByAddress.ContentKeyDataDeepClone);
                }
            }

            return contentKeyElementDataList;
        }
        #endregion

        #region IDisposable Implementation
        #region Public Methods and Operators
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Unsubscribes first so no new entries arrive, then completes the queue so the consumer
        /// thread ends after draining what is already queued. Entries are disposed without being
        /// invalidated, so their timers stop and no removal events are posted for them.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Dispose managed state (managed objects).
                this.uuidAddressInterdependencyController.Changed -= this.IpUuidInterdependencyController_InterdependencyChanged;
                this.uuidAddressInterdependencyController.Updated -= this.IpUuidInterdependencyController_InterdependencyUpdated;
                this.lowLevelFrontEnd.NewContentKey -= this.LowLevelFrontEnd_NewContentKeyHandler;
                this.lowLevelFrontEnd.ContentKeyInvalidated -= this.LowLevelFrontEnd_ContentKeyInvalidated;
                this.lowLevelFrontEnd.StoppedOnFailure -= this.LowLevelFrontEnd_StoppedOnFailure;
                this.contentKeyEventQueue.CompleteAdding();
                
                lock (this.contentKeyElementsDictionariesLock)
                {
                    foreach (ContentKeyElement contentKeyElementByAddress in this.contentKeyElementsByAddress.Values)
                    {
                        contentKeyElementByAddress.Dispose();
                    }

                    foreach (ContentKeyElement contentKeyElementByUUID in this.contentKeyElementsByUUID.Values)
                    {
                        contentKeyElementByUUID.Dispose();
                    }

                    this.contentKeyElementsByAddress.Clear();
                    this.contentKeyElementsByUUID.Clear();
                }
            }

            this.isDisposed = true;
        }
        #endregion
        #endregion
        #region IpUuidInterdependencyController Event Handlers

        /// <summary>
        /// Applies one pairing change to the stored entries under the dictionaries lock; events
        /// that do not carry an interdependency status are ignored.
        /// </summary>
        private void IpUuidInterdependencyController_InterdependencyChanged(object sender, EventArgs e)
        {
            if (e is EventArgs<UuidAddressInterdependencyStatus> statusEvent)
            {
                lock (this.contentKeyElementsDictionariesLock)
                {
                    // Both fields null means the old pairing was dropped: the entry under the old
                    // UUID is discarded, and its address then selects the address-keyed entry to
                    // discard as well.
                    if (statusEvent.Value.NewPair.UUID == null && statusEvent.Value.NewPair.Address == null)
                    {
                        if (this.contentKeyElementsByUUID.TryGetValue(statusEvent.Value.OldPair.UUID, out ContentKeyElement foundByUUID))
                        {
                            this.contentKeyElementsByUUID.Remove(foundByUUID.UUID);
                            foundByUUID.Invalidate(UuidDiscarded);
                            foundByUUID.Dispose();
                        }

                        if (foundByUUID?.Address != null &&
                            this.contentKeyElementsByAddress.TryGetValue(foundByUUID.Address, out ContentKeyElement foundByAddress))
                        {
                            this.contentKeyElementsByAddress.Remove(statusEvent.Value.OldPair.Address);
                            foundByAddress.Invalidate(AddressDiscarded);
                            foundByAddress.Dispose();
                        }
                    }
                    else
                    {
                        // Any other change first discards the entry stored under the old UUID,
                        // unless the old UUID is blank.
                        if (!string.IsNullOrWhiteSpace(statusEvent.Value.OldPair.UUID) &&
                            this.contentKeyElementsByUUID.TryGetValue(statusEvent.Value.OldPair.UUID, out ContentKeyElement foundOldUuidByUUID))
                        {
                            this.contentKeyElementsByUUID.Remove(statusEvent.Value.OldPair.UUID);
                            foundOldUuidByUUID.Invalidate(UuidDiscarded);
                            foundOldUuidByUUID.Dispose();
                        }

                        // Example: UUID U moves from address A to address B. The entry under U
                        // still holds A, so it is discarded, and any entry keyed by B is discarded
                        // with it, leaving the block below nothing to adopt for B.
                        if (statusEvent.Value.OldPair.Address != null &&
                            this.contentKeyElementsByUUID.TryGetValue(statusEvent.Value.NewPair.UUID, out ContentKeyElement foundNewUuidByUUID) &&
                            foundNewUuidByUUID.Address == statusEvent.Value.OldPair.Address)
                        {
                            this.contentKeyElementsByUUID.Remove(foundNewUuidByUUID.UUID);
                            foundNewUuidByUUID.Invalidate(UuidDiscarded);
                            foundNewUuidByUUID.Dispose();

                            if (this.contentKeyElementsByAddress.TryGetValue(statusEvent.Value.NewPair.Address, out ContentKeyElement foundNewAddressByAddress))
                            {
                                this.contentKeyElementsByAddress.Remove(foundNewAddressByAddress.Address);
                                foundNewAddressByAddress.Invalidate(AddressDiscarded);
                                foundNewAddressByAddress.Dispose();
                            }
                        }

                        // An address-keyed element for the new address is moved under the new
                        // UUID, or dropped when an element is already stored under that UUID.
                        // Setting UUID queues SwitchedFromAddressToUUID. The set-once check
                        // passes because address-keyed elements are created with a null UUID.
                        if (this.contentKeyElementsByAddress.TryGetValue(statusEvent.Value.NewPair.Address, out ContentKeyElement foundByUuidAddress))
                        {
                            this.contentKeyElementsByAddress.Remove(statusEvent.Value.NewPair.Address);
                            if (this.contentKeyElementsByUUID.ContainsKey(statusEvent.Value.NewPair.UUID))
                            {
                                foundByUuidAddress.Invalidate(AddressDiscarded);
                                foundByUuidAddress.Dispose();
                            }
                            else
                            {
                                this.contentKeyElementsByUUID.Add(statusEvent.Value.NewPair.UUID, foundByUuidAddress);
                                foundByUuidAddress.UUID = statusEvent.Value.NewPair.UUID;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps in both maps carried by the event inside the lock, so the key handlers never see
        /// one map replaced without the other.
        /// </summary>
        private void IpUuidInterdependencyController_InterdependencyUpdated(object sender, EventArgs e)
        {
            if (e is EventArgs<UuidAddressInterdependencyCompleteStatus> statusEvent)
            {
                lock (this.contentKeyElementsDictionariesLock)
                {
                    this.latestAddressByUUID = statusEvent.Value.AddressByUUID;
                    this.latestUuidByAddress = statusEvent.Value.UuidByAddress;
                }
            }
        }
        #endregion

        #region LowLevelFrontEnd EventHandlers

        /// <summary>
        /// A refresh restarts the entry's timer and posts an Updated event; an unknown peer gets a
        /// new entry, which starts its timer and posts an Added event. Example: with A mapped to U
        /// the key is stored under U, and without a mapping it is stored under A with a null UUID.
        /// </summary>
        private void LowLevelFrontEnd_NewContentKeyHandler(object sender, XMSLNewContentKeyEventArgs e)
        {
            IPAddressEx address = new IPAddressEx(e.IPAddress);

            lock (this.contentKeyElementsDictionariesLock)
            {
                if (this.latestUuidByAddress.TryGetValue(address, out string uuid))
                {
                    if (this.contentKeyElementsByUUID.TryGetValue(uuid, out ContentKeyElement foundByUUID))
                    {
                        foundByUUID.Update(e.ContentKey);
                    }
                    else
                    {
                        this.contentKeyElementsByUUID.Add(uuid, new ContentKeyElement(uuid, address, e.ContentKey, this.contentKeyEventQueue, this.ContentKeyElementAutoRemoveCallback));
                    }
                }
                else
                {
                    if (this.contentKeyElementsByAddress.TryGetValue(address, out ContentKeyElement foundByAddress))
                    {
                        foundByAddress.Update(e.ContentKey);
                    }
                    else
                    {
                        this.contentKeyElementsByAddress.Add(address, new ContentKeyElement(null, address, e.ContentKey, this.contentKeyEventQueue, this.ContentKeyElementAutoRemoveCallback));
                    }
                }
            }
        }

        private void LowLevelFrontEnd_ContentKeyInvalidated(object sender, XMSLInvalidateContentKeyEventArgs e)
        {
            IPAddressEx address = new IPAddressEx(e.IPAddress);

            lock (this.contentKeyElementsDictionariesLock)
            {
                // Set to false as soon as an entry is removed; if it is still true at the end, the
                // "nothing stored" message is logged.
                bool foundSomething = true;

                // invalidate by Uuid when we found address in dictionary
                if (this.latestUuidByAddress.TryGetValue(address, out string uuid))
                {
                    // When the address maps to a UUID, only the UUID dictionary is searched, and
                    // an address-keyed entry for the same address is left in place.
                    if (this.contentKeyElementsByUUID.TryGetValue(uuid, out ContentKeyElement foundElementByUuid))
                    {
                        foundSomething = false;
                        this.contentKeyElementsByUUID.Remove(foundElementByUuid.UUID);
                        foundElementByUuid.Invalidate(ContentKeyInvalidatedLowLevel);
                        foundElementByUuid.Dispose();
                    }
                }
                else
                {
                    // try invalidate by address regardless of the value in dictionary
                    if (this.contentKeyElementsByAddress.TryGetValue(e.IPAddress, out ContentKeyElement foundElementByAddress))
                    {
                        foundSomething = false;
                        this.contentKeyElementsByAddress.Remove(foundElementByAddress.Address);
                        foundElementByAddress.Invalidate(ContentKeyInvalidatedLowLevel);
                        foundElementByAddress.Dispose();
                    }
                }

                if (foundSomething)
                {
                    // uuid is null here when the address had no mapping, hence the placeholder
                    // text.
                    var unknownUUID = string.IsNullOrWhiteSpace(uuid) ? "Unknown UUID" : uuid;
                    string notIdentifiedMessage = $"Content key at \"{unknownUUID}\"({address}) was invalidated but we did not have any content key stored at this destination.";
                    Log.Info($"{ContentKeyLogPrefix} {notIdentifiedMessage}");
                    Log.Info(notIdentifiedMessage);
                }
            }
        }

        /// <summary>
        /// Only SYS_REINIT wipes the store: every entry in both dictionaries is invalidated with
        /// the return code's name as the reason and disposed, then both dictionaries are cleared.
        /// Other return codes leave entries to their timers.
        /// </summary>
        private void LowLevelFrontEnd_StoppedOnFailure(object sender, XMSLModuleReturnCodeEventArgs e)
        {
            if (e.ReturnCode == LowLevelReturnCode.SYS_REINIT)
            {
                lock (this.contentKeyElementsDictionariesLock)
                {
                    string returnCodeString = e.ReturnCode.ToString();
                    foreach (ContentKeyElement contentKeyElement in this.contentKeyElementsByUUID.Values)
                    {
                        contentKeyElement.Invalidate(returnCodeString);
                        contentKeyElement.Dispose();
                    }

                    foreach (ContentKeyElement contentKeyElement in this.contentKeyElementsByAddress.Values)
                    {
                        contentKeyElement.Invalidate(returnCodeString);
                        contentKeyElement.Dispose();
                    }

                    this.contentKeyElementsByUUID.Clear();
                    this.contentKeyElementsByAddress.Clear();
                }
            }
        }
        #endregion

        #region ContentKeyElement

        /// <summary>
        /// Runs on a thread-pool thread when an entry's timer fires, and removes the entry by its
        /// current UUID and address. Invalidate posts a removal only while the entry is still
        /// valid, so an entry already invalidated by another path gets no second event.
        /// </summary>
        private void ContentKeyElementAutoRemoveCallback(ContentKeyElement contentKeyElement)
        {
            lock (this.contentKeyElementsDictionariesLock)
            {
                if (!string.IsNullOrWhiteSpace(contentKeyElement?.UUID))
                {
                    this.contentKeyElementsByUUID.Remove(contentKeyElement.UUID);
                }

                if (contentKeyElement?.Address != null)
                {
                    this.contentKeyElementsByAddress.Remove(contentKeyElement.Address);
                }

                contentKeyElement.Invalidate(ContentKeyExpired);
                contentKeyElement.Dispose();
            }
        }
        #endregion

        #region Event proc

        private void StartContentKeyEventQueueProcThread()
        {
            this.contentKeyEventQueueProcThread = new Thread(() =>
            {
                try
                {
                    foreach (ContentKeyStatusChangedEventArgs contentKeyStatusChangedEventArgs in this.contentKeyEventQueue.GetConsumingEnumerable())
                    {
                        try
                        {
                            lock (this.contentKeyElementsDictionariesLock)
                            {
                                // The count is read when the event is consumed, not when it was
                                // posted, so each log line reports the store size at logging time.
                                contentKeyStatusChangedEventArgs.ContentKeyCount = this.contentKeyElementsByAddress.Count + this.contentKeyElementsByUUID.Count;
                            }

                            this.LogContentKeyStatusChanges(contentKeyStatusChangedEventArgs);
                        }
                        catch (Exception e)
                        {
                            string message = "An exception occured while handling an update of content key.";
                            Log.Error($"{ContentKeyLogPrefix} {message}", e);
                            Log.Error(message, e);
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    // This is the expected, perfectly valid reason for loop termination.
                }
                catch (OperationCanceledException)
                {
                    // This is the expected, perfectly valid reason for loop termination.
                }
                catch (Exception e)
                {
                    string message = "An unexpected exception occured.";
                    Log.Error($"{ContentKeyLogPrefix} {message}", e);
                    Log.Error(message, e);
                }
                finally
                {
                    this.contentKeyEventQueue.Dispose();
                    this.contentKeyEventQueue = null;
                }
            })
            { Name = "ContKey/ProcEvt", IsBackground = true };
            this.contentKeyEventQueueProcThread.Start();
        }

        private void LogContentKeyStatusChanges(ContentKeyStatusChangedEventArgs e)
        {
            string address = e.Address.ToString();
            string uuid = string.IsNullOrWhiteSpace(e.UUID) ? "Unknown UUID" : e.UUID;
            // Example: 1 gives "1 content key", 2 gives "2 content keys", and 0 also gets the
            // singular "key".
            string contentKeyCount = $"Content key controller holds {e.ContentKeyCount} content {(e.ContentKeyCount > 1 ? "keys" : "key")}.";

            switch (e.EventType)
            {
                case ContentKeyStatusChangedEventType.AddedByUUID:
                case ContentKeyStatusChangedEventType.AddedByAddress:
                case ContentKeyStatusChangedEventType.UpdatedByUUID:
                case ContentKeyStatusChangedEventType.UpdatedByAddress:
                {
                    // Additions are logged at Info twice, once with the prefix and once without,
                    // while refreshes go only to Debug with the prefix.
                    bool added = e.EventType == ContentKeyStatusChangedEventType.AddedByUUID ||
                                 e.EventType == ContentKeyStatusChangedEventType.AddedByAddress;
                    string message = $"Content key from \"{uuid}\"({address}) has been " +
                                     $"{(added ? "added" : "updated")} " +
                                     $"with a content key of {e.ContentKey?.Length ?? 0} B. " +
                                     contentKeyCount;

                    if (added)
                    {
                        Log.Info($"{ContentKeyLogPrefix} {message}");
                        Log.Info(message);
                    }
                    else
                    {
                        Log.Debug($"{ContentKeyLogPrefix} {message}");
                    }

                    break;
                }

                case ContentKeyStatusChangedEventType.RemovedByUUID:
                case ContentKeyStatusChangedEventType.RemovedByAddress:
                {
                    // The reason is the string passed to Invalidate, such as ContentKeyExpired or
                    // the return code name; a blank reason adds nothing.
                    string additionalMessage = string.IsNullOrWhiteSpace(e.AdditionalMessage) ? string.Empty : $"The reason is: {e.AdditionalMessage}. ";

                    string message = $"Content key from \"{uuid}\"({address}) was invalidated. " +
                                     additionalMessage +
                                     $"Last update time was: {e.LastUpdateTime}. " +
                                     contentKeyCount;

                    Log.Info($"{ContentKeyLogPrefix} {message}");
                    Log.Info(message);
                    break;
                }

                // Posted when an address-keyed entry is adopted under a UUID by the pairing
                // handler.
                case ContentKeyStatusChangedEventType.SwitchedFromAddressToUUID:
                {
                    string message = $"Content key from {address} is now associated to {uuid}. " +
                                     contentKeyCount;

                    Log.Info($"{ContentKeyLogPrefix} {message}");
                    Log.Info(message);
                    break;
                }

                default:
                {
                    string message = $"An unknown situation occured: {e}.";

                    Log.Warn($"{ContentKeyLogPrefix} {message}");
                    Log.Warn(message);
                    break;
                }
            }
        }

        /// <summary>
        /// One stored key for one peer, with its own lock guarding every mutable field. It copies
        /// the key bytes on every update and read, and each state change posts a snapshot event to
        /// the controller's queue while that lock is held.
        /// </summary>
        private class ContentKeyElement : IDisposable
        {
            #region Private Fields

            private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());
            private readonly BlockingCollection<ContentKeyStatusChangedEventArgs> contentKeyEventQueue;
            private readonly SelfRemoveTimedOutDelegate contentKeyTimedOutCallback;
            private readonly IPAddressEx address;
            private Timer timeoutTimer;

            private string uuid;
            private bool isValid = true;
            private byte[] contentKey;
            private DateTime lastUpdateTime;

            private readonly object contentKeyElementLock = new object();
            private bool isDisposed;
            /// <summary>
            /// Shared by all entries: an entry expires 10.5 seconds after its creation or its
            /// latest update.
            /// </summary>
            private static TimeSpan contentKeyTimeoutInterval = TimeSpan.FromSeconds(10.5);
            #endregion

            #region Constructors

            /// <summary>
            /// Copies the address and posts AddedByUUID or AddedByAddress depending on whether uuid
            /// is blank. contentKey must not be null, because copying it reads its length.
            /// </summary>
            public ContentKeyElement(
                string uuid,
                IPAddressEx address,
                byte[] contentKey,
                BlockingCollection<ContentKeyStatusChangedEventArgs> contentKeyEventQueue,
                SelfRemoveTimedOutDelegate contentKeyTimedOutCallback)
            {
                lock (this.contentKeyElementLock)
                {
                    this.uuid = uuid;
                    this.address = new IPAddressEx(address);
                    this.contentKeyTimedOutCallback = contentKeyTimedOutCallback;
                    this.contentKeyEventQueue = contentKeyEventQueue;
                    this.UpdateInternal(contentKey, true);
                }
            }
            #endregion
            public (string UUID, IPAddressEx Address, byte[] ContentKey, bool isValid) ContentKeyDataDeepClone
            {
                get
                {
                    lock (this.contentKeyElementLock)
                    {
                        return (this.uuid,
                                new IPAddressEx(this.address),
                                DeepCloneByteArray(this.contentKey),
                                this.isValid);
                    }

                }
            }

            public string UUID
            {
                get
                {
                    lock (this.contentKeyElementLock)
                    {
                        return this.uuid;
                    }
                }

                // Blank values are ignored without error. A blank UUID can be set only once, and a
                // second non-blank value throws InvalidOperationException. Setting it posts
                // SwitchedFromAddressToUUID, and later events from this entry use the ByUUID
                // types.
                set
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        lock (this.contentKeyElementLock)
                        {
                            if (string.IsNullOrWhiteSpace(this.uuid))
                            {
                                this.uuid = value;
                                this.GenerateAndPostContentKeyStatusChangedEventArgsInternal(ContentKeyStatusChangedEventType.SwitchedFromAddressToUUID);
                            }
                            else
                            {
                                throw new InvalidOperationException("UUID can only be set once");
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns a copy, so callers cannot change the stored address.
            /// </summary>
            public IPAddressEx Address
            {
                get
                {
                    lock (this.contentKeyElementLock)
                    {
                        return new IPAddressEx(this.address);
                    }
                }
            }

            #region Public Methods and Operators

            public void Update(byte[] contentKey)
            {
                lock (this.contentKeyElementLock)
                {
                    this.UpdateInternal(contentKey);
                }
            }

            public void Invalidate(string additionalMessage)
            {
                lock (this.contentKeyElementLock)
                {
                    this.InvalidateInternal(additionalMessage);
                }
            }
            #endregion

            #region IDisposable Implementation

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
            #endregion
            #region Methods

            /// <summary>
            /// Stops the timer without invalidating, so disposal alone posts no event.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (this.isDisposed)
                {
                    return;
                }

                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    lock (this.contentKeyElementLock)
                    {
                        this.timeoutTimer?.Dispose();
                        this.timeoutTimer = null;
                    }
                }

                this.isDisposed = true;
            }

            private static byte[] DeepCloneByteArray(byte[] originalByteArray)
            {
                byte[] newByteArray = new byte[originalByteArray.Length];
                Array.Copy(originalByteArray, newByteArray, originalByteArray.Length);
                return newByteArray;
            }

            /// <summary>
            /// Runs on the timer's thread without taking this entry's lock; the controller callback
            /// takes the controller lock first and then this lock through Invalidate.
            /// </summary>
            private void TimeoutTimerElapsedHandler(object sender)
            {
                this.contentKeyTimedOutCallback(this);
            }

            private void UpdateInternal(byte[] contentKey, bool isFirstUpdate = false)
            {
                // A period of TimeSpan.Zero makes the timer fire once. Change on an existing timer
                // restarts the countdown, so every update pushes expiry to 10.5 seconds after now.
                if (this.timeoutTimer == null)
                {
                    this.timeoutTimer = new Timer(this.TimeoutTimerElapsedHandler, null, contentKeyTimeoutInterval, TimeSpan.Zero);
                }
                else
                {
                    this.timeoutTimer.Change(contentKeyTimeoutInterval, TimeSpan.Zero);
                }

                this.isValid = true;
                this.lastUpdateTime = DateTime.Now;
                this.contentKey = DeepCloneByteArray(contentKey);

                // Example: an entry created with a null UUID posts AddedByAddress, and once a UUID
                // has been set, each refresh posts UpdatedByUUID.
                this.GenerateAndPostContentKeyStatusChangedEventArgsInternal(
                    isFirstUpdate
                        ? (string.IsNullOrWhiteSpace(this.uuid)
                            ? ContentKeyStatusChangedEventType.AddedByAddress
                            : ContentKeyStatusChangedEventType.AddedByUUID)
                        : (string.IsNullOrWhiteSpace(this.uuid)
                            ? ContentKeyStatusChangedEventType.UpdatedByAddress
                            : ContentKeyStatusChangedEventType.UpdatedByUUID));
            }

            private void InvalidateInternal(string additionalMessage)
            {
                // Disposes the timer so no new expiry is scheduled. Only the first invalidation
                // posts a Removed event; later calls find isValid already false.
                this.timeoutTimer?.Dispose();
                this.timeoutTimer = null;

                bool wasValid = this.isValid;
                this.isValid = false;

                if (wasValid)
                {
                    this.GenerateAndPostContentKeyStatusChangedEventArgsInternal(
                        string.IsNullOrWhiteSpace(this.uuid)
                            ? ContentKeyStatusChangedEventType.RemovedByAddress
                            : ContentKeyStatusChangedEventType.RemovedByUUID,
                        additionalMessage);
                }
            }

            private void GenerateAndPostContentKeyStatusChangedEventArgsInternal(
                ContentKeyStatusChangedEventType eventType,
                string additionalMessage = null)
            {
                // Runs with the entry lock held, so the snapshot fields match one another. The key
                // bytes are copied again so that the event does not share the entry's array.
                this.contentKeyEventQueue.Add(
                    new ContentKeyStatusChangedEventArgs(
                        this.uuid,
                        this.address,
                        DeepCloneByteArray(this.contentKey),
                        this.isValid,
                        this.lastUpdateTime,
                        eventType,
                        additionalMessage));
            }
            #endregion
        }
        #endregion
    }
}
