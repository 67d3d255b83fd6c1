/*
 * Modal dialog that asks for a user name and password on behalf of the owning updater window.
 * GetUserNameAndPassword clears the password, shows the dialog over that window and returns true
 * only when the Authenticate button or Enter closed it. The caller then reads the text boxes and
 * the two check-box properties from the same instance.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using log4net;

namespace Sv2Updater
{
    public class AuthenticateForm : Form
    {
        #region Declarations

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set to true only by the Authenticate click; Cancel, Esc or the close box leave it false.
        /// </summary>
        private bool success;
        private FormUpdaterOverUSB parentWindow;
        private System.Resources.ResourceManager resources;
        
        #endregion

        #region Constructors

        public AuthenticateForm(FormUpdaterOverUSB parentWindow)
        {
            this.parentWindow = parentWindow;
            resources = parentWindow.Resources;
            InitializeComponent();
            ActiveControl = textBoxUserName;
        }

        private AuthenticateForm()
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Read after GetUserNameAndPassword returns: a form closed from ShowDialog is hidden
        /// rather than disposed, so its controls keep the user's choices. This box starts checked.
        /// </summary>
        public bool SaveUserNamePassword { get => checkBoxSetAsDefault.Checked; }
        public bool SkipRemainingUnknown { get => checkBoxSkipRemainingUnknown.Checked; }

        #endregion

        #region Methods
        public bool GetUserNameAndPassword()
        {
            textBoxPassword.Text = string.Empty;
            // Reset on every call so a reused dialog does not report the previous answer; the user
            // name is left as it was.
            success = false;
            try
            {
                ShowDialog(parentWindow);
            }
            catch (Exception ex)
            {
                // A failure to show the dialog is logged and treated like a cancel.
                Log.Error($"{MethodInfo.GetCurrentMethod().Name} threw an exception: ", ex);
                return false;
            }

            return success;
        }

        #endregion

        #region GUI

        #region Events
        private void ButtonAuthenticate_Click(object sender, EventArgs e)
        {
            success = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components;
        public Button buttonAuthenticate;
        public Button buttonCancel;
        public CheckBox checkBoxSetAsDefault;
        public Label labelPassword;
        public CheckBox checkBoxSkipRemainingUnknown;
        public Label labelUserName;
        public TextBox textBoxUserName;
        public TextBox textBoxPassword;
        public Label labelMessage;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelMessage = new Label();
            this.buttonAuthenticate = new Button();
            this.buttonCancel = new Button();
            this.checkBoxSetAsDefault = new CheckBox();
            this.textBoxPassword = new TextBox();
            this.labelPassword = new Label();
            this.checkBoxSkipRemainingUnknown = new CheckBox();
            this.textBoxUserName = new TextBox();
            this.labelUserName = new Label();
            this.SuspendLayout();

            this.labelMessage.Location = new Point(26, 15);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new Size(208, 39);
            this.labelMessage.TabIndex = 0;

            this.buttonAuthenticate.Anchor = AnchorStyles.Bottom;
            this.buttonAuthenticate.Location = new Point(29, 261);
            this.buttonAuthenticate.Name = "buttonAuthenticate";
            this.buttonAuthenticate.Size = new Size(98, 25);
            this.buttonAuthenticate.TabIndex = 5;
            this.buttonAuthenticate.Text = "buttonAuthenticate";
            this.buttonAuthenticate.UseVisualStyleBackColor = true;
            this.buttonAuthenticate.Click += new EventHandler(this.ButtonAuthenticate_Click);

            this.buttonCancel.Anchor = AnchorStyles.Bottom;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(141, 261);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(93, 25);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.ButtonCancel_Click);

            this.checkBoxSetAsDefault.Anchor = AnchorStyles.Top;
            this.checkBoxSetAsDefault.Checked = true;
            this.checkBoxSetAsDefault.CheckState = CheckState.Checked;
            this.checkBoxSetAsDefault.Location = new Point(30, 150);
            this.checkBoxSetAsDefault.Name = "checkBoxSetAsDefault";
            this.checkBoxSetAsDefault.Size = new Size(211, 36);
            this.checkBoxSetAsDefault.TabIndex = 3;
            this.checkBoxSetAsDefault.Text = "checkBoxSetAsDefault";
            this.checkBoxSetAsDefault.UseVisualStyleBackColor = true;

            this.textBoxPassword.Anchor = AnchorStyles.Top;
            this.textBoxPassword.Location = new Point(29, 124);
            this.textBoxPassword.MaxLength = 64;
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new Size(205, 20);
            this.textBoxPassword.TabIndex = 2;
            this.textBoxPassword.UseSystemPasswordChar = true;

            this.labelPassword.Anchor = AnchorStyles.Top;
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new Point(27, 106);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new Size(75, 13);
            this.labelPassword.TabIndex = 7;
            this.labelPassword.Text = "labelPassword";

            this.checkBoxSkipRemainingUnknown.Anchor = AnchorStyles.Top;
            this.checkBoxSkipRemainingUnknown.Location = new Point(30, 205);
            this.checkBoxSkipRemainingUnknown.Name = "checkBoxSkipRemainingUnknown";
            this.checkBoxSkipRemainingUnknown.Size = new Size(211, 44);
            this.checkBoxSkipRemainingUnknown.TabIndex = 4;
            this.checkBoxSkipRemainingUnknown.Text = "checkBoxSkipRemainingUnknown";
            this.checkBoxSkipRemainingUnknown.UseVisualStyleBackColor = true;

            this.textBoxUserName.Location = new Point(29, 78);
            this.textBoxUserName.Name = "textBoxUserName";
            this.textBoxUserName.Size = new Size(205, 20);
            this.textBoxUserName.TabIndex = 1;

            this.labelUserName.AutoSize = true;
            this.labelUserName.Location = new Point(27, 60);
            this.labelUserName.Name = "labelUserName";
            this.labelUserName.Size = new Size(79, 13);
            this.labelUserName.TabIndex = 10;
            this.labelUserName.Text = "labelUserName";

            this.AcceptButton = this.buttonAuthenticate;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(266, 299);
            this.Controls.Add(this.textBoxUserName);
            this.Controls.Add(this.labelUserName);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.checkBoxSkipRemainingUnknown);
            this.Controls.Add(this.checkBoxSetAsDefault);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonAuthenticate);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.labelPassword);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuthenticateForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "AuthenticateForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion
    }
}
