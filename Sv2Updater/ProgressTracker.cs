/*
 * Keeps one DeviceProgressIndicatorControl row per identifier in a FlowLayoutPanel, plus an
 * optional main bar for the overall progress. AddItem creates a row on the panel's UI thread, or
 * updates an existing row with the same identifier. The setters find the first row with a matching
 * identifier and change it. UpdateItem reads color and completion from the sign and range of the
 * percent it is given, updates that row's bar, and then averages every row's bar into the main
 * bar, capped at 99. A static ReaderWriterLockSlim guards the row list. Writers are the
 * list-changing methods; other methods take read locks even when they change row properties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using static Matrox.MatroxSv2FirmwareComponents;

namespace Sv2Updater
{
    public class ProgressTracker
    {
        #region Constructors

        /// <summary>
        /// A null bar leaves the tracker without a main indicator. The container must not be null,
        /// because Initialize calls Controls.Clear on it straight away.
        /// </summary>
        public ProgressTracker(ProgressBar mainProgressBar, FlowLayoutPanel container)
        {
            if (mainProgressBar != null)
            {
                mainProgressIndicator = new ProgressIndicator(mainProgressBar);
            }

            progressListContainer = container;

            Initialize();
        }

        private ProgressTracker()
        {
        }

        #endregion Constructors

        #region Public Methods        

        /// <summary>
        /// Clears the panel directly rather than through Invoke, then empties the list under the
        /// write lock. The main bar's reset to 0 is queued onto its UI thread.
        /// </summary>
        public void Initialize()
        {
            if (mainProgressIndicator != null)
            {
                mainProgressIndicator.PercentComplete = 0;
            }

            percentComplete = 0;

            progressListContainer.Controls.Clear();

            deviceProgressIndicatorControlListLocker.EnterWriteLock();

            deviceProgressIndicatorControlList.Clear();

            deviceProgressIndicatorControlListLocker.ExitWriteLock();
        }

        /// <summary>
        /// Only the first row with this identifier changes; an unknown identifier does nothing.
        /// </summary>
        public void SelectItem(string identifier, bool selected)
        {
            deviceProgressIndicatorControlListLocker.EnterReadLock();

            foreach (DeviceProgressIndicatorControl i in deviceProgressIndicatorControlList)
            {
                if (i.Identifier == identifier)
                {
                    i.IsSelected = selected;

                    break;
                }
            }

            deviceProgressIndicatorControlListLocker.ExitReadLock();
        }

        /// <summary>
        /// If newIdentifier already belongs to another row, later lookups hit whichever of the two
        /// comes first in the list.
        /// </summary>
        public void ChangeIdentifier(string identifier, string newIdentifier)
        {
            deviceProgressIndicatorControlListLocker.EnterReadLock();

            foreach (DeviceProgressIndicatorControl i in deviceProgressIndicatorControlList)
            {
                if (i.Identifier == identifier)
                {
                    i.Identifier = newIdentifier;

                    break;
                }
            }

            deviceProgressIndicatorControlListLocker.ExitReadLock();
        }

        /// <summary>
        /// Returns 0 when there are no rows.
        /// </summary>
        public int SelectedCount
        {
            get
            {
                int count = 0;

                deviceProgressIndicatorControlListLocker.EnterReadLock();

                foreach (DeviceProgressIndicatorControl i in deviceProgressIndicatorControlList)
                {
                    if (i.IsSelected == true)
                    {
                        count++;
                    }
                }

                deviceProgressIndicatorControlListLocker.ExitReadLock();

                return count;
            }
        }

        /// <summary>
        /// Only the first matching row is updated; an unknown identifier is ignored.
        /// </summary>
        public void SetVersion(string identifier, string version)
        {
            deviceProgressIndicatorControlListLocker.EnterReadLock();

            foreach (DeviceProgressIndicatorControl i in deviceProgressIndicatorControlList)
            {
                if (i.Identifier == identifier)
                {
                    i.Version = version;

                    break;
                }
            }

            deviceProgressIndicatorControlListLocker.ExitReadLock();
        }

        public void SetDeviceType(string identifier, string deviceType)
        {
            deviceProgressIndicatorControlListLocker.EnterReadLock();

            foreach (DeviceProgressIndicatorControl i in deviceProgressIndicatorControlList)
            {
                if (i.Identifier == identifier)
                {
                    i.DeviceType = deviceType;

                    break;
                }
            }

            deviceProgressIndicatorControlListLocker.ExitReadLock();
        }

        /// <summary>
        /// Replaces only the row's Device. The row's FileContents is left as it was, unlike in
        /// AddItem.
        /// </summary>
        public void SetDevice(string identifier, UsbUpdaterClient device)
        {
            deviceProgressIndicatorControlListLocker.EnterReadLock();

            foreach (DeviceProgressIndicatorControl i in deviceProgressIndicatorControlList)
            {
                if (i.Identifier == identifier)
                {
                    i.Device = device;                    

                    break;
                }
            }

            deviceProgressIndicatorControlListLocker.ExitReadLock();
        }

        /// <summary>
        /// Returns true when a new row is created. It returns false when a row with this identifier
        /// already exists; that row's Device and FileContents are then overwritten, with null for
        /// any argument left out.
        /// </summary>
        public bool AddItem(string identifier, UsbUpdaterClient device = null, UpdatePackageContents fileContents = null)
        {
            bool result = true;

            deviceProgressIndicatorControlListLocker.EnterReadLock();

            foreach (DeviceProgressIndicatorControl i in deviceProgressIndicatorControlList)
            {
                if (i.Identifier == identifier)
                {
                    i.Device = device;
                    i.FileContents = fileContents;
                    result = false;

                    break;
                }
            }

            // The read lock is released before the Invoke because AddControlToContainer takes the
            // write lock. If this is called on the UI thread, Invoke runs inline, and entering the
            // write lock while still holding the read lock would throw.
            deviceProgressIndicatorControlListLocker.ExitReadLock();

            if (result == true)
            {
                // Invoke is synchronous, so the row is already in the list when AddItem returns
                // true.
                progressListContainer.Invoke(new MethodInvoker(() =>
                {
                    AddControlToContainer(identifier, device, fileContents);
                }));
            }

            return result;
        }

        /// <summary>
        /// The empty identifier matches no row unless one was added with an empty identifier. So
        /// the call only recomputes the overall percentage from the bars as they stand.
        /// </summary>
        public void Update()
        {
            UpdateItem(string.Empty, 0, string.Empty);
        }

        /// <summary>
        /// Reads percentComplete as a code. -1 leaves the row's bar alone. Below -100 means grey at
        /// |p+100|, so -150 shows grey at 50. From -100 to -2 means red at |p|, so -40 shows red at
        /// 40 and -100 shows red at 100. Exactly 100 means green. Anything else keeps the default
        /// color, and values above 100 are clamped to 100.
        /// </summary>
        public void UpdateItem(string identifier, int percentComplete, string statusText)
        {
            // Skipping an empty list avoids a division by zero in the average below.
            if (deviceProgressIndicatorControlList.Count > 0)
            {
                int overallPercentComplete = 0;

                deviceProgressIndicatorControlListLocker.EnterReadLock();

                foreach (DeviceProgressIndicatorControl i in deviceProgressIndicatorControlList)
                {
                    if (i.Identifier == identifier)
                    {
                        // Polls every 100 ms until the row's ProgressIndicator exists, while still
                        // holding the read lock, so any writer waits until the polling ends.
                        while (i.ProgressIndicator == null)
                        {
                            System.Threading.Thread.Sleep(100);
                        }

                        Color progressBarColor = Color.FromArgb(193, 163, 0);

                        if (percentComplete != -1)
                        {
                            if (percentComplete < -100)
                            {
                                progressBarColor = Color.FromArgb(141, 143, 141);
                                percentComplete = System.Math.Abs(percentComplete + 100);
                            }
                            else if (percentComplete < 0)
                            {
                                progressBarColor = Color.FromArgb(255, 0, 0);
                                percentComplete = System.Math.Abs(percentComplete);
                            }
                            else if (percentComplete == 100)
                            {
                                progressBarColor = Color.Green;
                            }           

                            // Every value that reaches 100, whether green, red, grey or clamped,
                            // shows the status label in the bar color.
                            if (percentComplete >= 100)
                            {
                                i.ShowStatusLabel(progressBarColor, statusText);
                                percentComplete = 100;
                            }
                            else
                            {
                                i.HideStatusLabel();
                            }

                            // Both calls are queued onto the bar's UI thread, so the bar changes
                            // after this line returns.
                            i.ProgressIndicator.PercentComplete = percentComplete;
                            i.ProgressIndicator.SetProgressBarColor(progressBarColor);
                        }

                        // Status text is kept only when non-blank and the final value is 100; a -1
                        // call never stores it.
                        if (!string.IsNullOrWhiteSpace(statusText) &&
                            percentComplete == 100)
                        {
                            i.StatusText = statusText;
                        }
                        
                    }

                    // A row with no indicator yet adds nothing to the sum but still counts in the
                    // divisor.
                    if (i.ProgressIndicator != null) { 
                        // Reads the bar's current Value. The update above was queued with
                        // BeginInvoke, so the sum may still include the value from before that
                        // update.
                        overallPercentComplete += i.ProgressIndicator.PercentComplete;
                    }
                }

                deviceProgressIndicatorControlListLocker.ExitReadLock();

                // Integer division truncates; rows at 100, 50 and 0 give 150 / 3 = 50.
                overallPercentComplete /= deviceProgressIndicatorControlList.Count;

                // The cap means the main bar never reaches 100 from the average; all rows at 100
                // still give 99.
                if (overallPercentComplete > 99)
                {
                    overallPercentComplete = 99;
                }

                this.percentComplete = overallPercentComplete;

                if (mainProgressIndicator != null)
                {
                    mainProgressIndicator.PercentComplete = overallPercentComplete;
                }
            }
        }

        #endregion Public Methods

        #region Private Fields

        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ProgressIndicator mainProgressIndicator;
        private FlowLayoutPanel progressListContainer;
        /// <summary>
        /// Static, so every ProgressTracker instance shares this one lock. SupportsRecursion lets a
        /// thread enter again a lock it already holds.
        /// </summary>
        private static ReaderWriterLockSlim deviceProgressIndicatorControlListLocker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Rows stay in the order they were added, and every lookup takes the first row with a
        /// matching identifier.
        /// </summary>
        private List<DeviceProgressIndicatorControl> deviceProgressIndicatorControlList = new List<DeviceProgressIndicatorControl>();
        private int percentComplete;

        #endregion Private Fields

        #region Private Methods 

        /// <summary>
        /// Runs on the panel's UI thread through AddItem's Invoke. The write lock covers the list
        /// add and the panel add together.
        /// </summary>
        private void AddControlToContainer(string identifier, UsbUpdaterClient device, UpdatePackageContents fileContents)
        {
            deviceProgressIndicatorControlListLocker.EnterWriteLock();

            DeviceProgressIndicatorControl control = new DeviceProgressIndicatorControl(identifier, false);
            control.Device = device;
            control.FileContents = fileContents;            

            deviceProgressIndicatorControlList.Add(control);

            try
            {
                progressListContainer.Controls.Add(control);
            }
            catch (Exception exception)
            {
                // If adding to the panel fails, the row stays in the list, so it is still counted
                // and found by identifier.
                Log.Debug("Invoking AddControlToContainer threw an exception:", exception);
            }

            deviceProgressIndicatorControlListLocker.ExitWriteLock();
        }

        #endregion Private Methods
    }
}
