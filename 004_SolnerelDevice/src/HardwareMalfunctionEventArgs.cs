using System;
using System.Threading;

namespace Solnerel.Device
{
    /// <summary>
    /// An EventArgs object that indicates that a hardware malfunction has occurred.
    /// </summary>
    public class HardwareMalfunctionEventArgs : EventArgs
    {
        /// <summary>
        /// An EventArgs object that indicates that a hardware malfunction has occurred.
        /// </summary>
        /// <param name="countdownEvent">Countdown event to set when everything is ready to restart.</param>
        public HardwareMalfunctionEventArgs(CountdownEvent countdownEvent)
        {
            // Handlers use this countdown event to signal readiness before the hardware restarts.
            CountdownEvent = countdownEvent;
        }

        /// <summary>
        /// Event to set when everything is ready to restart.
        /// </summary>
        public CountdownEvent CountdownEvent { get; }

        /// <summary>
        /// Convert to string representation.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            // Carries no fault details, so the text is fixed.
            return "Hardware malfunction.";
        }
    }
}
