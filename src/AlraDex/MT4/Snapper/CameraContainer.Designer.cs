using System.Windows.Forms;
using System;
using System.ComponentModel;

namespace AlraDex.MT4.Snapper
{
    public class CameraContainer : UserControl
    {
        private int xPos;
        private int yPos;

        public Button buttonScreenshot;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        public CameraContainer()
        {
            InitializeComponent();
        }

        private void buttonScreenshot_Click(object sender, EventArgs e)
        {
        }

        private void CameraContainer_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                xPos = e.X;
                yPos = e.Y;
            }
        }

        private void CameraContainer_MouseMove(object sender, MouseEventArgs e)
        {
            var userControl = sender as UserControl;
            if (userControl != null)
                if (e.Button == MouseButtons.Left)
                {
                    userControl.Top = userControl.Top + (e.Y - yPos);
                    userControl.Left = userControl.Left + (e.X - xPos);
                }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonScreenshot = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonScreenshot
            // 
            this.buttonScreenshot.Image = global::AlraDex.MT4.Snapper.Properties.Resources.cameraicon;
            this.buttonScreenshot.Location = new System.Drawing.Point(29, 17);
            this.buttonScreenshot.Name = "buttonScreenshot";
            this.buttonScreenshot.Size = new System.Drawing.Size(47, 24);
            this.buttonScreenshot.TabIndex = 23;
            this.buttonScreenshot.UseVisualStyleBackColor = true;
            this.buttonScreenshot.Click += new System.EventHandler(this.buttonScreenshot_Click);
            // 
            // CameraContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonScreenshot);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Name = "CameraContainer";
            this.Size = new System.Drawing.Size(104, 76);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CameraContainer_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CameraContainer_MouseMove);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
