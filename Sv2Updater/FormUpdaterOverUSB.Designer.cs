namespace Sv2Updater {
   partial class FormUpdaterOverUSB {
      private System.ComponentModel.IContainer components = null;

      protected override void Dispose(bool disposing) {
         if (disposing && (components != null)) {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      private void InitializeComponent() {
         this.labelSerialNumberColumn = new System.Windows.Forms.Label();
         this.labelVersionColumn = new System.Windows.Forms.Label();
         this.labelStatusColumn = new System.Windows.Forms.Label();
         this.flowLayoutPanelDeviceList = new System.Windows.Forms.FlowLayoutPanel();
         this.buttonUpdate = new System.Windows.Forms.Button();
         this.backgroundWorkerUpdateFirmware = new System.ComponentModel.BackgroundWorker();
         this.buttonGetLogs = new System.Windows.Forms.Button();
         this.progressBarLogs = new System.Windows.Forms.ProgressBar();
         this.labelUsbSearch = new System.Windows.Forms.Label();
         this.SuspendLayout();
         // 
         // labelSerialNumberColumn
         // 
         this.labelSerialNumberColumn.AutoSize = true;
         this.labelSerialNumberColumn.Location = new System.Drawing.Point(24, 9);
         this.labelSerialNumberColumn.Name = "labelSerialNumberColumn";
         this.labelSerialNumberColumn.Size = new System.Drawing.Size(92, 13);
         this.labelSerialNumberColumn.TabIndex = 22;
         this.labelSerialNumberColumn.Text = "labelSerialNumber";
         // 
         // labelVersionColumn
         // 
         this.labelVersionColumn.AutoSize = true;
         this.labelVersionColumn.Location = new System.Drawing.Point(149, 9);
         this.labelVersionColumn.Name = "labelVersionColumn";
         this.labelVersionColumn.Size = new System.Drawing.Size(64, 13);
         this.labelVersionColumn.TabIndex = 21;
         this.labelVersionColumn.Text = "labelVersion";
         // 
         // labelStatusColumn
         // 
         this.labelStatusColumn.AutoSize = true;
         this.labelStatusColumn.Location = new System.Drawing.Point(333, 9);
         this.labelStatusColumn.Name = "labelStatusColumn";
         this.labelStatusColumn.Size = new System.Drawing.Size(59, 13);
         this.labelStatusColumn.TabIndex = 20;
         this.labelStatusColumn.Text = "labelStatus";
         // 
         // flowLayoutPanelDeviceList
         // 
         this.flowLayoutPanelDeviceList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
         this.flowLayoutPanelDeviceList.AutoScroll = true;
         this.flowLayoutPanelDeviceList.BackColor = System.Drawing.SystemColors.ControlLightLight;
         this.flowLayoutPanelDeviceList.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
         this.flowLayoutPanelDeviceList.Location = new System.Drawing.Point(13, 22);
         this.flowLayoutPanelDeviceList.Name = "flowLayoutPanelDeviceList";
         this.flowLayoutPanelDeviceList.Size = new System.Drawing.Size(466, 341);
         this.flowLayoutPanelDeviceList.TabIndex = 19;
         this.flowLayoutPanelDeviceList.WrapContents = false;
         // 
         // buttonUpdate
         // 
         this.buttonUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.buttonUpdate.Enabled = false;
         this.buttonUpdate.Location = new System.Drawing.Point(374, 375);
         this.buttonUpdate.Name = "buttonUpdate";
         this.buttonUpdate.Size = new System.Drawing.Size(105, 22);
         this.buttonUpdate.TabIndex = 23;
         this.buttonUpdate.Text = "ButtonUpdate";
         this.buttonUpdate.UseVisualStyleBackColor = true;
         this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
         // 
         // backgroundWorkerUpdateFirmware
         // 
         this.backgroundWorkerUpdateFirmware.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerUpdateFirmware_DoWork);
         // 
         // buttonGetLogs
         // 
         this.buttonGetLogs.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
         this.buttonGetLogs.Enabled = false;
         this.buttonGetLogs.Location = new System.Drawing.Point(13, 375);
         this.buttonGetLogs.Name = "buttonGetLogs";
         this.buttonGetLogs.Size = new System.Drawing.Size(115, 22);
         this.buttonGetLogs.TabIndex = 24;
         this.buttonGetLogs.Text = "ButtonGetLogs";
         this.buttonGetLogs.UseVisualStyleBackColor = true;
         this.buttonGetLogs.Visible = false;
         this.buttonGetLogs.Click += new System.EventHandler(this.buttonGetLogs_Click);
         // 
         // progressBarLogs
         // 
         this.progressBarLogs.Location = new System.Drawing.Point(14, 396);
         this.progressBarLogs.Name = "progressBarLogs";
         this.progressBarLogs.Size = new System.Drawing.Size(113, 8);
         this.progressBarLogs.TabIndex = 26;
         this.progressBarLogs.Visible = false;
         // 
         // labelUsbSearch
         // 
         this.labelUsbSearch.Anchor = System.Windows.Forms.AnchorStyles.None;
         this.labelUsbSearch.AutoSize = true;
         this.labelUsbSearch.BackColor = System.Drawing.SystemColors.ControlLightLight;
         this.labelUsbSearch.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.labelUsbSearch.Location = new System.Drawing.Point(135, 177);
         this.labelUsbSearch.Name = "labelUsbSearch";
         this.labelUsbSearch.Size = new System.Drawing.Size(128, 21);
         this.labelUsbSearch.TabIndex = 0;
         this.labelUsbSearch.Text = "labelUsbSearch";
         this.labelUsbSearch.Visible = false;
         // 
         // FormUpdaterOverUSB
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(491, 409);
         this.Controls.Add(this.labelUsbSearch);
         this.Controls.Add(this.progressBarLogs);
         this.Controls.Add(this.buttonGetLogs);
         this.Controls.Add(this.buttonUpdate);
         this.Controls.Add(this.labelSerialNumberColumn);
         this.Controls.Add(this.labelVersionColumn);
         this.Controls.Add(this.labelStatusColumn);
         this.Controls.Add(this.flowLayoutPanelDeviceList);
         this.MaximizeBox = false;
         this.MinimumSize = new System.Drawing.Size(507, 200);
         this.Name = "FormUpdaterOverUSB";
         this.Text = "UpdaterOverUSB";
         this.Load += new System.EventHandler(this.FormUpdaterOverUSB_Load);
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      private System.Windows.Forms.Label labelSerialNumberColumn;
      private System.Windows.Forms.Label labelVersionColumn;
      private System.Windows.Forms.Label labelStatusColumn;
      private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelDeviceList;
      private System.Windows.Forms.Button buttonUpdate;
      private System.ComponentModel.BackgroundWorker backgroundWorkerUpdateFirmware;
      private System.Windows.Forms.Button buttonGetLogs;
      private System.Windows.Forms.ProgressBar progressBarLogs;
      private System.Windows.Forms.Label labelUsbSearch;
   }
}
