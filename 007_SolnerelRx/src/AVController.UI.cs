using System;
using System.IO;
using System.Threading;
using AppAndDevice;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Rx
{
	internal partial class AVController
	{
		#region MC Action Request Delegates

		/// <summary>
		/// Requests the Receiver to show its OSD.
		/// </summary>
		public void ShowOSD()
		{
			using var _ = new IntervalWatch("Controller.AVController.ShowOSD");
			this.receiverPresentGroupPublic?.ShowVirtualScreen();

			this.AddAction(NoOp);
		}

		/// <summary>
		/// Requests the Receiver to hide its OSD.
		/// </summary>
		public void HideOSD()
		{
			using var _ = new IntervalWatch("Controller.AVController.HideOSD");
			this.receiverPresentGroupPublic?.HideVirtualScreen();

			this.AddAction(NoOp);
		}

		/// <summary>
		/// Requests the Receiver to refresh its OSD.
		/// </summary>
		public void CaptureOSD()
		{
			using var _ = new IntervalWatch("Controller.AVController.CaptureOSD");
			this.receiverPresentGroupPublic?.CaptureVirtualScreen();

			this.AddAction(NoOp);
		}

		public void CaptureDisplayOutputCompositors(bool hideVirtualScreen)
		{
			// Capture is opt-in: without the activation file nothing is captured and no action is
			// queued.
			if (File.Exists(AVController.CompositorCaptureActivationFile))
			{

				using var _ = new IntervalWatch("Controller.AVController.CaptureDisplayOutputCompositors");
				this.receiverPresentGroupPublic?.CaptureDisplayOutputCompositors(hideVirtualScreen);

				this.AddAction(NoOp);
			}
		}

		public void EnterMonitorsPowerSaving()
		{
			using var _ = new IntervalWatch("Controller.AVController.EnterMonitorsPowerSaving");
			// Runs on the inactivity timer thread; the flag is set before notifying so listeners
			// see the new state.
			this.areMonitorsInPowerSaving = true;
			this.receiverPresentGroupPublic?.SetAllMonitorsPowerSavingState(true);

			this.AddAction(NoOp);

			this.OSDMonitorsPowerSavingChanged?.Invoke(this, new EventArgs<bool>(true));
		}

		public void LeaveMonitorsPowerSaving(bool forceUpdate = false)
		{
			using var _ = new IntervalWatch("Controller.AVController.LeaveMonitorsPowerSaving");
			// When paused, only a forced call wakes the monitors; unforced calls do nothing.
			if (forceUpdate || this.isInactivityTimerPaused == false)
			{
				var wasMonitorsInPowerSaving = this.areMonitorsInPowerSaving;

				if (this.isInactivityTimerPaused == false)
				{
					// Each call restarts the one-shot countdown, so activity postpones power
					// saving by the full delay in minutes.
					this.inactivityTimer?.Change(TimeSpan.FromMinutes(this.monitorPowerManagementDelay), Timeout.InfiniteTimeSpan);
				}
				else
				{
					// A forced wake while paused keeps the countdown stopped.
					this.inactivityTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
				}

				this.areMonitorsInPowerSaving = false;
				this.receiverPresentGroupPublic?.SetAllMonitorsPowerSavingState(false);

				this.AddAction(NoOp);

				// Listeners are notified only on a real exit from power saving, not on every
				// countdown restart.
				if (wasMonitorsInPowerSaving != this.areMonitorsInPowerSaving)
				{
					this.OSDMonitorsPowerSavingChanged?.Invoke(this, new EventArgs<bool>(false));
				}
			}
		}

		/// <summary>
		/// Requests to modify monitor identification visibility on current connection.
		/// Updates session.
		/// </summary>
		/// <remarks>
		/// Fire and forget request.
		/// </remarks>
		/// <param name="isVisible">Flag indicating monitor identification visibility.</param>
		public void SetMonitorIdentificationVisibility(bool isVisible)
		{
			this.receiverPresentGroupPublic?.SetMonitorIdentificationVisibility(isVisible);

			// Put a NOP action in the queue to ensure a PeriodicProcessAction arrives within the next 100ms
			this.AddAction(NoOp);
		}

		/// <summary>
		/// Requests to modify audio level.
		/// </summary>
		public void SetAudioLevel<T>(T audioEnumValue, int value) where T : Enum
		{
			using var _ = new IntervalWatch("Controller.AVController.SetAudioLevel");
			this.receiverPresentGroupPublic?.SetAudioLevel(audioEnumValue, value);

			// Put a NOP action in the queue to ensure a PeriodicProcessAction arrives within the next 100ms
			this.AddAction(NoOp);
		}

		/// <summary>
		/// Requests to (un)mute an audio out.
		/// </summary>
		public void Mute<T>(T audioEnumValue, bool mute) where T : Enum
		{
			using var _ = new IntervalWatch("Controller.AVController.Mute");
			this.receiverPresentGroupPublic?.Mute(audioEnumValue, mute);

			// Put a NOP action in the queue to ensure a PeriodicProcessAction arrives within the next 100ms
			this.AddAction(NoOp);
		}

		/// <summary>
		/// Requests to modify output orientation.
		/// </summary>
		/// <remarks>
		/// Fire and forget request.
		/// </remarks>
		/// <param name="outputId">The output identifier associated with the region to rotate.</param>
		/// <param name="orientation">The new orientation.</param>
		public void SetOrientation(RxDisplayOutputId outputId, MonitorOrientation orientation)
		{
			this.AddAction(new SelectOrientationAction(outputId, orientation));
		}
		#endregion MC Action Request Delegates

		private void UpdatePausedMonitorsPowerSaving()
		{
			// Without a Smart AVI the countdown always runs.
			if (this.smartAVIInfo.IsPresent == false)
			{
				this.isInactivityTimerPaused = false;
			}
			else if (this.isUserLoggedIn == false || this.smartAVIInfo.HasUsbFocus)
			{
				this.isInactivityTimerPaused = false;
			}
			else
			{
				// Smart AVI present, user logged in and USB focus on another receiver: the
				// countdown stops and monitors are not woken here.
				this.isInactivityTimerPaused = true;
				this.inactivityTimer?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
			}

			if (this.isInactivityTimerPaused == false)
			{
				// Resuming also wakes the monitors and restarts the countdown.
				this.LeaveMonitorsPowerSaving();
			}
		}
	}
}
