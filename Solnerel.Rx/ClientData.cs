/*
 * Holds per-client receiver state: a video link, status flags and a one-shot no-signal timer.
 * StartTimer arms the timer and clears the elapsed flag. When the timer fires on a thread-pool
 * thread, OnNoSignalTimerElapsed sets that flag and raises NoSignalTimerElapsed. StopTimer disarms
 * the timer, and Dispose releases the link and the timer.
 */
using System;
using Solnerel.Device.XDirect;

namespace Solnerel.Rx
{
	internal class ClientData : IDisposable
	{
		System.Threading.Timer noSignalTimer;

		public ClientData()
		{
			// Created with only a callback, the timer stays idle until StartTimer calls Change.
			noSignalTimer = new System.Threading.Timer(OnNoSignalTimerElapsed);
		}

		public event EventHandler NoSignalTimerElapsed;

		public XVideoLink NetClientToCompositorLink { get; set; }
		public bool IsMaster { get; set; }
		public string TransmitterUuid { get; set; }
		public bool IsConnectedToAudioPlayback { get; set; }
		public bool IsFrameSizeScaled { get; set; }
		public bool IsFrameRateMismatch { get; set; }
		public bool IsNoSignalTimerStarted { get; set; }
		public bool IsNoSignalTimerElapsed { get; set; }

		public void OnNoSignalTimerElapsed(object state)
		{
			IsNoSignalTimerElapsed = true;
			NoSignalTimerElapsed?.Invoke(this, new EventArgs());
		}

		public void StartTimer(int delay)
		{
			// The delay is in minutes, so StartTimer(5) fires once after five minutes; the
			// infinite period keeps it from repeating.
			noSignalTimer.Change(TimeSpan.FromMinutes(delay), System.Threading.Timeout.InfiniteTimeSpan);
			IsNoSignalTimerStarted = true;
			IsNoSignalTimerElapsed = false;
		}

		public void StopTimer()
		{
			noSignalTimer.Change(-1, -1);
			IsNoSignalTimerStarted = false;
			IsNoSignalTimerElapsed = false;
		}

		public void Dispose()
		{
			NetClientToCompositorLink?.Dispose();
			noSignalTimer?.Dispose();
			noSignalTimer = null;
		}
	}
}
