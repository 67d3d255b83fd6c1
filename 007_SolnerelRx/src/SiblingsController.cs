/*
 * Keeps the set of receiver sibling identifiers for a station cluster and saves it to storage. It
 * also passes login, logout and monitor power-saving changes on to the receivers that the unit
 * monitor lists. The constructor, ReplaceSiblings and the authentication and power-saving handlers
 * only put items on a priority queue. The base class consumes that queue, and ProcessConsumption
 * dispatches each item by its runtime type: credentials, a bool, or a (set, ActionCode) tuple. The
 * USB handler writes smartAVIInfo directly, and the credentials path stores latestCredentials; the
 * power-saving path later reads both as gates.
 */
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using Solnerel.WebServiceModel;
using KVMClient;
using ServiceStack;
using Utilities.Device;
using static Solnerel.Device.SiblingsPriority;
using LogManager = NLog.LogManager;

namespace Solnerel.Rx;

/// <summary>
/// Siblings (<see cref="ISiblings"/>) controller
/// </summary>
internal sealed class SiblingsController
  : ControllerBase<HashSet<string>, SiblingsPriority, object>,
    ISiblingsController
{
  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="ownSerialNumber">Own unit serial number (to filter out self)</param>
  public SiblingsController(string ownSerialNumber)
    : base(new BasicImplementationQueue<SiblingsPriority, object>())
  {
    this.ownSerialNumber = ownSerialNumber;
    // The stored set may be null or empty; both cases fall through to an empty working set below.
    BaseObject = FileManager.Instance.Load<HashSet<string>>(FileCode.SiblingsUuids);

    HashSet<string> viableSiblingsUuids;
    if (BaseObject?.Any() ?? false)
    {
      // Monitoring receives its own copy, so it never shares the BaseObject instance.
      UnitAccess.Instance.ChangeSupportedReceiverSiblingsMonitoring(new HashSet<string>(BaseObject));
      viableSiblingsUuids = new HashSet<string>(BaseObject);
    }
    else
    {
      viableSiblingsUuids = [];
    }

    // A Signal is queued even for an empty set, so consumers always get a starting state; no Save
    // is queued because the data came from the file.
    EnqueueItem((viableSiblingsUuids, ActionCode.Signal), priority: Change);
  }

  /// <inheritdoc />
  protected override string ControllerTag => "[Siblings]";

  /// <inheritdoc />
  public Result ReplaceSiblings(DeviceType siblingsDeviceType, HashSet<string> siblingUuids)
  {
    lock (SyncLock)
    {
      // Any device type other than Receiver is rejected before state or queue are touched.
      if (siblingsDeviceType is not DeviceType.Receiver)
        return new Result(ResultValue.WithoutActionTaken, nameof(ReplaceSiblings), "Only receivers are supported as station cluster siblings");

      // Whether the input is viable is decided before the own serial is removed. For example,
      // {own} counts as viable, becomes empty, and then replaces the current set with an empty
      // one, queuing Signal and Save.
      bool hasViableSiblingUuids = siblingUuids?.Any() ?? false;
      if (hasViableSiblingUuids)
      {
        // This mutates the caller's set.
        siblingUuids!.Remove(ownSerialNumber);
        // Only the same instance counts as unchanged; an equal set in a different instance still
        // goes through the full update.
        if (ReferenceEquals(BaseObject, siblingUuids))
          return new Result(ResultValue.NoChange);
      }
      else
      {
        // A null or empty request when the current set is already empty or null changes nothing.
        if (!(BaseObject?.Any() ?? false))
          return new Result(ResultValue.NoChange);
      }

      // BaseObject gets a fresh copy, so later changes by the caller to their set do not leak in.
      BaseObject = (hasViableSiblingUuids ? new HashSet<string>(siblingUuids!) : []);
      // A second copy is shared by monitoring and both queued items, keeping them apart from
      // BaseObject.
      HashSet<string> viableSiblingsUuids = new(BaseObject);
      UnitAccess.Instance.ChangeSupportedReceiverSiblingsMonitoring(viableSiblingsUuids);

      // Signal goes in at Change priority and Save at Autosave priority; the queue's priority
      // order, not the order of these calls, decides which runs first.
      EnqueueItem((viableSiblingsUuids, ActionCode.Signal), priority: Change);
      EnqueueItem((viableSiblingsUuids, ActionCode.Save), priority: Autosave);
      return new Result(ResultValue.Success);
    }
  }

  /// <inheritdoc />
  public void AuthenticationChangedHandler(object s, EventArgs e) => EnqueueItem((e as EventArgs<CredentialsExt>)!.Value, SiblingsPriority.Authentication);

  /// <inheritdoc />
  public void OSDMonitorsPowerSavingChangedHandler(object s, EventArgs e) => EnqueueItem((e as EventArgs<bool>)!.Value, LowSensitiveAction);

  /// <inheritdoc />
  public void UsbInformationChangedHandler(object sender, EventArgs e)
  {
    // The event args must be EventArgs<UsbXmslInformation>; any other type makes the dereference
    // throw.
    UsbXmslInformation eventArgsValues = (e as EventArgs<UsbXmslInformation>)!.Value;
    // The field is read once and replaced as a whole record, so a reader sees either the old pair
    // or the new pair, never a mix.
    SmartAVIInfo cachedSmartAVIInfo = smartAVIInfo;
    if (cachedSmartAVIInfo.IsPresent != eventArgsValues.IsSmartAviPresent
        || cachedSmartAVIInfo.HasUsbFocus != eventArgsValues.IsRxUsbFocusSelected)
    {
      smartAVIInfo = new SmartAVIInfo(eventArgsValues.IsSmartAviPresent, eventArgsValues.IsRxUsbFocusSelected);
    }
  }

  #region Overrides

  /// <inheritdoc />
  protected override void ProcessConsumption(ReactiveQueueEntry<object> entry)
  {
    // The queue count is published on dequeue as well as on enqueue, so the metric tracks the
    // backlog both ways.
    WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(SiblingsController)}.QueueCount", Queue.Count);

    switch (entry.Value)
    {
      case CredentialsExt credentials:
        ProcessAuthenticatedUserChanged(credentials);
        break;

      case bool isPowerSavingActive:
        ProcessMonitorsPowerSavingChanged(isPowerSavingActive);
        break;

      // Signal and Save items share one tuple shape; the ActionCode picks the branch.
      case (HashSet<string> ownSiblingUuids, ActionCode actionCode):
        switch (actionCode)
        {
          case ActionCode.Signal:
            SignalBaseChanges(ownSiblingUuids);
            break;

          case ActionCode.Save:
            // Saves the snapshot captured when the item was queued, not the current BaseObject.
            FileManager.Instance.Save((FileCode.SiblingsUuids, ownSiblingUuids));
            break;
        }
        break;

      default:
        Log.Warn($"{ControllerTag} Unknown action request {entry} - no processing done !");
        break;
    }
  }

  #endregion Overrides

  #region Private Methods

  private void EnqueueItem(object o, SiblingsPriority priority)
  {
    // Every enqueue goes through here so the queue-count metric stays current.
    Queue.EnqueueItem(o, priority);
    WriterAccess.Instance.AddOrUpdate($"Controller.{nameof(SiblingsController)}.QueueCount", Queue.Count);
  }

  private void ProcessAuthenticatedUserChanged(CredentialsExt credentials)
  {
    bool isLoginOut = false;
    bool isLoginIn = false;
    // Transitions are: empty to a name is a login; a name to empty is a logout; a name to a name
    // is a logout then a login, even for the same user; empty to empty does nothing.
    if (string.IsNullOrEmpty(latestCredentials?.UserName))
    {
      if (!string.IsNullOrEmpty(credentials?.UserName))
        isLoginIn = true;
    }
    else
    {
      if (string.IsNullOrEmpty(credentials?.UserName))
      {
        isLoginOut = true;
      }
      else
      {
        isLoginOut = true;
        isLoginIn = true;
      }
    }

    Log.Debug($"User is logging out = {isLoginOut}, is logging in = {isLoginIn}");

    // The old credentials are kept so the logout request authenticates as the user being logged
    // out.
    CredentialsExt previousCredentials = latestCredentials!;
    // The new credentials are stored before the PAM check, so PAM-driven changes still update the
    // user gate used by the power-saving path.
    latestCredentials = credentials;

    // corresponding Linux logout/login not supported/done at all
    if (credentials!.Details.HasFlag(CredentialsDetails.OsPamAutoLogout)
        || credentials.Details.HasFlag(CredentialsDetails.OsPamLogout)
        || credentials.Details.HasFlag(CredentialsDetails.OsPamLogin))
    {
      // Returns before any sibling request is sent.
      Log.Debug($"Logout/login {credentials.Details} not propagated to station cluster siblings.");
      return;
    }

    // Where is lazy, so Any and ForEach each enumerate Units separately.
    IEnumerable<UnitSnapshot> siblingsSnapshot = UnitAccess.Instance.Monitor.Units.Where(u => u.DeviceType == DeviceType.Receiver);
    if (!siblingsSnapshot.Any())
      return;

    // Parallel.ForEach blocks the consumer until every sibling is handled; each request can take
    // up to its 3-second timeout.
    _ = Parallel.ForEach(siblingsSnapshot, siblingSnapshot =>
    {
      Log.Debug($"Receiver {siblingSnapshot.Uuid} is ({(siblingSnapshot.IsPresent ? String.Empty : "not ")}present at {siblingSnapshot.UnitUri.Primary.Host}");
      // Units that are not present are logged but get no requests.
      if (siblingSnapshot.IsPresent)
      {
        // first logout local users on siblings
        if (isLoginOut)
        {
          try
          {
            RemoteLoginFromSiblingRequest callLogoutRequest = new();
            Stopwatch sw = Stopwatch.StartNew();
            // The logout is a DELETE sent with the previous user's credentials; within each
            // sibling it runs before the login.
            RemoteLoginResponse split = UnitAccess.Instance.SV2Controller!.SendRequest<RemoteLoginResponse>(callLogoutRequest, HttpMethods.Delete,
                                                                                                            new UnitUri($"https://{siblingSnapshot.UnitUri.Primary.Host}"), previousCredentials,
                                                                                                            TimeSpan.FromSeconds(3));
            sw.Stop();
            Log.Info($"[Timing] Request to log out user on {siblingSnapshot.UnitUri.Primary.Host} completed with {split.Result.IsSuccess} in {sw.Elapsed.TotalMilliseconds:N3}ms.");
          }
          catch (Exception ex)
          {
            // A failure is only logged at debug level and does not stop the other siblings or the
            // login that follows.
            Log.Debug(ex);
          }
        }

        // then login user on siblings if requested
        if (isLoginIn)
        {
          try
          {
            RemoteLoginFromSiblingRequest callLoginRequest = new();
            Stopwatch sw = Stopwatch.StartNew();
            // The login is a POST sent with the new credentials.
            RemoteLoginResponse split = UnitAccess.Instance.SV2Controller!.SendRequest<RemoteLoginResponse>(callLoginRequest, WebRequestMethods.Http.Post,
                                                                                                            new UnitUri($"https://{siblingSnapshot.UnitUri.Primary.Host}"), credentials,
                                                                                                            TimeSpan.FromSeconds(3));
            sw.Stop();
            Log.Info($"[Timing] Request to log in user on {siblingSnapshot.UnitUri.Primary.Host} completed with {split.Result.IsSuccess} in {sw.Elapsed.TotalMilliseconds:N3}ms.");
          }
          catch (Exception ex)
          {
            Log.Debug(ex);
          }
        }
      }
    });
  }

  private void ProcessMonitorsPowerSavingChanged(bool powerSavingActiveState)
  {
    // power saving settings can only be received via a Rx-Smart AVI
    SmartAVIInfo cachedSmartAVIInfo = smartAVIInfo;
    if(!cachedSmartAVIInfo.IsPresent)
      return;

    // power saving setting can only be received while the Rx Smart AVI is in control
    if(!cachedSmartAVIInfo.HasUsbFocus)
      return;

    // power saving settings can only be succesfully send when there is a logged in user
    CredentialsExt? loggedInCredentials = latestCredentials;
    if (string.IsNullOrEmpty(loggedInCredentials?.UserName))
      return;

    // Every receiver unit is targeted; IsPresent is only logged here, not checked.
    IEnumerable<UnitSnapshot> siblingsSnapshot = UnitAccess.Instance.Monitor.Units.Where(u => u.DeviceType == DeviceType.Receiver);
    if (!siblingsSnapshot.Any())
      return;

    _ = Parallel.ForEach(siblingsSnapshot, siblingSnapshot =>
    {
      Log.Debug($"Receiver {siblingSnapshot.Uuid} is ({(siblingSnapshot.IsPresent ? String.Empty : "not ")}present at {siblingSnapshot.UnitUri.Primary.Host}");
      try
      {
        RemoteMonitorsPowerSavingsFromSiblingsRequest callSetMonitorsPowerSavingState = new();
        Stopwatch sw = Stopwatch.StartNew();
        // true sends POST to turn power saving on; false sends DELETE.
        ResultResponse split = UnitAccess.Instance.SV2Controller!.SendRequest<ResultResponse>(callSetMonitorsPowerSavingState, powerSavingActiveState
            ? WebRequestMethods.Http.Post
            : HttpMethods.Delete,
          new Uri($"https://{siblingSnapshot.UnitUri.Primary.Host}"), loggedInCredentials,
          TimeSpan.FromSeconds(3));
        sw.Stop();
        Log.Info($"[Timing] Request to set the state of monitors power saving on {siblingSnapshot.UnitUri.Primary.Host} completed with {split.Result.IsSuccess} in {sw.Elapsed.TotalMilliseconds:N3}ms.");
      }
      catch (Exception ex)
      {
        // Errors are logged at debug level only, per sibling.
        Log.Debug(ex);
      }
    });
  }

  #endregion Private Methods

  #region Private Types

  /// <summary>
  /// The second element of queued sibling-set tuples; it chooses between signalling and saving.
  /// </summary>
  private enum ActionCode
  {
    Unknown,
    Signal,
    Save
  }

  /// <summary> 
  /// <inheritdoc cref="UsbXmslInformation.IsSmartAviPresent"/>
  /// <inheritdoc cref="UsbXmslInformation.IsRxUsbFocusSelected"/>
  /// </summary>
  private record SmartAVIInfo(bool IsPresent, bool HasUsbFocus);

  #endregion Private Types

  private static readonly LoggerExt Log = new(LogManager.GetCurrentClassLogger());

  /// <summary>
  /// Null until the first credentials event arrives, so power-saving changes are dropped until
  /// then.
  /// </summary>
  private CredentialsExt latestCredentials;
  private readonly string ownSerialNumber;
  /// <summary>
  /// Starts as not present and without focus, so power-saving changes are ignored until USB
  /// information reports both.
  /// </summary>
  private SmartAVIInfo smartAVIInfo = new(false, false);
}
