/*
 * Keeps device secrets in step in three places: the native layer through
 * Xmsl_SetSecureNodePassword, a secrets file loaded and saved through FileManager, and the
 * in-memory flag set _activeDeviceSecrets. FireFirstEventToInitializeObserver replays saved
 * secrets into the native layer once. Set and Remove each reload the file, change the native
 * value, persist only on success and then raise Changed. Each Changed event carries the whole
 * active flag set, not just the secret that changed. RxSecureNodePassword is the only secret type
 * the shown code acts on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Solnerel.Device.Interfaces;
using Solnerel.Types;
using AppAndDevice;
using NLog;
using Utilities.Device;

namespace Solnerel.Device
{
    /// <summary>
    /// Pseudo controller to manage device secrets (e.g. DeviceSecrets).
    /// </summary>
    public class SecretPseudoController : ISecretPseudoController, ISecretPseudoControllerClient, ISecretPseudoControllerEvents
    {
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        private const int MaxSecretLength = 95;
        private readonly DetailedDeviceType _detailedDeviceType;
        /// <summary>
        /// This is 0 until the first initialization call and 1 afterwards; it is an int so that
        /// Interlocked.Exchange can flip it atomically.
        /// </summary>
        private int _isInitialized;
        /// <summary>
        /// Holds the secrets the native layer has accepted; bits are added with |= and cleared with
        /// &amp;= ~, and the whole value is what Changed reports.
        /// </summary>
        private DeviceSecretType _activeDeviceSecrets;
        /// <summary>
        /// Guards the load, modify and save of the secrets file and the updates to
        /// _activeDeviceSecrets in Set and Remove.
        /// </summary>
        private readonly object _syncLock = new object();
        private readonly FileManager _fileManager = FileManager.Instance;

        public SecretPseudoController(DetailedDeviceType detailedDeviceType)
        {
            _detailedDeviceType = detailedDeviceType;
        }

        public event System.EventHandler<EventArgs> Changed;

        public void FireFirstEventToInitializeObserver()
        {
            // Exchange returns the old value, so only the first caller sees 0 and goes on; each
            // later call returns at once without loading anything or raising Changed.
            if (Interlocked.Exchange(ref _isInitialized, 1) == 1) return;

            // load already saved secrets
            var deviceSecrets = _fileManager.Load<Dictionary<DeviceSecretType, string>>(FileCode.ExtioSecrets);
            if (deviceSecrets != null)
            {
                foreach (var keyValuePair in deviceSecrets)
                {
                    // Other keys in the file are skipped, so only a stored secure node password
                    // reaches the native layer.
                    if (keyValuePair.Key == DeviceSecretType.RxSecureNodePassword)
                    {
                        var result = NativeMethods.Xmsl_SetSecureNodePassword(keyValuePair.Value);

                        var message = $"{nameof(NativeMethods.Xmsl_SetSecureNodePassword)} returned {result}";
                        if (result == LowLevelReturnCode.SUCCESS)
                        {
                            Log.Info(message);
                            // A stored password is marked active only when the native call
                            // succeeds; on failure it stays in the file but not in the flag set.
                            _activeDeviceSecrets |= keyValuePair.Key;
                        }
                        else
                        {
                            Log.Error(message);
                        }
                    }
                }
            }

            // This fires even when nothing was loaded, so observers always get a first value,
            // which may be None.
            SignalChanges(_activeDeviceSecrets);
        }

        public Result Set(DeviceSecretType secretType, string secret)
        {
            if (secretType == DeviceSecretType.None)
            {
                return new AggregateResult(ResultValue.Internal);
            }

            if (secret == null)
            {
                return new AggregateResult(ResultValue.ArgumentNull, nameof(Set), $"Parameter {nameof(secret)} is null for {secretType}.");
            }

            if (string.IsNullOrWhiteSpace(secret))
            {
                return new AggregateResult(ResultValue.ArgumentEmpty, nameof(Set), $"Parameter {nameof(secret)} is empty for {secretType}.");
            }

            // For example, "ab" (2 characters) or a 96-character string is rejected here, before
            // any native call or file access.
            if (secret.Length < 3 || secret.Length > MaxSecretLength)
            {
                return new AggregateResult(ResultValue.ArgumentEmpty, nameof(Set), "Secret length must be between 3 and 95 characters.");
            }

            var changesToSignal = DeviceSecretType.None;
            Result result = null;
            lock (_syncLock)
            {
                bool secretsUpdated = false;
                // The file is reloaded on each call rather than cached, and a missing file gives
                // an empty dictionary, so the save below writes every other stored entry back
                // unchanged.
                var storedDeviceSecrets = _fileManager.Load<Dictionary<DeviceSecretType, string>>(FileCode.ExtioSecrets) ??
                                          new Dictionary<DeviceSecretType, string>();

                // HasFlag tests a bit, so a combined secretType that includes RxSecureNodePassword
                // also takes this branch.
                if (secretType.HasFlag(DeviceSecretType.RxSecureNodePassword))
                {
                    if (secret.Length > MaxSecretLength)
                    {
                        result = new Result(ResultValue.ArgumentEmpty, nameof(Set), $"Parameter {nameof(secret)} exceeds the limit of {MaxSecretLength} characters.");
                    }
                    else
                    {
                        var lorResult = NativeMethods.Xmsl_SetSecureNodePassword(secret);
                        var message = $"{nameof(NativeMethods.Xmsl_SetSecureNodePassword)} returned {lorResult}";
                        if (lorResult == LowLevelReturnCode.SUCCESS)
                        {
                            Log.Info(message);
                            storedDeviceSecrets[DeviceSecretType.RxSecureNodePassword] = secret;
                            _activeDeviceSecrets |= DeviceSecretType.RxSecureNodePassword;
                            secretsUpdated = true;
                            result = new Result(ResultValue.Ok);
                        }
                        else
                        {
                            result = new Result(ResultValue.Device, nameof(NativeMethods.Xmsl_SetSecureNodePassword), $"Failed with return code {lorResult}");
                            Log.Error(message);
                        }
                    }
                }

                // The file is written only after the native layer has accepted the new password,
                // so a failed call leaves the saved password as it was.
                if (secretsUpdated)
                {
                    _fileManager.Save<(FileCode, object)>((FileCode.ExtioSecrets, storedDeviceSecrets));
                }

                // The snapshot is taken inside the lock so the event reports the state this call
                // left, even if another call changes it right afterwards.
                changesToSignal = _activeDeviceSecrets;
            }

            // Changed is raised outside the lock, so handlers run without holding _syncLock; it
            // fires even when the native call failed, and then it carries the unchanged flag set.
            SignalChanges(changesToSignal);

            return result;
        }

        public Result Remove(DeviceSecretType secretType)
        {
            var changesToSignal = DeviceSecretType.None;
            Result result = null;
            lock (_syncLock)
            {
                var secretsUpdated = false;
                var storedDeviceSecrets = _fileManager.Load<Dictionary<DeviceSecretType, string>>(FileCode.ExtioSecrets) ?? new Dictionary<DeviceSecretType, string>();

                // RxSecureNodePassword
                if (secretType.HasFlag(DeviceSecretType.RxSecureNodePassword))
                {
                    // The password is cleared on the native side by setting an empty string.
                    var lorResult = NativeMethods.Xmsl_SetSecureNodePassword(string.Empty);
                    var message = $"{nameof(NativeMethods.Xmsl_SetSecureNodePassword)} returned {lorResult}";
                    if (lorResult == LowLevelReturnCode.SUCCESS)
                    {
                        Log.Info(message);
                        storedDeviceSecrets.Remove(DeviceSecretType.RxSecureNodePassword);
                        _activeDeviceSecrets &= ~DeviceSecretType.RxSecureNodePassword;
                        secretsUpdated = true;
                        result = new Result(ResultValue.Ok);
                    }
                    else
                    {
                        result = new Result(ResultValue.Device, nameof(NativeMethods.Xmsl_SetSecureNodePassword), $"Fail with return code {lorResult}");
                        Log.Error(message);
                    }
                }

                if (secretsUpdated)
                {
                    // When the last secret has been removed, the secrets file is deleted instead
                    // of being saved empty; otherwise the remaining entries are written back.
                    if (!storedDeviceSecrets.Any())
                    {
                        _fileManager.DeleteFile(@"/rw/config/Solnerel.Secrets.dat");
                    }
                    else
                    {
                        _fileManager.Save<(FileCode, object)>((FileCode.ExtioSecrets, storedDeviceSecrets));
                    }
                }

                changesToSignal = _activeDeviceSecrets;
            }

            SignalChanges(changesToSignal);

            return result;
        }

        private void SignalChanges(DeviceSecretType deviceSecretType)
        {
            // The flag set is wrapped in EventArgs<DeviceSecretType>, but handlers receive it
            // typed as EventArgs and must cast it to read the value.
            this.Changed?.Invoke(this, new EventArgs<DeviceSecretType>(deviceSecretType));
        }
    }
}
