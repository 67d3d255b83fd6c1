/*
 * Keeps one RxInformation object current from events raised elsewhere and publishes copies of it
 * to observers. Each public handler, and the language and keyboard layout events subscribed in the
 * constructor, puts its payload in the queue given to the base class, tagged with an
 * RxInformationPriority. ProcessConsumption later takes each entry, picks an update method by the
 * payload's runtime type, changes BaseObject, and then usually signals a deep clone. The queue
 * length is written to a WriterAccess entry at both enqueue and consume time. The static
 * subscriptions made in the constructor are removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using Solnerel.WebServiceHost.Utils.Types;
using Solnerel.Xsml.Types;
using KVMClient;
using KVMClient.Device.Types;
using KVMClient.XSDSchemaModel_XSD2Code;
using Nito.AsyncEx;
using Utilities.Device;
using WriterAccess = Utilities.Device.WriterAccess;

namespace Solnerel.Rx
{
    public sealed class RxInformationController : ControllerBase<RxInformation, RxInformationPriority, object>, IRxInformationController
    {
        /// <summary>
        /// Sentinel payload that ProcessConsumption matches by string value; it produces one
        /// initial signal of the empty RxInformation.
        /// </summary>
        private const string FirstEvent = "First event for observers";

        public RxInformationController()
            : base (new BasicImplementationQueue<RxInformationPriority, object>()) // queue order is important
        {
            BaseObject = new RxInformation();
            // Queued before the static event subscriptions below, so nothing else can be queued
            // ahead of it from those events.
            EnqueueItem(FirstEvent, RxInformationPriority.FIRST_EVENT);

            // Static events keep a reference to this instance until Dispose removes these
            // handlers.
            LanguageHelper.LanguageChanged += OnLanguageChanged;
            KeyboardLayoutHelper.KeyboardLayoutChanged += OnKeyboardLayoutChanged;
        }

        protected override string ControllerTag
        {
            // Prefix for log lines, as in the warning for unknown payloads.
            get => "[RxInfo]";
        }

        public void NetworkScanProgressChangedHandler(object s, EventArgs<UnitIPProgressInfo> e)
        {
            EnqueueItem(e.Value, RxInformationPriority.NETWORKSCAN);
        }

        public void TransmittersDetectedHandler(object s, EventArgs<HashSet<string>> e)
        {
            EnqueueItem(e.Value, RxInformationPriority.DETECTED_TRANSMITTERS);
        }

        public void TransmittersCollectionChangedHandler(object s, EventArgs e)
        {
            // Event args of any other type are dropped here and never reach the queue.
            if (e is NotifyCollectionChangedEventArgs collectionChangedArgs)
                EnqueueItem(collectionChangedArgs, RxInformationPriority.DETECTED_TRANMITTERS_COLLECTION);
        }

        public void ConnectionChangedHandler(object s, EventArgs e)
        {
            // Requires e to be EventArgs<ConnectionStateData>; with any other type the as-cast
            // gives null and reading Value throws.
            EnqueueItem((e as EventArgs<ConnectionStateData>).Value, RxInformationPriority.CONNECTED);
        }

        public void UsbDeviceInfoChangedHandler(object s, EventArgs e)
        {
            // Only the UsbDevices list is queued, and ProcessConsumption recognises it as
            // List<USBDeviceInfo>.
            EnqueueItem((e as EventArgs<UsbXmslInformation>).Value.UsbDevices, RxInformationPriority.USBDEVICE);
        }

        public void AggregationsChangedHandler(object s, EventArgs e)
        {
            EnqueueItem((e as EventArgs<List<AggregationConfigDetails>>).Value, RxInformationPriority.AGGREGATION);
        }

        public void AuthenticationChangedHandler(object s, EventArgs e)
        {
            EnqueueItem((e as EventArgs<CredentialsExt>).Value, RxInformationPriority.AUTHENTICATION);
        }

        public void ListStoreItemChangedHandler(object s, EventArgs e)
        {
            // Goes straight to Queue, so the queue count entry is not updated at this point.
            Queue.EnqueueItem(e as ListStoreItemChangedEventArgs, RxInformationPriority.LIST_ITEM_UPDATE);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                LanguageHelper.LanguageChanged -= OnLanguageChanged;
                KeyboardLayoutHelper.KeyboardLayoutChanged -= OnKeyboardLayoutChanged;
            }
        }

        /// <summary>
        /// Runs once per dequeued entry; the switch uses the payload's runtime type, so each
        /// payload type must appear in only one case.
        /// </summary>
        protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
        {
            // trace for the queue to detect leaks ! should be kept at all time, constant memory consumption !
            WriterAccess.Instance.AddOrUpdate("Controller.RxInformationController.QueueCount", Queue.Count);

            // Only the list store case and the default case turn signalling off.
            bool signalChanges = true;

            switch (entry.Value)
            {
                case FirstEvent:
                    // first event for observers, we cannot do anything at this time as some necessary attribute may not bet set yet (credentials, connection id ...)
                    break;

                case UnitIPProgressInfo networkScanInformation:
                    ProcessUpdateNetworkScanInformationOfRxInformation(networkScanInformation);
                    break;

                case List<USBDeviceInfo> usbDevices:
                    ProcessUpdateUsbDeviceOfRxInformation(usbDevices);
                    break;

                case CredentialsExt rxAuthentification:
                    // A null, empty or whitespace-only user name counts as logged out.
                    ProcessUpdateIsUserLoggedIn(!string.IsNullOrWhiteSpace(rxAuthentification.UserName));
                    break;

                case HashSet<string> detectedTransmitters:
                    ProcessUpdateDetectedTransmitters(detectedTransmitters);
                    break;

                case NotifyCollectionChangedEventArgs collectionChanged:
                    ProcessUpdateAuthorizedTransmitters(collectionChanged);
                    break;

                case KeyboardLayoutDetails keyboardLayout:
                    ProcessUpdateKeyboardLayoutInfo(keyboardLayout);
                    break;

                case LocaleDetails locale:
                    ProcessUpdateOsdLanguageInfo(locale);
                    break;

                case List<AggregationConfigDetails> aggregationsInfo:
                    // The list contents are not stored; bumping the mark is what makes the
                    // snapshot differ so observers get a signal.
                    ProcessUpdateAggregationsMarkInfo();
                    break;

                case ConnectionStateData connectionStateData:
                    ProcessUpdateConnectionInformationOfRxInformation(connectionStateData);
                    break;

                case ListStoreItemChangedEventArgs listStoreItemChangedEvent:
                    // Returns false when the item changed nothing, so identical states do not
                    // produce a new snapshot.
                    signalChanges = ProcessUpdateListStoreItemChange(listStoreItemChangedEvent);
                    break;

                default:
                    // Reached by unexpected payload types and by a null payload, since null
                    // matches no type pattern.
                    Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
                    signalChanges = false;
                    break;
            }

            // We signal outside of the processing (not in individual case) in order to control the rate.
            if (signalChanges)
                SignalBaseChanges(BaseObject?.DeepClone() as RxInformation);
        }

        /// <summary>
        /// Records the length after each enqueue, while ProcessConsumption records it as entries
        /// are consumed.
        /// </summary>
        private void EnqueueItem(Object o, RxInformationPriority priority)
        {
            Queue.EnqueueItem(o, priority);
            WriterAccess.Instance.AddOrUpdate("Controller.RxInformationController.QueueCount", Queue.Count);
        }

        private bool ProcessUpdateListStoreItemChange(ListStoreItemChangedEventArgs listStoreItemChangedEvent)
        {
            // Without Info there is no state to record, so no signal is sent.
            if (listStoreItemChangedEvent.Info == null)
                return false;

            // Example: if id "a" is already stored with state S and S arrives again, false is
            // returned; a new id or a different state is written below and true is returned.
            var id = listStoreItemChangedEvent.Id;
            var state = listStoreItemChangedEvent.Info.ConnectableState;

            // check if there are changes
            if (BaseObject.ConnectableStateById.TryGetValue(id, out var currentState) && currentState == state)
                return false;

            BaseObject.ConnectableStateById[id] = state;

            return true;
        }

        private void OnLanguageChanged(object sender, EventArgs<LocaleDetails> e)
        {
            EnqueueItem(e.Value, RxInformationPriority.LOCALE);
        }

        private void OnKeyboardLayoutChanged(object sender, EventArgs<KeyboardLayoutDetails> e)
        {
            EnqueueItem(e.Value, RxInformationPriority.KEYBOARD_LAYOUT);
        }

        private void ProcessUpdateNetworkScanInformationOfRxInformation(UnitIPProgressInfo unitIPProgressInfo)
        {
            var currentIPScanInfo = BaseObject.IPScanInfo;
            // A count of -1 on either side means the scan failed. Example: 3 of 10 gives ongoing,
            // 3/10; 10 of 10 gives not ongoing; -1 of 10 gives failed, not ongoing, with the
            // completed count kept from the previous IPScanInfo.
            bool failed = unitIPProgressInfo.CurrentScannedCount == -1 || unitIPProgressInfo.TotalScanCount == -1;
            bool ongoing = unitIPProgressInfo.CurrentScannedCount != unitIPProgressInfo.TotalScanCount && !failed;
            // Negative counts fall back to the stored values, so a failure report does not wipe
            // the last known progress.
            int completedCount = (unitIPProgressInfo.CurrentScannedCount >= 0) ? unitIPProgressInfo.CurrentScannedCount : currentIPScanInfo.CompletedCount;
            int totalCount = (unitIPProgressInfo.TotalScanCount >= 0) ? unitIPProgressInfo.TotalScanCount : currentIPScanInfo.TotalCount;
            // A new IPScanInfo replaces the old one, timestamped with local time.
            BaseObject.IPScanInfo = new IPScanInfo(ongoing, completedCount, totalCount, failed, DateTime.Now);
        }

        private void ProcessUpdateIsUserLoggedIn(bool isUserLoggedIn)
        {
            BaseObject.IsUserLoggedIn = isUserLoggedIn;
        }

        private void ProcessUpdateAuthorizedTransmitters(NotifyCollectionChangedEventArgs args)
        {
            // Removals run before additions, so on a Replace that keeps the same Uuid the Uuid
            // ends up present.
            if (args.OldItems != null)
            {
                // The typed foreach casts each item; an item that is not a SecureUnitSnapshot
                // throws InvalidCastException.
                foreach (SecureUnitSnapshot oldTransmitter in args.OldItems)
                {
                    BaseObject.TransmittersAuthorizedForLoggedInUser.Remove(oldTransmitter.Uuid);
                }
            }
            if (args.NewItems != null)
            {
                foreach (SecureUnitSnapshot newTransmitter in args.NewItems)
                {
                    BaseObject.TransmittersAuthorizedForLoggedInUser.Add(newTransmitter.Uuid);
                }
            }
        }

        private void ProcessUpdateDetectedTransmitters(HashSet<string> detectedTransmitters)
        {
            // The received set replaces the previous one whole rather than being merged into it.
            BaseObject.TransmittersDetected = detectedTransmitters;
        }

        private void ProcessUpdateKeyboardLayoutInfo(KeyboardLayoutDetails keyboardLayout)
        {
            BaseObject.CurrentKeyboard = keyboardLayout;
        }

        private void ProcessUpdateOsdLanguageInfo(LocaleDetails locale)
        {
            BaseObject.CurrentLanguage = locale;
        }

        private void ProcessUpdateConnectionInformationOfRxInformation(ConnectionStateData connectionStateData)
        {
            // The connection Id is also written to ConnectedTransmitterUuid below.
            BaseObject.ConnectionId = connectionStateData.Id;
            BaseObject.ConnectionName = connectionStateData.Name;
            BaseObject.AppliedConnectionMapping = connectionStateData.Mapping;
            BaseObject.IsConnectedAsGuest = connectionStateData.IsGuest;
            BaseObject.ConnectedTransmitterUuid = connectionStateData.Id; // Actually no relation whatsoever with the ID of the connection when UCSA. This is the ID of the Tx (which does not change even when a TX is removed / re-added)
        }

        private void ProcessUpdateUsbDeviceOfRxInformation(List<USBDeviceInfo> usbDevices)
        {
            BaseObject.USBDevices = usbDevices;
        }

        private void ProcessUpdateAggregationsMarkInfo()
        {
            // The counter's value has no meaning of its own; only the fact that it changed
            // matters.
            BaseObject.AggregationsMark++;
        }

        private static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger(), $@"{nameof(RxInformationController)}.cs");
    }
}
