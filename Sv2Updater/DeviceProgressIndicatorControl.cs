/*
 * One row of device update state: identifier, type and version labels, a progress bar wrapped by a
 * ProgressIndicator, a colored status label laid over the bar, and a small edit button. Setters
 * and the status methods post their label changes with BeginInvoke, so worker threads can call
 * them once the control's handle exists. The constructor writes labels directly because no handle
 * exists yet, and Load builds ProgressIndicator, which stays null until then. Assigning Device may
 * reveal the edit button that opens FormAdvanced for this row.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using log4net;

using static Matrox.MatroxSv2FirmwareComponents;

namespace Sv2Updater
{
    public class DeviceProgressIndicatorControl : UserControl
    {
        #region Declarations

        protected static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private string statusText;
        private bool enableVisualStyles;
        private UsbUpdaterClient device;
        private string identifier;
        private string deviceType;
        private string version;

        private ToolTip toolTip = new ToolTip();

        #endregion

        #region Constructors

        public DeviceProgressIndicatorControl(string identifier, bool enableVisualStyles = false)
        {
            InitializeComponent();
            this.identifier = identifier;
            labelIdentifier.Text = identifier;
            deviceType = string.Empty;
            labelDeviceType.Text = string.Empty;
            this.enableVisualStyles = enableVisualStyles;
        }

        private DeviceProgressIndicatorControl()
        {
        }

        #endregion

        #region Properties

        public ProgressIndicator ProgressIndicator { get; set; }

        /// <summary>
        /// Each setter stores the value at once but posts the label change; BeginInvoke throws if
        /// the handle does not exist yet, and these setters do not catch it. DeviceType is shown
        /// with a prefix, so "X" displays as "- X".
        /// </summary>
        public string Identifier { get => identifier; set { identifier = value; BeginInvoke((MethodInvoker)(() => SetLabelText(labelIdentifier, identifier))); } }
        public string DeviceType { get => deviceType; set { deviceType = value; BeginInvoke((MethodInvoker)(() => SetLabelText(labelDeviceType, "- " + deviceType))); } }

        public string Version { get => version; set { version = value; BeginInvoke((MethodInvoker)(() => SetLabelText(labelVersion, version))); } }

        /// <summary>
        /// Only stores the text; the label itself changes through ShowStatusLabel.
        /// </summary>
        public string StatusText { get => statusText; set { if (statusText != value) { statusText = value; } } }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Device can be set only once. Any later assignment is ignored while the field is
        /// non-null. Setting it shows the button that opens FormAdvanced for this row when the
        /// AllowAdvancedForm resource reads true.
        /// </summary>
        public UsbUpdaterClient Device { get => device; set { if (device == null) { device = value; if (value != null && bool.TryParse(Matrox.MatroxCommon.GetResourceString("AllowAdvancedForm"), out bool allow) && allow) { BeginInvoke((MethodInvoker)(() => buttonEdit.Visible = buttonEdit.Enabled = true)); } } } }

        public UpdatePackageContents FileContents { get; set; }

        public bool UpdateError { get; set; }

        #endregion

        #region UI Methods

        /// <summary>
        /// Exceptions from BeginInvoke, such as a missing or destroyed handle, are swallowed so the
        /// caller is not interrupted.
        /// </summary>
        public void HideStatusLabel()
        {
            try
            {
                BeginInvoke((MethodInvoker)(() => SetStatusLabelVisibility(false)));
            }
            catch { }
        }

        public void ShowStatusLabel(Color newColor, string statusText)
        {
            try
            {
                // Three delegates are posted in this order and run in it on the UI thread, so the
                // label becomes visible only after it has its new color and text.
                BeginInvoke((MethodInvoker)(() => SetStatusLabelColor(newColor)));
                BeginInvoke((MethodInvoker)(() => SetStatusLabelText(statusText)));
                BeginInvoke((MethodInvoker)(() => SetStatusLabelVisibility(true)));
            }
            catch { }
        }
        private void SetStatusLabelText(string text)
        {
            labelUpdateStatus.Text = text;
        }

        private void SetStatusLabelVisibility(bool visible)
        {
            labelUpdateStatus.Visible = visible;
        }

        private void SetStatusLabelColor(Color newColor)
        {
            labelUpdateStatus.BackColor = newColor;
        }

        #endregion

        #region Events

        private void DeviceProgressIndicator_Load(object sender, EventArgs e)
        {
            // Unless visual styles were requested, the bar's window theme is set with empty
            // strings; a failure here is ignored so loading continues.
            if (!enableVisualStyles)
            {
                try
                {
                    NativeMethods.SetWindowTheme(progressBar.Handle, string.Empty, string.Empty);
                }
                catch { }
            }

            ProgressIndicator = new ProgressIndicator(progressBar);

            toolTip.AutoPopDelay = 10000;
            toolTip.InitialDelay = 500;
            toolTip.ReshowDelay = 500;
            toolTip.ShowAlways = true;
        }

        private void SetBackColor(Color color)
        {
            BackColor = color;
        }

        private void progressBar_Click(object sender, EventArgs e)
        {
            IsSelected = !IsSelected;
        }

        private void SetLabelText(Label label, string text)
        {
            label.Text = text;
        }

        /// <summary>
        /// Static, so one value is shared by every row.
        /// </summary>
        public static string LabelSerialNumber { get; set; }
        public static string LabelAddress { get; set; }
        public static string LabelVersion { get; set; }

        #endregion

        /// <summary>
        /// Reachable only after the Device setter made the button visible and enabled; the dialog
        /// is modal over this row.
        /// </summary>
        private void buttonEdit_Click(object sender, EventArgs e)
        {

            var f = new FormAdvanced(this);
            f.ShowDialog(this);
        }

        #region Designer

        private System.ComponentModel.IContainer components;
        private Label labelIdentifier;
        private ProgressBar progressBar;
        private Label labelVersion;
        private Label labelUpdateStatus;
        private Label labelDeviceType;
        private Button buttonEdit;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// labelUpdateStatus sits inside the progress bar's area (238,7 within 231,4 to 433,24) and
        /// is added to Controls before the bar, which puts it in front; buttonEdit starts hidden
        /// and disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelIdentifier = new Label();
            this.progressBar = new ProgressBar();
            this.labelVersion = new Label();
            this.labelUpdateStatus = new Label();
            this.labelDeviceType = new Label();
            this.buttonEdit = new Button();
            this.SuspendLayout();

            this.labelIdentifier.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelIdentifier.Location = new Point(6, 4);
            this.labelIdentifier.Name = "labelIdentifier";
            this.labelIdentifier.Size = new Size(81, 22);
            this.labelIdentifier.TabIndex = 0;
            this.labelIdentifier.Text = "Identifier";
            this.labelIdentifier.TextAlign = ContentAlignment.MiddleCenter;

            this.progressBar.ForeColor = Color.Green;
            this.progressBar.Location = new Point(231, 4);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new Size(202, 20);
            this.progressBar.TabIndex = 1;

            this.labelVersion.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.labelVersion.Location = new Point(111, 3);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new Size(109, 23);
            this.labelVersion.TabIndex = 2;
            this.labelVersion.TextAlign = ContentAlignment.MiddleCenter;

            this.labelUpdateStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelUpdateStatus.BackColor = Color.Green;
            this.labelUpdateStatus.ForeColor = Color.White;
            this.labelUpdateStatus.Location = new Point(238, 7);
            this.labelUpdateStatus.Name = "labelUpdateStatus";
            this.labelUpdateStatus.Size = new Size(184, 14);
            this.labelUpdateStatus.TabIndex = 4;
            this.labelUpdateStatus.TextAlign = ContentAlignment.MiddleCenter;

            this.labelDeviceType.AutoSize = true;
            this.labelDeviceType.Location = new Point(74, 10);
            this.labelDeviceType.Name = "labelDeviceType";
            this.labelDeviceType.Size = new Size(31, 13);
            this.labelDeviceType.TabIndex = 5;
            this.labelDeviceType.Text = "Type";

            this.buttonEdit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonEdit.BackColor = Color.Transparent;
            this.buttonEdit.BackgroundImageLayout = ImageLayout.Stretch;
            this.buttonEdit.Enabled = false;
            this.buttonEdit.FlatAppearance.BorderSize = 0;
            this.buttonEdit.Location = new Point(436, 5);
            this.buttonEdit.Margin = new Padding(0);
            this.buttonEdit.Name = "buttonEdit";
            this.buttonEdit.Size = new Size(18, 18);
            this.buttonEdit.TabIndex = 10;
            this.buttonEdit.UseVisualStyleBackColor = false;
            this.buttonEdit.Visible = false;
            this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BorderStyle = BorderStyle.Fixed3D;
            this.Controls.Add(this.buttonEdit);
            this.Controls.Add(this.labelDeviceType);
            this.Controls.Add(this.labelVersion);
            this.Controls.Add(this.labelIdentifier);
            this.Controls.Add(this.labelUpdateStatus);
            this.Controls.Add(this.progressBar);
            this.Name = "DeviceProgressIndicatorControl";
            this.Size = new Size(457, 32);
            this.Load += new EventHandler(this.DeviceProgressIndicator_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }

}
