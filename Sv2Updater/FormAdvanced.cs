/*
 * Builds a dialog from one progress indicator control and acts on that control's device. The
 * constructor reads the device type once to choose the local or remote side of the board. It then
 * fills the PCB and subsystem labels from the matching properties. Both button handlers pass that
 * same choice to the device.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sv2Updater
{
    /// <summary>
    /// Advanced dialog for the single device of one row. It shows board identity and offers reboot
    /// and factory reset.
    /// </summary>
    public class FormAdvanced : Form
    {
        public DeviceProgressIndicatorControl deviceProgressIndicatorControl;
        /// <summary>
        /// Computed once in the constructor, so a later change to DeviceType does not affect an
        /// open dialog.
        /// </summary>
        public bool isLocal;

        public FormAdvanced(DeviceProgressIndicatorControl deviceProgressIndicatorControl)
        {
            this.deviceProgressIndicatorControl = deviceProgressIndicatorControl;
            // The check ignores case, so a type such as "tx-unit" counts as local. An empty
            // DeviceType gives false, and a null one throws.
            isLocal = deviceProgressIndicatorControl.DeviceType.ToUpperInvariant().Contains("TX");
            // Creates the controls, so the text assignments below would throw if moved above this
            // call.
            InitializeComponent();
            buttonReboot.Text = Matrox.MatroxCommon.GetResourceString("RebootName");
            buttonFactoryReset.Text = Matrox.MatroxCommon.GetResourceString("FactoryResetName");
            // Device must already be assigned, or this line throws.
            labelPcbValue.Text = isLocal ? deviceProgressIndicatorControl.Device.PcbNumber : deviceProgressIndicatorControl.Device.RemotePcbNumber;
            labelSubSysIdValue.Text = isLocal ? deviceProgressIndicatorControl.Device.SubsysID : deviceProgressIndicatorControl.Device.RemoteSubsysID;
            labelXmlValue.Text = "null";
        }

        private void buttonReboot_Click(object sender, EventArgs e)
        {
            // Only the second argument depends on this form. The first and third are always false
            // here.
            deviceProgressIndicatorControl.Device.Reboot(false, isLocal, false);
        }

        private void buttonFactoryReset_Click(object sender, EventArgs e)
        {
            // Factory reset runs only after the user answers Yes. Reboot has no confirmation.
            if (MessageBox.Show(Matrox.MatroxCommon.GetResourceString("FactoryResetMessage"), Matrox.MatroxCommon.GetResourceString("FactoryResetName"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // Uses the same local or remote choice as Reboot, so both act on the side whose
                // identity is shown.
                deviceProgressIndicatorControl.Device.Reset(isLocal, false);
            }
        }

        #region Designer

        private System.ComponentModel.IContainer components;
        private TabPage TabPageGeneral;
        private Button buttonReboot;
        private Button buttonFactoryReset;
        private Button buttonCertificateInformation;
        private Label labelPCB;
        private Label labelPcbValue;
        private TabControl TabControl;
        private Label labelSubSysIdValue;
        private Label labelSubSysID;
        private Label labelXmlValue;
        private Label labelXML;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended while children are added and resumed at the end, so positions are
        /// computed once rather than after every addition.
        /// </summary>
        private void InitializeComponent()
        {
            this.TabPageGeneral = new TabPage();
            this.labelSubSysIdValue = new Label();
            this.labelSubSysID = new Label();
            this.labelXmlValue = new Label();
            this.labelXML = new Label();
            this.buttonReboot = new Button();
            this.buttonFactoryReset = new Button();
            this.buttonCertificateInformation = new Button();
            this.labelPCB = new Label();
            this.labelPcbValue = new Label();
            this.TabControl = new TabControl();
            this.TabPageGeneral.SuspendLayout();
            this.TabControl.SuspendLayout();
            this.SuspendLayout();

            this.TabPageGeneral.Controls.Add(this.labelSubSysIdValue);
            this.TabPageGeneral.Controls.Add(this.labelSubSysID);
            this.TabPageGeneral.Controls.Add(this.labelXmlValue);
            this.TabPageGeneral.Controls.Add(this.labelXML);
            this.TabPageGeneral.Controls.Add(this.buttonReboot);
            this.TabPageGeneral.Controls.Add(this.buttonFactoryReset);
            this.TabPageGeneral.Controls.Add(this.buttonCertificateInformation);
            this.TabPageGeneral.Controls.Add(this.labelPCB);
            this.TabPageGeneral.Controls.Add(this.labelPcbValue);
            this.TabPageGeneral.Location = new Point(4, 22);
            this.TabPageGeneral.Name = "TabPageGeneral";
            this.TabPageGeneral.Padding = new Padding(3);
            this.TabPageGeneral.Size = new Size(363, 487);
            this.TabPageGeneral.TabIndex = 0;
            this.TabPageGeneral.Text = "General";
            this.TabPageGeneral.UseVisualStyleBackColor = true;

            this.labelSubSysIdValue.AutoSize = true;
            this.labelSubSysIdValue.Location = new Point(133, 50);
            this.labelSubSysIdValue.Name = "labelSubSysIdValue";
            this.labelSubSysIdValue.Size = new Size(23, 13);
            this.labelSubSysIdValue.TabIndex = 27;
            this.labelSubSysIdValue.Text = "null";

            this.labelSubSysID.AutoSize = true;
            this.labelSubSysID.Location = new Point(6, 50);
            this.labelSubSysID.Name = "labelSubSysID";
            this.labelSubSysID.Size = new Size(80, 13);
            this.labelSubSysID.TabIndex = 26;
            this.labelSubSysID.Text = "LabelSubSysID";

            this.labelXmlValue.AutoSize = true;
            this.labelXmlValue.Location = new Point(133, 72);
            this.labelXmlValue.Name = "labelXmlValue";
            this.labelXmlValue.Size = new Size(23, 13);
            this.labelXmlValue.TabIndex = 25;
            this.labelXmlValue.Text = "null";

            this.labelXML.AutoSize = true;
            this.labelXML.Location = new Point(6, 72);
            this.labelXML.Name = "labelXML";
            this.labelXML.Size = new Size(55, 13);
            this.labelXML.TabIndex = 24;
            this.labelXML.Text = "LabelXML";

            this.buttonReboot.Location = new Point(9, 126);
            this.buttonReboot.Name = "buttonReboot";
            this.buttonReboot.Size = new Size(133, 34);
            this.buttonReboot.TabIndex = 23;
            this.buttonReboot.Text = "ButtonReboot";
            this.buttonReboot.UseVisualStyleBackColor = true;
            this.buttonReboot.Click += new EventHandler(this.buttonReboot_Click);

            this.buttonFactoryReset.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.buttonFactoryReset.Location = new Point(207, 126);
            this.buttonFactoryReset.Name = "buttonFactoryReset";
            this.buttonFactoryReset.Size = new Size(133, 34);
            this.buttonFactoryReset.TabIndex = 22;
            this.buttonFactoryReset.Text = "ButtonFactoryReset";
            this.buttonFactoryReset.UseVisualStyleBackColor = true;
            this.buttonFactoryReset.Click += new EventHandler(this.buttonFactoryReset_Click);

            this.buttonCertificateInformation.Anchor = AnchorStyles.None;
            this.buttonCertificateInformation.Enabled = false;
            this.buttonCertificateInformation.FlatAppearance.BorderSize = 0;
            this.buttonCertificateInformation.FlatStyle = FlatStyle.Flat;
            this.buttonCertificateInformation.ForeColor = SystemColors.Control;
            this.buttonCertificateInformation.Location = new Point(319, 90);
            this.buttonCertificateInformation.Name = "buttonCertificateInformation";
            this.buttonCertificateInformation.Size = new Size(21, 18);
            this.buttonCertificateInformation.TabIndex = 3;
            this.buttonCertificateInformation.UseVisualStyleBackColor = false;
            this.buttonCertificateInformation.Visible = false;

            this.labelPCB.AutoSize = true;
            this.labelPCB.Location = new Point(6, 28);
            this.labelPCB.Name = "labelPCB";
            this.labelPCB.Size = new Size(54, 13);
            this.labelPCB.TabIndex = 1;
            this.labelPCB.Text = "LabelPCB";

            this.labelPcbValue.AutoSize = true;
            this.labelPcbValue.Location = new Point(133, 28);
            this.labelPcbValue.Name = "labelPcbValue";
            this.labelPcbValue.Size = new Size(23, 13);
            this.labelPcbValue.TabIndex = 4;
            this.labelPcbValue.Text = "null";

            this.TabControl.Controls.Add(this.TabPageGeneral);
            this.TabControl.Location = new Point(12, 12);
            this.TabControl.Name = "TabControl";
            this.TabControl.SelectedIndex = 0;
            this.TabControl.Size = new Size(371, 513);
            this.TabControl.TabIndex = 11;

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(396, 535);
            this.Controls.Add(this.TabControl);
            this.Name = "FormAdvanced";
            this.Text = "FormAdvanced";
            this.TabPageGeneral.ResumeLayout(false);
            this.TabPageGeneral.PerformLayout();
            this.TabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
