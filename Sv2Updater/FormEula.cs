/*
 * Modal license dialog whose caller reads Accepted after it closes; only the Accept button sets
 * it, while Decline or the close box leave it false. On load it takes its icon, title and button
 * texts from the shared resources and fills the text box from EULA.rtf.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sv2Updater
{
    public class FormEula : Form
    {
        #region Declarations

        private System.Resources.ResourceManager resources;

        #endregion

        #region Properties

        public bool Accepted { get; set; }

        #endregion

        #region Constructors

        public FormEula(System.Resources.ResourceManager resources)
        {
            this.resources = resources;
            InitializeComponent();
        }

        private FormEula()
        {
        }

        #endregion

        #region GUI

        #region Events

        private void buttonAccept_Click(object sender, EventArgs e)
        {
            Accepted = true;
            Close();
        }

        private void buttonDecline_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FormEula_Load(object sender, EventArgs e)
        {
            Icon = (System.Drawing.Icon)Matrox.MatroxCommon.GetResourceObject("MainIcon", System.Globalization.CultureInfo.CurrentUICulture);
            this.Text = Matrox.MatroxCommon.GetResourceString("NetworkUpdaterShortTitle");
            buttonAccept.Text = Matrox.MatroxCommon.GetResourceString("AcceptButton");
            buttonDecline.Text = Matrox.MatroxCommon.GetResourceString("DeclineButton");
            // A relative path, so the file is looked up in the process's current directory.
            richTextBoxEula.LoadFile("EULA.rtf");
        }

        #endregion

        #region Designer

        private System.ComponentModel.IContainer components;
        private RichTextBox richTextBoxEula;
        private Button buttonDecline;
        private Button buttonAccept;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Minimum and maximum size are both 600 by 500, so the window cannot be resized, and
        /// scaling follows screen DPI rather than font size.
        /// </summary>
        private void InitializeComponent()
        {
            this.richTextBoxEula = new RichTextBox();
            this.buttonDecline = new Button();
            this.buttonAccept = new Button();
            this.SuspendLayout();

            this.richTextBoxEula.Location = new Point(12, 12);
            this.richTextBoxEula.Name = "richTextBoxEula";
            this.richTextBoxEula.Size = new Size(560, 385);
            this.richTextBoxEula.TabIndex = 0;
            this.richTextBoxEula.Text = "";

            this.buttonDecline.Location = new Point(360, 418);
            this.buttonDecline.Name = "buttonDecline";
            this.buttonDecline.Size = new Size(103, 26);
            this.buttonDecline.TabIndex = 1;
            this.buttonDecline.Text = "buttonDecline";
            this.buttonDecline.UseVisualStyleBackColor = true;
            this.buttonDecline.Click += new EventHandler(this.buttonDecline_Click);

            this.buttonAccept.Location = new Point(469, 418);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new Size(103, 26);
            this.buttonAccept.TabIndex = 2;
            this.buttonAccept.Text = "buttonAccept";
            this.buttonAccept.UseVisualStyleBackColor = true;
            this.buttonAccept.Click += new EventHandler(this.buttonAccept_Click);

            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(584, 461);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.buttonDecline);
            this.Controls.Add(this.richTextBoxEula);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(600, 500);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(600, 500);
            this.Name = "FormEula";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FormEula";
            this.Load += new EventHandler(this.FormEula_Load);
            this.ResumeLayout(false);
        }

        #endregion

        #endregion
    }
}
