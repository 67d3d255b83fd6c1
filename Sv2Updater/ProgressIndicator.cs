/*
 * Wraps a WinForms ProgressBar so that other threads can change its value, color and display
 * state. Each public setter queues its work onto the bar's UI thread with BeginInvoke and returns
 * at once. A private method then sets the value and repaints, or sends a native progress-bar
 * message through the bar's handle. If BeginInvoke throws, for example when the bar has no handle
 * yet or is disposed, the error is logged at debug level and the change is dropped.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sv2Updater
{
    public class ProgressIndicator
    {
        #region Constructors

        /// <summary>
        /// Sent in place of a COLORREF to return the bar to its default color.
        /// </summary>
        private const uint CLR_DEFAULT = 0xFF000000;
        private const int PBM_SETBARCOLOR = 1033; // Message to change the progress bar color
        private const int PBM_SETSTATE = 1040;   // Message to change the progress bar display state

        public ProgressIndicator(ProgressBar bar)
        {
            progressBar = bar;
        }

        /// <summary>
        /// The numeric values are passed unchanged as the wParam of PBM_SETSTATE, so Error sends 2.
        /// </summary>
        public enum ProgressBarState
        {
            Normal = 0x0001,
            Error = 0x0002,
            Paused = 0x0003
        }

        /// <summary>
        /// Being private, this keeps outside code from creating an indicator without a bar.
        /// </summary>
        private ProgressIndicator()
        {
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The getter reads Value on the calling thread and returns 0 if that read throws.
        /// </summary>
        public int PercentComplete
        {
            get
            {
                int value = 0;
                try
                {
                    value = progressBar.Value;
                }
                catch (Exception exception)
                {
                    Log.Debug("Get PercentComplete threw an exception:", exception);
                }
                return value;
            }
            set
            {
                // The comparison reads the bar's current Value, so setting the same value queues
                // no work.
                if (value != progressBar.Value)
                {
                    try
                    {
                        // The value is applied later on the UI thread, so a read made straight
                        // after the set may still return the old value.
                        progressBar.BeginInvoke(new MethodInvoker(() =>
                        {
                            SetProgressBarValue(value);
                        }));
                    }
                    catch (Exception exception)
                    {
                        Log.Debug("Invoking SetProgressBarValue threw an exception:", exception);
                    }
                }
            }
        }

        #endregion Public Properties

        #region Fields

        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ProgressBar progressBar;

        #endregion Fields

        #region Public Methods

        public void SetProgressBarState(ProgressBarState state)
        {
            try
            {
                progressBar.BeginInvoke(new MethodInvoker(() =>
                                                          {
                                                              SetState(state);
                                                          }));
            }
            catch (Exception exception)
            {
                Log.Debug("Invoking SetState threw an exception:", exception);
            }
        }

        public void SetProgressBarColor(Color newColor)
        {
            try
            {
                progressBar.BeginInvoke(new MethodInvoker(() =>
                                                          {
                                                              SetColor(newColor);
                                                          }));
            }
            catch (Exception exception)
            {
                Log.Debug("Invoking SetColor threw an exception:", exception);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Runs on the UI thread. Refresh followed by Update forces an immediate repaint instead of
        /// waiting for queued paint messages.
        /// </summary>
        private void SetProgressBarValue(int value)
        {
            progressBar.Value = value;
            progressBar.Refresh();
            progressBar.Update();
        }

        // Method to change the color using API
        private void SetColor(Color newColor)
        {
            // This keeps the managed ForeColor property in step with the color, while the
            // SendMessage below recolors the native bar.
            progressBar.ForeColor = newColor;

            // Use API to change the color
            NativeMethods.SendMessage(progressBar.Handle, PBM_SETBARCOLOR, IntPtr.Zero, (IntPtr)(long)DotNetColorToProgressBarColor(newColor));
        }

        /// <summary>
        /// Converts a color to the value that PBM_SETBARCOLOR expects.
        /// </summary>
        private uint DotNetColorToProgressBarColor(Color color)
        {
            if (color == Color.Transparent)
            {
                // Transparent is sent as CLR_DEFAULT, so the bar returns to its default color.
                return CLR_DEFAULT;
            }

            // ToWin32 drops alpha and packs the color as 0x00BBGGRR, so pure red becomes
            // 0x000000FF.
            return (uint)ColorTranslator.ToWin32(color);
        }

        // Method to change the state using the API
        private void SetState(ProgressBarState state)
        {
            // Send the message to change the progress bar's show state
            NativeMethods.SendMessage(progressBar.Handle, PBM_SETSTATE, (IntPtr)state, IntPtr.Zero);
        }

        #endregion Private Methods
    }
}
