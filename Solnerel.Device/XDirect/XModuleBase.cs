/*
 * Holds the managed state of one native XDirect module: its parameter struct, its native handle
 * (nonzero means created), its name and its started/paused flags. Derived classes implement
 * Create, and LogOutcomeOfCreateModule reports the result. Destroy releases the native module and
 * then resets the handle and flags through MarkAsDestroyed. Dispose and the finalizer both go
 * through Dispose(bool), which calls Destroy at most once.
 */
using System;
using System.Runtime.CompilerServices;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Device.XDirect
{
	/// <summary>
	/// Base class of the XDirect modules: the module parameters, its handle once created, its name
	/// and active state, and its destruction.
	/// </summary>
	public abstract class XModuleBase<T> : IXModule, IDisposable where T : struct
	{
		private readonly static LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

		/// <summary>Prefix of the XDirect log lines.</summary>
		protected const string LoggerPrefix = "[XDirect]";

		/// <summary>Module parameters, passed by reference to the native create call.</summary>
		public T Parameters;

		/// <summary>Module handle, 0 until the module is created.</summary>
		protected ulong handle;

		private bool isDisposed;
		private string name = XSession.DefaultModuleName;

		protected XModuleBase(XSession session)
		{
			Session = session;
			// ID is assigned by its initializer before this body runs, and GetType() gives the
			// derived type's name, so a module named "cam" with ID 7 reads "<TypeName> cam #7".
			ExtendedName = $"{GetType().Name} {Name ?? XSession.DefaultModuleName} #{ID}";
		}

		~XModuleBase()
		{
			// Reached only when Dispose was never called, so the native module is still destroyed
			// on finalization.
			Dispose(false);
		}

		public ulong Handle { get { return handle; } }

		public int ID { get; } = UniqueIDGenerator.NextID;

		public string Name
		{
			get { return name; }
			set
			{
				if (name != value)
				{
					name = value;
					// ExtendedName is rebuilt only on a real change, and a null name falls back to
					// the default name.
					ExtendedName = $"{GetType().Name} {Name ?? XSession.DefaultModuleName} #{ID}";
				}
			}
		}

		public string ExtendedName { get; private set; }

		public bool IsStarted { get; private set; }

		public bool IsPaused { get; private set; }

		public XSession Session { get; }

		public bool Exists { get { return handle != 0; } }

		public abstract LowLevelReturnCode Create();

		public virtual LowLevelReturnCode Destroy()
		{
			if (handle == 0)
			{
				// Not created or already destroyed returns Ok without a native call, so calling
				// Destroy again does no harm.
				return LowLevelReturnCode.Ok;
			}

			using (new IntervalWatch(ExtendedName, XSession.EnableTimingLogging))
			{
				var result = NativeMethods.Xmsl_DestroyModule(handle);
				if (result == LowLevelReturnCode.Ok)
				{
					Log.Info($"{LoggerPrefix} {ExtendedName}: Xmsl_DestroyModule(h{handle}) succeeded");
					// This runs only on success. On failure the handle is kept, so Exists stays
					// true and Destroy can be called again.
					MarkAsDestroyed();
				}
				else
				{
					Log.Warn($"{LoggerPrefix} {ExtendedName}: Xmsl_DestroyModule(h{handle}) failed with return code {result}");
				}
				return result;
			}
		}

		public void MarkAsDestroyed()
		{
			// This is also callable on its own when the native module is already gone, and it
			// clears the started and paused flags with the handle.
			handle = 0;
			SetInternalActiveState(false, false);
		}

		/// <summary>
		/// callSite is filled in with the calling member's name, and the error message names that
		/// member.
		/// </summary>
		public void ThrowIfModuleNotCreated([CallerMemberName] string callSite = "")
		{
			if (handle == 0)
			{
				throw new InvalidOperationException($"{LoggerPrefix} {ExtendedName}: {callSite} called on a module that is not created");
			}
		}

		public void LogOutcomeOfCreateModule(LowLevelReturnCode returnCode)
		{
			if (returnCode == LowLevelReturnCode.Ok)
			{
				// Logs the current handle, so it is meant to be called after Create has stored it.
				Log.Info($"{LoggerPrefix} {ExtendedName}: Xmsl_CreateModule succeeded - h{handle}");
			}
			else
			{
				Log.Error($"{LoggerPrefix} {ExtendedName}: Xmsl_CreateModule failed with return code {returnCode}");
			}
		}

		public void SetInternalActiveState(bool isStarted, bool isPaused)
		{
			IsStarted = isStarted;
			IsPaused = isPaused;
		}

		public override string ToString()
		{
			return ExtendedName;
		}

		public virtual void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!isDisposed)
			{
				Destroy();
				// This flag is set even if Destroy returned an error, so later Dispose calls and
				// the finalizer do not try again.
				isDisposed = true;
			}
		}
	}
}
