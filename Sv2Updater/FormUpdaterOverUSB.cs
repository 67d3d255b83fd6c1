/*
 * Finds USB HID units, lists each unit and any remote unit behind it, and updates firmware or
 * pulls log archives from them. Load validates the package list, the EULA and the policy settings,
 * then starts a detection thread that spawns one DeviceLocated thread per unit path. A shared
 * counter, guarded by a reader-writer lock, shows when all of those threads have reported. The
 * last thread to report enables the buttons, and WaitForDetectionToComplete holds the command-line
 * modes (automatic update, log copy, reboot) until that point. Updates run on a BackgroundWorker
 * with one thread per selected row, and progress comes back through ProgressReport as "id: text"
 * messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Matrox;
using static Matrox.MatroxSv2FirmwareComponents;
using Newtonsoft.Json;
using UsbHid.USB;
using UsbHid.USB.Classes;

namespace Sv2Updater {
   public partial class FormUpdaterOverUSB : Form {
      /// <summary>
      /// Directory of the running executable, including its trailing separator. Package files are
      /// read from it, and in copy-logs mode the logs are written into it.
      /// </summary>
      private string sourceFolder;
      /// <summary>
      /// Package entries whose signatures passed in Load; the same list is handed to every
      /// UsbUpdaterClient.
      /// </summary>
      private List<UpdatePackageContents> fileContentsList;
      private ProgressTracker progressTracker;
      /// <summary>
      /// Zero both before detection adds to it and after every DeviceLocated thread has finished,
      /// so WaitForDetectionToComplete also waits for buttonUpdate to become enabled.
      /// </summary>
      private volatile int detectionThreadCount = 0;
      /// <summary>
      /// Guards detectionThreadCount, which counts every DeviceLocated thread before the first starts;
      /// each decrements it when done.
      /// </summary>
      private ReaderWriterLockSlim detectionThreadCountLocker = new ReaderWriterLockSlim();
      /// <summary>
      /// Set by buttonUpdate_Click on the UI thread, cleared by the worker, and read by
      /// OnFormClosing to decide whether to warn before closing.
      /// </summary>
      private volatile bool updateInProgress = false;
      /// <summary>
      /// Set by an argument like /U=A and passed to every UsbUpdaterClient.
      /// </summary>
      private bool updateAllSelectedComponents = false;
      /// <summary>
      /// Set by an argument starting with /G. Detection then clicks Update itself, both prompts are
      /// skipped, and the process exits with the update result.
      /// </summary>
      private bool automaticallyStartUpdate = false;
      /// <summary>
      /// Set by /rebootrx and /reboottx; when no earlier mode applies, detection hands off to
      /// Reboot.
      /// </summary>
      private bool rebootRX = false;
      private bool rebootTX = false;
      /// <summary>
      /// Wraps progressBarLogs; GetDeviceLogs raises its percentage for each copied file.
      /// </summary>
      private ProgressIndicator progressIndicatorLogs;
      /// <summary>
      /// Replaced before each interactive log run and cancelled through the Cancel state of
      /// buttonGetLogs; GetDeviceLogs checks its token between steps.
      /// </summary>
      private CancellationTokenSource logCancellationTokenSource;
      /// <summary>
      /// Set by /copylogs: logs go to sourceFolder with no dialogs and the app exits afterward. Its
      /// inverse is passed to each UsbUpdaterClient.
      /// </summary>
      private bool copyLogsThenExit = false;
      public FormUpdaterOverUSB() {
         Resources = MatroxCommon.GetLocalizedResourcesOld();
         this.Icon = (Icon)MatroxCommon.GetResourceObject("MainIcon", CultureInfo.CurrentUICulture);
         DeviceProgressIndicatorControl.LabelSerialNumber = MatroxCommon.GetResourceString("LabelSerialNumber");
         DeviceProgressIndicatorControl.LabelAddress = MatroxCommon.GetResourceString("LabelAddress");
         DeviceProgressIndicatorControl.LabelVersion = MatroxCommon.GetResourceString("LabelVersion");
         // Captions set inside InitializeComponent are overwritten by the localized strings that
         // follow.
         InitializeComponent();
         this.Text = MatroxCommon.GetResourceString("UpdaterOverUSBTitle");
         buttonUpdate.Text = MatroxCommon.GetResourceString("Update");
         labelSerialNumberColumn.Text = MatroxCommon.GetResourceString("SerialNumber");
         labelVersionColumn.Text = MatroxCommon.GetResourceString("Version");
         labelStatusColumn.Text = MatroxCommon.GetResourceString("Status");
         buttonGetLogs.Text = MatroxCommon.GetResourceString("ButtonGetLogs");
         // Must follow InitializeComponent, because progressBarLogs is created there.
         progressIndicatorLogs = new ProgressIndicator(progressBarLogs);
         // Created here so the first log run can Dispose it before making a fresh one.
         logCancellationTokenSource = new CancellationTokenSource();
      }

      void FormUpdaterOverUSB_Load(object sender, EventArgs e) {
         // Created before the detection thread starts, because every DeviceLocated and
         // ProgressReport call goes through it.
         progressTracker = new ProgressTracker(null, flowLayoutPanelDeviceList);
         // Keeps everything up to and including the last separator, so "C:\Tools\Updater.exe"
         // gives "C:\Tools\".
         sourceFolder = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
         MatroxSv2FirmwareComponents mc = new MatroxSv2FirmwareComponents();
         fileContentsList = mc.ReadContentsFile(sourceFolder);
         SignatureValidator signatureValidator = new SignatureValidator();
         bool firstFound = false;
         // A path that starts with two backslashes is a network share path; running from one shows
         // a warning and requests exit.
         if (sourceFolder.StartsWith("\\\\")) {
            // Display a message to the user
            MessageBox.Show(MatroxCommon.GetResourceString("ErrorNetworkExecution"),
               MatroxCommon.GetResourceString("NetworkUpdaterTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            Application.Exit();
         }

         // Check if /U=A is set in the command line. This indicates we need to select all components.
         string[] arguments = Environment.GetCommandLineArgs();
         // Index 0 is the executable, so parsing starts at 1. Each argument is split on '=' and
         // lowercased, so "/U=All" yields command "/u" and value "all", which selects every
         // component. Arguments without '=' match /g and /ex by prefix and /copylogs, /reboottx
         // and /rebootrx exactly; anything else is ignored.
         for (int i = 1; i < arguments.Length; i++) {
            var args = arguments[i].Split('=');
            string command = args[0].ToLower();
            if (args.Length > 1) {
               if (command.StartsWith("/u")) {
                  if (args[1].ToLower().StartsWith("a")) {
                     updateAllSelectedComponents = true;
                  }
               }
            } else {
               if (command.StartsWith("/g")) {
                  automaticallyStartUpdate = true;
               } else if (command.StartsWith("/ex")) {
                  UsbUpdaterClient.extraLogging = true;
               } else if (command == "/copylogs") {
                  copyLogsThenExit = true;
               } else if (command == "/reboottx") {
                  rebootTX = true;
               } else if (command == "/rebootrx") {
                  rebootRX = true;
               }
            }
         }

         // Walks backward so RemoveAt never shifts an entry not yet visited. Entries failing the
         // signature check are dropped. Because of the reverse walk, the title gets the version of
         // the last entry in list order that has a non-blank DevicePath.
         for (int i = (fileContentsList.Count-1); i > -1; i--) {
            if (signatureValidator.VerifySignature(fileContentsList[i].FileName) == false) { // File signature not valid
                fileContentsList.RemoveAt(i);
             } else {
               if (firstFound == false && !string.IsNullOrWhiteSpace(fileContentsList[i].DevicePath)) {
                  this.Text += " " + fileContentsList[i].Version.ToString(); // Get the version of the first device only.
                  firstFound = true;
               }
            }
         }

         // An empty list after signature filtering means no usable package, which leads to the
         // invalid-package message.
         if (fileContentsList.Count > 0) {
            bool eulaRequired = false;
            foreach (UpdatePackageContents contents in fileContentsList) {
               if (contents.RequiresEula) {
                  eulaRequired = true;
                  break;
               }
            }
            // Both file names are relative, so they resolve against the current working directory,
            // not sourceFolder. If EULA.rtf is absent, accepted stays false and the exit branch
            // runs, exactly as for a refusal.
            if (eulaRequired && !File.Exists("EULA_ACCEPTED.txt")) { // EULA not yet accepted
               bool accepted = false;
               if (File.Exists("EULA.rtf")) { // If EULA file not found, continue w/o displaying it.
                  var formEula = new FormEula(Resources);
                  // ShowDialog returns only after the dialog closes, so Accepted holds the user's
                  // choice on the next line.
                  Invoke(new MethodInvoker(() => formEula.ShowDialog(this)));
                  accepted = formEula.Accepted;
               }
               if (accepted) {
                  // Once this marker file exists, later runs skip the prompt.
                  StreamWriter sw = File.AppendText("EULA_ACCEPTED.txt");
                  sw.WriteLine("YES");
                  sw.Close();
               } else {
                  Application.Exit();
               }
            }
            // Verify group policies.
            int denyRemovableStorageA = GetRegistryDwordValue(@"HKEY_CURRENT_USER\Software\Policies\Microsoft\Windows\RemovableStorageDevices", "Deny_All");
            int denyRemovableStorageB = GetRegistryDwordValue(@"KKEY_LOCAL_MACHINE\Software\Policies\Microsoft\Windows\RemovableStorageDevices", "Deny_All");

            int denyRemovableStorageBlockDeviceClassA_Read = GetRegistryDwordValue(@"HKEY_CURRENT_USER\Software\Policies\Microsoft\Windows\RemovableStorageDevices\{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}", "Deny_Read");
            int denyRemovableStorageBlockDeviceClassB_Read = GetRegistryDwordValue(@"KKEY_LOCAL_MACHINE\Software\Policies\Microsoft\Windows\RemovableStorageDevices\{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}", "Deny_Read");
            int denyRemovableStorageBlockDeviceClassA_Write = GetRegistryDwordValue(@"HKEY_CURRENT_USER\Software\Policies\Microsoft\Windows\RemovableStorageDevices\{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}", "Deny_Write");
            int denyRemovableStorageBlockDeviceClassB_Write = GetRegistryDwordValue(@"KKEY_LOCAL_MACHINE\Software\Policies\Microsoft\Windows\RemovableStorageDevices\{53f5630d-b6bf-11d0-94f2-00a0c91efb8b}", "Deny_Write");

            if (denyRemovableStorageA == 1 || denyRemovableStorageB == 1 ||
               denyRemovableStorageBlockDeviceClassA_Read == 1 || denyRemovableStorageBlockDeviceClassB_Read == 1 ||
               denyRemovableStorageBlockDeviceClassA_Write == 1 || denyRemovableStorageBlockDeviceClassB_Write == 1) {
               MessageBox.Show(MatroxCommon.GetResourceString("ErrorGroupPolicy"),
                  this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
               Application.Exit();
            }

         } else {
            MessageBox.Show(MatroxCommon.GetResourceString("ErrorInvalidPackage"),
               this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            Application.Exit();
         }

         // Detection runs on its own thread so the window stays responsive while it polls for
         // units.
         Thread deviceDetect = new Thread(new ThreadStart(() => DeviceDetectionThread()));
         deviceDetect.Start();
      }

      /// <summary>
      /// Returns true when any selected row would receive a package older than its installed
      /// version. Hyphens become dots before parsing, so "4-6-1" compares as 4.6.1; a device at
      /// 4.7.0 against package 4.6.1 sets the flag.
      /// </summary>
      private bool VerifySelectedDevicesDowngrade() {
         bool downgrade = false;
         foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls) {
            // A parse failure skips only that row.
            try { // Ignore any error that may happen comparing versions.
               if (control.Device.updatePackage == null) {
                  continue;
               }
               // A package version containing a letter ends the whole scan, keeping the result
               // gathered so far.
               if (control.Device.updatePackage.Version.Any(Char.IsLetter)) {
                  break;
               }
               if (control.IsSelected) {
                  Version deviceVersion = null;
                  if (Version.TryParse(control.Device.Version.Replace('-', '.'), out deviceVersion)) {
                     downgrade |= (new Version(control.Device.updatePackage.Version.Replace('-', '.')) < deviceVersion);
                  }
                  // The remote unit is compared only when it also needs an update and has its own
                  // package.
                  if (control.Device.RemoteDeviceStatus == UsbUpdaterClient.Status.RequiresUpdate && control.Device.remoteUpdatePackage != null) {
                     Version remoteDeviceVersion = null;
                     if (Version.TryParse(control.Device.RemoteVersion.Replace('-', '.'), out remoteDeviceVersion)) {
                        downgrade |= (new Version(control.Device.remoteUpdatePackage.Version.Replace('-', '.')) < remoteDeviceVersion);
                     }
                  }
               }
            } catch {
            }
         }
         return downgrade;
      }
      // For ex. keyPath: HKEY_CURRENT_USER\Software\Policies\Microsoft\Windows\CurrentVersion\Explorer\MyKey
      private int GetRegistryDwordValue(string keyPath, string valueName) {
         // Returns 0 when the key, the value or the parse is missing, or when anything throws. For
         // "HKEY_CURRENT_USER\Software\Policies\X" the root is "HKEY_CURRENT_USER" and subKey is
         // "Software". The Substring then skips both names plus two separators, leaving
         // "Policies\X", which is opened under subKey.
         int result = 0;
         try {
            string[] keyList = keyPath.Split('\\');
            string rootKey = keyList[0];
            string subKey = keyList[1];
            keyPath = keyPath.Substring(rootKey.Length + subKey.Length + 2);
            Microsoft.Win32.RegistryKey registryKey = null;
            // Only the two root spellings in the cases are handled; any other root leaves
            // registryKey null and the result 0.
            switch (rootKey) {
               case "HKEY_CURRENT_USER":
                  // Passing true requests write access; if that is refused, the exception is
                  // caught and the result stays 0.
                  registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey, true);
                  break;
               case "KKEY_LOCAL_MACHINE":
                  registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey, true);
                  break;
            }
            if (registryKey != null) {
               Microsoft.Win32.RegistryKey rk = registryKey.OpenSubKey(keyPath, true);
               if (rk != null) {
                  object valueObj = rk.GetValue(valueName);
                  if (valueObj != null) {
                     // The value is converted through its string form, so a DWORD reads as its
                     // decimal text and non-numeric text leaves 0.
                     int.TryParse(valueObj.ToString(), out result);
                  }
               }
            }
         } catch (Exception ) {
         }
         return result;
      }

      /// <summary>
      /// Runs on its own thread after detection and acts only on primary rows. With /rebootrx the
      /// remote unit is rebooted through the primary's client, but only if a remote was found. The
      /// process then exits with code 0.
      /// </summary>
      private void Reboot() {
         WaitForDetectionToComplete();
         foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls) {
            if (control.Device.SerialNumber == control.Identifier) { // Avoid slave device
               if (rebootRX) {
                  if (control.Device.RemoteDeviceStatus != UsbUpdaterClient.Status.NotFound) {
                     control.Device.Reboot(false, false, false);
                  }
               }
               if (rebootTX) {
                  control.Device.Reboot(false, true, false);
               }
            }
         }
         Environment.Exit(0);
      }

      private void CopyLogsThenExit() {
         // The button is enabled only when every unit reported service version 9 or later.
         // Otherwise this method returns without copying anything and the window stays open.
         WaitForDetectionToComplete();
         if (buttonGetLogs.Enabled) {
            Invoke(new MethodInvoker(() => buttonGetLogs_Click(this, new EventArgs())));
         }
      }

      /// <summary>
      /// Polls every 500 ms until at least one unit is found, showing the search message followed
      /// by one to three dots.
      /// </summary>
      private void DeviceDetectionThread() {
         string MessageUsbSearch = MatroxCommon.GetResourceString("MessageUsbSearch");
         int dotCount = 1;
         while (DeviceDiscovery.numberOfDevicesFound == 0) {
            DeviceDiscovery.FindHidDevices(6378, 29);
            if (DeviceDiscovery.numberOfDevicesFound == 0) {
               Invoke(new MethodInvoker(() => SetControlText(labelUsbSearch, MessageUsbSearch + new String('.', dotCount))));
               Invoke(new MethodInvoker(() => SetControlVisible(labelUsbSearch, true)));
               // The dot count cycles 1, 2, 3, 1 and so on.
               if(++dotCount > 3) {
                 dotCount = 1;
               }
               Thread.Sleep(500);
            }
         }
         Invoke(new MethodInvoker(() => SetControlVisible(labelUsbSearch, false)));
         if (DeviceDiscovery.numberOfDevicesFound > 0) {
            detectionThreadCountLocker.EnterWriteLock();
            // Adds the number of units found, matching the DeviceLocated threads about to start.
            detectionThreadCount += DeviceDiscovery.numberOfDevicesFound;
            detectionThreadCountLocker.ExitWriteLock();
            for (int i = 0; i < DeviceDiscovery.numberOfDevicesFound; i++) {
               int indexCopy = i;
               // indexCopy gives each lambda its own index; capturing i would let a thread read a
               // later value. Starts are staggered by 100 ms.
               Thread deviceLocated = new Thread(new ThreadStart(() => DeviceLocated(DeviceDiscovery.listOfDevicePathNames[indexCopy])));
               deviceLocated.Start();
               Thread.Sleep(100);
            }
         }

         // After the waits, the three command-line modes are exclusive and tried in order:
         // automatic update, then copy logs, then reboot.
         Thread.Sleep(2000);
         WaitForDetectionToComplete();

         if (automaticallyStartUpdate) {
            // Invoke runs the click handler on the UI thread, as a real click would.
            Invoke(new MethodInvoker(() => buttonUpdate_Click(this, new EventArgs())));
         } else if (copyLogsThenExit) {
            Thread copyLogsThread = new Thread(new ThreadStart(() => CopyLogsThenExit()));
            copyLogsThread.Start();
         } else if (rebootTX || rebootRX) {
            Thread rebootThread = new Thread(new ThreadStart(() => Reboot()));
            rebootThread.Start();
         }
      }

      /// <summary>
      /// Polls every 200 ms until the counter reaches zero, then until buttonUpdate is enabled,
      /// which the last DeviceLocated thread does. A final 500 ms pause follows.
      /// </summary>
      private void WaitForDetectionToComplete() {
         bool detectionThreadsFinished = false;
         while (!detectionThreadsFinished) {
            Thread.Sleep(200);
            detectionThreadCountLocker.EnterReadLock();
            detectionThreadsFinished = (detectionThreadCount > 0)? false:true;
            detectionThreadCountLocker.ExitReadLock();
         }
         while (!buttonUpdate.Enabled) {
            Thread.Sleep(200);  // Wait for button to be enabled, indicating updated data.
         }
         Thread.Sleep(500);
      }

      /// <summary>
      /// Starts one thread per selected row: by default it unlocks the device, and with updateUI it
      /// only clears the selection. It then waits at most 3000 checks of 10 ms each, about 30
      /// seconds, and returns even if threads are still running.
      /// </summary>
      private void ReleaseAllDevices(bool updateUI = false) {
         List<Thread> taskList = new List<Thread>();
         foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls) {
            if (control.IsSelected) {
               Thread releaseThread;
               if (updateUI) { // This comes from the reboot thread that needs to display message to user.
                  releaseThread = new Thread(new ThreadStart(() => { control.IsSelected = false; }));
               } else {
                  releaseThread = new Thread(new ThreadStart(() => control.Device.Unlock()));
               }
               releaseThread.Start();
               taskList.Add(releaseThread);
               Thread.Sleep(10);
            }
         }
         bool finished = false;
         int totalWait = 3000;
         while (!finished && totalWait-- > 0) {
            finished = true;
            foreach (Thread task in taskList) {
               if (task.IsAlive) {
                  finished = false;
                  break;
               }
            }
            Thread.Sleep(10);
         }
      }

      /// <summary>
      /// During an update the user may cancel the close. Otherwise the selected devices are
      /// unlocked and Environment.Exit ends the process.
      /// </summary>
      protected override void OnFormClosing(FormClosingEventArgs e) {
         bool isOk = true;
         if (updateInProgress) {
            if (MessageBox.Show(MatroxCommon.GetResourceString("WarnCloseDuringUpdate"),
               string.Empty, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel) {
               e.Cancel = true;
               isOk = false;
            }
         }

         if (isOk) {
            ReleaseAllDevices();
            base.OnFormClosing(e);
            try {
               Environment.Exit(0);
            } catch { }
         }
      }

      /// <summary>
      /// Runs once per detected unit path, on its own thread. The client's SerialNumber, Version
      /// and DeviceStatus fill one row. A remote unit gets its own row, keyed by
      /// RemoteSerialNumber, that shares the same client. Rows needing an update are preselected.
      /// </summary>
      private void DeviceLocated(string devicePath) {
         // The last argument is false in copy-logs mode.
         UsbUpdaterClient usbUpdater = new UsbUpdaterClient(devicePath, sourceFolder, fileContentsList, new UpdateDelegate(ProgressReport), Resources, updateAllSelectedComponents, !copyLogsThenExit);
         progressTracker.SetDevice(usbUpdater.SerialNumber, usbUpdater);
         progressTracker.SetVersion(usbUpdater.SerialNumber, usbUpdater.Version);

         switch (usbUpdater.DeviceStatus) {
            case UsbUpdaterClient.Status.RequiresUpdate: {
                  progressTracker.SelectItem(usbUpdater.SerialNumber, true);
                  // Known statuses show at 100 percent with a localized text; any other status
                  // shows at -100 with the status name.
                  progressTracker.UpdateItem(usbUpdater.SerialNumber, 100, MatroxCommon.GetResourceString("UpdateRequiredStatus"));
                  break;
               }
            case UsbUpdaterClient.Status.UpToDate: {
                  progressTracker.UpdateItem(usbUpdater.SerialNumber, 100, MatroxCommon.GetResourceString("UpdatedStatus"));
                  break;
               }
            default: {
                  progressTracker.UpdateItem(usbUpdater.SerialNumber, -100, usbUpdater.DeviceStatus.ToString());
                  break;
               }
         }

         // A remote row is added only when the client found a remote unit.
         if (usbUpdater.RemoteDeviceStatus != UsbUpdaterClient.Status.NotFound) {
            progressTracker.SetDevice(usbUpdater.RemoteSerialNumber, usbUpdater);
            progressTracker.SetVersion(usbUpdater.RemoteSerialNumber, usbUpdater.RemoteVersion);
            switch (usbUpdater.RemoteDeviceStatus) {
               case UsbUpdaterClient.Status.RequiresUpdate: {
                     progressTracker.SelectItem(usbUpdater.SerialNumber, true);
                     progressTracker.UpdateItem(usbUpdater.RemoteSerialNumber, 100, MatroxCommon.GetResourceString("UpdateRequiredStatus"));
                     break;
                  }
               case UsbUpdaterClient.Status.UpToDate: {
                     progressTracker.UpdateItem(usbUpdater.RemoteSerialNumber, 100, MatroxCommon.GetResourceString("UpdatedStatus"));
                     break;
                  }
               default: {
                     progressTracker.UpdateItem(usbUpdater.RemoteSerialNumber, -100, usbUpdater.RemoteDeviceStatus.ToString());
                     break;
                  }
            }
         }

         // The decrement and the read happen under one write lock, so exactly one thread sees zero
         // and runs the final step.
         detectionThreadCountLocker.EnterWriteLock();
         detectionThreadCount--;
         int currentCount = detectionThreadCount;
         detectionThreadCountLocker.ExitWriteLock();
         // In the final step, Update is relabeled Close when no row is selected. Get Logs shows
         // only if every row's service version is at least 9. buttonUpdate is enabled last, which
         // is the signal WaitForDetectionToComplete waits for.
         if (currentCount == 0) {
            bool firmwareToUpdate = false;
            bool canGetLogsV9 = true;
            foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls) {
               if (control.IsSelected) {
                  firmwareToUpdate = true;
                  break;
               }
            }
            foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls) {
               if (control.Device.UsbServiceVersion.CurrentVersion < 9) {
                  canGetLogsV9 = false;
                  break;
               }
            }

            if (canGetLogsV9) {
               Invoke(new MethodInvoker(() => SetControlEnabled(buttonGetLogs, true)));
               Invoke(new MethodInvoker(() => SetControlVisible(buttonGetLogs, true)));
            }
            if (!firmwareToUpdate) {
               Invoke(new MethodInvoker(() => SetControlText(buttonUpdate, MatroxCommon.GetResourceString("Close"))));
            }
            Invoke(new MethodInvoker(() => SetControlEnabled(buttonUpdate, true)));
         }
      }

      /// <summary>
      /// The button doubles as Close: with no row selected it ends the process. Otherwise the user
      /// confirms any downgrade and then the update warning; automatic mode skips both prompts.
      /// </summary>
      private void buttonUpdate_Click(object sender, EventArgs e) {
         bool normalUpdateButtonText = true;
         foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls) {
            if (control.IsSelected) {
               normalUpdateButtonText = false;
               break;
            }
         }
         if (!normalUpdateButtonText) {
            if (!automaticallyStartUpdate) {
               if (VerifySelectedDevicesDowngrade() == true) {
                  if (MessageBox.Show(MatroxCommon.GetResourceString("WarningDowngrade"),
                     MatroxCommon.GetResourceString("DowngradeTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No) {
                     return;
                  }
               }
            }

            bool startUpdate = true;
            if (!automaticallyStartUpdate) {
               if (MessageBox.Show(MatroxCommon.GetResourceString("UpdateFromHostWarning"),
                MatroxCommon.GetResourceString("UpdaterOverUSBTitle"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information)
                == DialogResult.Cancel) {
                  startUpdate = false;
               }
            }
            if (startUpdate) {
               // Buttons are disabled and updateInProgress is set before the worker starts, so
               // closing during the update triggers the warning.
               buttonUpdate.Enabled = false;
               buttonGetLogs.Enabled = false;
               updateInProgress = true;
               backgroundWorkerUpdateFirmware.RunWorkerAsync();
            }
         } else {
            Environment.Exit(0);
         }
      }

      /// <summary>
      /// Runs on the BackgroundWorker thread. Starts one update thread per selected row, 100 ms
      /// apart, then checks once a second until all have ended.
      /// </summary>
      private void backgroundWorkerUpdateFirmware_DoWork(object sender, DoWorkEventArgs e) {
         List<Thread> taskList = new List<Thread>();
         foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls) {
            if (control.IsSelected) {
               // Each row is reset to 1 percent with empty status text before its thread starts.
               progressTracker.UpdateItem(control.Device.SerialNumber, 1, string.Empty);
               control.ProgressIndicator.PercentComplete = 0;
               Thread taskThread = new Thread(new ThreadStart(() => control.Device.StartUpdateProcess()));
               taskThread.Start();
               taskList.Add(taskThread);
               Thread.Sleep(100);
            }
         }
         bool finished = false;
         while (!finished) {
            Thread.Sleep(1000);
            finished = true;
            foreach (Thread task in taskList) {
               if (task.IsAlive) {
                  finished = false;
                  break;
               }
            }
         }
         // A selected row whose local or remote status is UpdateProcessFailed counts as a failure.
         // Selections are cleared, so the next click on the button closes the app.
         bool someTasksFailed = false;
         foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls) {
            if (control.IsSelected) {
               if (control.Device.DeviceStatus == UsbUpdaterClient.Status.UpdateProcessFailed ||
                  control.Device.RemoteDeviceStatus == UsbUpdaterClient.Status.UpdateProcessFailed) {
                  someTasksFailed = true;
               }
               control.IsSelected = false; // Nothing more to update
            }
         }

         Invoke(new MethodInvoker(() => SetControlText(buttonUpdate, MatroxCommon.GetResourceString("Close"))));
         Invoke(new MethodInvoker(() => SetControlEnabled(buttonUpdate, true)));
         updateInProgress = false;
         // In automatic mode the exit code is 1 if any update failed, else 0.
         if (automaticallyStartUpdate) {
            Environment.Exit(someTasksFailed? 1:0);
         }
      }

      /// <summary>
      /// Callback given to each client; expects "id: text". For "ABC: ADDITEM" the id is "ABC", and
      /// the text starts two characters after the colon, giving "ADDITEM".
      /// </summary>
      private void ProgressReport(int percentComplete, string message) {
         int separatorPos = message.IndexOf(':');
         string id = message.Substring(0, separatorPos);
         string statusMessage = message.Substring(separatorPos + 2);

         // Determine the type of device (TX/RX) from the device Ids returned by HWPortal
         if (statusMessage.Contains(MatroxCommon.GetResourceString("DeviceIdentifiedAs"))) {
            // "7517" in the text marks the row RX, and "7514" or "7519" marks it TX; any other
            // text leaves the type unchanged.
            string type = string.Empty;
            if (statusMessage.Contains("7517")) {
               type = "RX";
            } else if (statusMessage.Contains("7514") || statusMessage.Contains("7519")) {
               type = "TX";
            }
            if (!string.IsNullOrWhiteSpace(type)) {
               progressTracker.SetDeviceType(id, type);
            }
         }
         
         // ADDITEM creates a row, and UPDATED=v sets that row's version. Both clear the text, so
         // nothing is logged and UpdateItem receives null.
         if (statusMessage == "ADDITEM") {
            progressTracker.AddItem(id);
            statusMessage = null; // Nothing else to do for this operation.
         } else if (statusMessage.StartsWith("UPDATED=")) {
            string version = statusMessage.Split('=')[1];
            progressTracker.SetVersion(id, version);
            statusMessage = null; // Nothing else to do for this operation.
         }

         // Any other text is written to the console, with the percentage appended when it is not
         // negative. It is also appended with a timestamp to "<id>.log" in the current directory;
         // logging errors are ignored.
         if (!string.IsNullOrWhiteSpace(statusMessage)) {
            string logMessage = message + ((percentComplete >= 0)? "  (" + percentComplete.ToString() + "%)" : "");
            try {
               Console.WriteLine(logMessage);
               StreamWriter sw = File.AppendText(id + ".log");
               sw.WriteLine(DateTime.Now.ToString() + ": " + statusMessage);
               sw.Close();
            } catch (Exception ) {
            }
         }
         progressTracker.UpdateItem(id, percentComplete, statusMessage);
      }

      /// <summary>
      /// These small setters serve as Invoke targets, so background threads change controls on the
      /// UI thread.
      /// </summary>
      void SetControlText(Control control, string text) {
         control.Text = text;
      }

      void SetControlEnabled(Control control, bool enabled) {
         control.Enabled = enabled;
      }

      void SetControlVisible(Control control, bool visible) {
         control.Visible = visible;
      }

      /// <summary>
      /// The caption picks the mode: while it shows the Get Logs text, a click starts a run;
      /// otherwise it shows Cancel and a click cancels the running one. In copy-logs mode, logs go
      /// to sourceFolder synchronously and the app then exits.
      /// </summary>
      private void buttonGetLogs_Click(object sender, EventArgs e) {
         if (buttonGetLogs.Text == MatroxCommon.GetResourceString("ButtonGetLogs")) {
            buttonUpdate.Enabled = false;
            buttonGetLogs.Enabled = false;
            bool getLogs = false;
            string folderPath = null;
            if (copyLogsThenExit) {
               folderPath = sourceFolder;
               getLogs = true;
            } else {
               FolderBrowserDialog folderBrowser = new FolderBrowserDialog();
               folderBrowser.Description = MatroxCommon.GetResourceString("DownloadDeviceLogs");
               if (folderBrowser.ShowDialog() == DialogResult.OK) {
                  folderPath = folderBrowser.SelectedPath;
                  getLogs = true;
               }
            }
            if (getLogs) {
               if (copyLogsThenExit) {
                  buttonGetLogs.Enabled = false;
                  GetDeviceLogs(folderPath);
               } else {
                  // The old source is disposed and replaced so an earlier cancel cannot stop the
                  // new run. The token given to StartNew only prevents a start; the running method
                  // checks the token itself.
                  logCancellationTokenSource.Dispose();
                  logCancellationTokenSource = new CancellationTokenSource();
                  Task.Factory.StartNew(() => GetDeviceLogs(folderPath), logCancellationTokenSource.Token);
                  buttonGetLogs.Text = MatroxCommon.GetResourceString("Cancel");
               }
            } else {
               buttonUpdate.Enabled = true;
               buttonGetLogs.Enabled = true;
            }
            // Re-enabled so the Cancel caption can be clicked while the task runs.
            buttonGetLogs.Enabled = true;
         } else {
            // Stays disabled until GetDeviceLogs ends and restores the buttons and the caption.
            buttonGetLogs.Enabled = false;
            progressIndicatorLogs.PercentComplete = 0;
            progressBarLogs.Visible = false;
            logCancellationTokenSource.Cancel();
         }

         if (copyLogsThenExit) {
            Application.Exit();
         }
      }

      /// <summary>
      /// Works in five passes over primary rows: lock and request zip files, reboot units that
      /// cannot mount storage in standard mode, wait for them, copy the zip files from each mounted
      /// drive, then reboot those units back and unlock. Split archives are merged afterward and a
      /// summary is shown. Cancellation stops the work at the next check, and the buttons are
      /// restored in either case.
      /// </summary>
      private void GetDeviceLogs(string folderPath) {
         try {
            Invoke(new MethodInvoker(() => SetControlVisible(progressBarLogs, true)));
            List<DeviceProgressIndicatorControl> matroxDevices = new List<DeviceProgressIndicatorControl>();
            foreach (DeviceProgressIndicatorControl control in flowLayoutPanelDeviceList.Controls) {
               if (control.Device.SerialNumber == control.Identifier) {
                  matroxDevices.Add(control);
               }
            }

            // First pass: lock all device and request creation of zip file(s)
            foreach (DeviceProgressIndicatorControl control in matroxDevices) {
               // Only unselected rows are locked here, and only those are unlocked at the end.
               if (control.IsSelected == false) { // Lock non selected devices
                  control.Device.Lock(true, true, true);
               }
            }
            foreach (DeviceProgressIndicatorControl control in matroxDevices) {
               logCancellationTokenSource.Token.ThrowIfCancellationRequested();
               control.Device.CreateLogZipFiles();
            }

            // Second pass to check if all the requests completed
            logCancellationTokenSource.Token.ThrowIfCancellationRequested();
            bool rebootRequired = false;
            foreach (DeviceProgressIndicatorControl control in matroxDevices) {
               if (control.Device.CanMountStorageDeviceInStandard == false) { // Boot wasn't in expert mode.
                  logCancellationTokenSource.Token.ThrowIfCancellationRequested();
                  // Units are rebooted here with a first argument of true, and back in pass five
                  // with false.
                  control.Device.Reboot(true, true, false);
                  rebootRequired = true;
               }
            }

            // Third pass to ensure all devices are now booted in expert mode after reboot
            logCancellationTokenSource.Token.ThrowIfCancellationRequested();
            bool rebootCompleted = false;
            if (rebootRequired) {
               // A fixed 45-second wait comes before polling starts.
               System.Threading.Thread.Sleep(45000); // wait for 45s for BM and RM devices to completely reboot
               bool canGetAllBootPaths = false;
               // Polls with no limit until every unit reconnects and reports a /dev boot path,
               // waiting a second after a unit that doesn't reconnect; only cancellation ends it
               // early. rebootCompleted stays true only if all report "/dev/mmcblk0p1". Otherwise
               // nothing is copied and the no-logs message follows.
               while (!canGetAllBootPaths) {
                  logCancellationTokenSource.Token.ThrowIfCancellationRequested();
                  canGetAllBootPaths = true;
                  rebootCompleted = true;
                  foreach (DeviceProgressIndicatorControl control in matroxDevices) {
                     logCancellationTokenSource.Token.ThrowIfCancellationRequested();
                     if (control.Device.Reconnect()) {
                        string getBootPath;
                        if (control.Device.GetBootPath(out getBootPath, true) == 0 && !string.IsNullOrWhiteSpace(getBootPath)) {
                           if (getBootPath.StartsWith("/dev/")) {
                              if (getBootPath != "/dev/mmcblk0p1") {
                                 rebootCompleted = false;
                              }
                           } else {
                              canGetAllBootPaths = false;
                              break;
                           }
                        } else {
                           canGetAllBootPaths = false;
                           break;
                        }
                     } else {
                        canGetAllBootPaths = false;
                        System.Threading.Thread.Sleep(1000); // wait a second before asking again
                        break;
                     }
                  }
               }
            } else {
              rebootCompleted = true;
            }

            // Fourth pass: Find the drive with the zip files and copy them over
            logCancellationTokenSource.Token.ThrowIfCancellationRequested();
            List<string> logFileBaseList = new List<string>();
            if (rebootCompleted) {
               logCancellationTokenSource.Token.ThrowIfCancellationRequested();
               // Each copied file adds (int)(100 / total LogZipFileCount) percent. With a total of
               // 3, each adds 33, so the bar ends at 99.
               double totalAmountOfWork = 0;
               foreach (DeviceProgressIndicatorControl control in matroxDevices) {
                  totalAmountOfWork += control.Device.LogZipFileCount;
               }
               double amountOfWork = (1.0/totalAmountOfWork) * 100.0;
               foreach (DeviceProgressIndicatorControl control in matroxDevices) {
                  for (int i = 0; i < control.Device.LogZipFileCount; i++) { // First attempt (as of v4.6), only the new device sends a version > 1, so it should be device number 0.
                     control.Device.MountDriveWithZipFiles(i);
                     logCancellationTokenSource.Token.ThrowIfCancellationRequested();
                     DriveInfo[] drives = DriveInfo.GetDrives(); // Force a refresh of the list, otherwise the device can be missing even if it's there (Windows Classic issue?)
                     logCancellationTokenSource.Token.ThrowIfCancellationRequested();
                     // The drive search follows the refresh of the drive list.
                     var storageDrive = control.Device.FindStorageDrive(true, 0);
                     logCancellationTokenSource.Token.ThrowIfCancellationRequested();
                     // The pattern "*.zip*" matches whole archives as well as numbered parts such
                     // as "x.zip.001".
                     var fileList = Directory.GetFiles(storageDrive.RootDirectory.ToString(), "*.zip*");
                     foreach (string file in fileList) {
                        string fileName = file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                        string destinationFile = Path.Combine(folderPath, fileName);
                        File.Copy(file, destinationFile, true);
                        control.Device.DismountStorageDevice(); // Still manual for now
                        // We need to retain the full zip file name for later, only once.
                        if (fileName.EndsWith(".zip")) { // This is the usual file ending it should sorted first
                           logFileBaseList.Add(fileName);
                        } else { // Have to remove the last 4 characters (.nnn)
                           fileName = fileName.Substring(0, fileName.Length - 4);
                           if (!logFileBaseList.Contains(fileName)) {
                              logFileBaseList.Add(fileName);
                           }
                        }
                        progressIndicatorLogs.PercentComplete += (int)amountOfWork;
                     }
                  }
               }
               logCancellationTokenSource.Token.ThrowIfCancellationRequested();
               // Fifth and final pass: Reset devices to normal mode
               rebootRequired = false;
               foreach (DeviceProgressIndicatorControl control in matroxDevices) {
                  logCancellationTokenSource.Token.ThrowIfCancellationRequested();
                  // Units rebooted for log access are rebooted back. After 45 s they are polled
                  // once a second until each one reconnects.
                  if (control.Device.CanMountStorageDeviceInStandard == false) { // Need to reset to default boot mode
                     control.Device.Reboot(false, true, false);
                     rebootRequired = true;
                  }
               }
               if (rebootRequired) {
                  bool rebootComplete = false;
                  System.Threading.Thread.Sleep(45000); // wait for 45s for BM and RM devices to completely reboot
                  rebootComplete = false;
                  while (!rebootComplete) {
                     logCancellationTokenSource.Token.ThrowIfCancellationRequested();
                     rebootComplete = true;
                     foreach (DeviceProgressIndicatorControl control in matroxDevices) {
                        if (!control.Device.Reconnect()) {
                           rebootComplete = false;
                           System.Threading.Thread.Sleep(1000); // wait a second before asking again
                           break;
                        }
                     }
                  }
               }
               // Only the rows locked in the first pass are unlocked.
               foreach (DeviceProgressIndicatorControl control in matroxDevices) {
                  if (control.IsSelected == false) {
                     control.Device.Unlock();
                  }
               }
            }

            // For each base name with a ".001" part, that part is renamed to the base name. Later
            // parts, ".002", ".003" and so on, are appended in order and each is deleted after
            // copying. PadLeft gives three digits, and the first missing number ends the merge.
            if (logFileBaseList.Count > 0) {
               foreach (string logFileBase in logFileBaseList) {
                  string logFileToMerge = Path.Combine(folderPath, logFileBase);
                  if (File.Exists(logFileToMerge + ".001")) {
                     File.Move(logFileToMerge + ".001", logFileToMerge);
                     using (Stream destination = new FileStream(logFileToMerge, FileMode.Append, FileAccess.Write, FileShare.None)) {
                        int fileCount = 2;
                        while (true) {
                           string fileName = logFileToMerge + "." + fileCount.ToString().PadLeft(3, '0');
                           if (!File.Exists(fileName)) {
                              break;
                           }
                           using (Stream source = File.OpenRead(fileName)) {
                              source.CopyTo(destination);
                           }
                           File.Delete(fileName);
                           fileCount++;
                        }
                     }
                  }
               }
               progressIndicatorLogs.PercentComplete = 0;
               Invoke(new MethodInvoker(() => SetControlVisible(progressBarLogs, false)));
               // Builds a newline-separated list of archive names for the summary form, which is
               // skipped in copy-logs mode.
               string logFileList = "\n";
               foreach (string file in logFileBaseList) {
                  logFileList += file + "\n";
               }
               FormLogsComplete formLogsCompleted = new FormLogsComplete(folderPath, logFileList);
               if (!copyLogsThenExit) {
                  Invoke(new MethodInvoker(() => formLogsCompleted.ShowDialog(this)));
               }
               formLogsCompleted.Dispose();
            } else if (!copyLogsThenExit) {
               Invoke(new MethodInvoker(() => MessageBox.Show(MatroxCommon.GetResourceString("MessageGetLogsFailed"),
                  string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Error)));
            }
         } catch (TaskCanceledException ) { // User pressed "Cancel"
         } catch (OperationCanceledException ) {
         }
         // Runs after success or cancellation and restores both buttons and the Get Logs caption.
         Invoke(new MethodInvoker(() => SetControlEnabled(buttonGetLogs, true)));
         Invoke(new MethodInvoker(() => SetControlEnabled(buttonUpdate, true)));
         Invoke(new MethodInvoker(() => SetControlText(buttonGetLogs, MatroxCommon.GetResourceString("ButtonGetLogs"))));
      }

      /// <summary>
      /// Set once in the constructor and passed to FormEula and to each UsbUpdaterClient.
      /// </summary>
      public ResourceManager Resources { get; private set; }
   }
}
