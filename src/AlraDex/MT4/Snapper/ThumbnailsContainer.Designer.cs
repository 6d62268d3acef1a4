using System.Windows.Forms;
using System.ComponentModel;

namespace AlraDex.MT4.Snapper
{
    /// <summary>
    /// The strip across the chart: a title bar with its buttons over a row of thumbnails.
    /// </summary>
    public class ThumbnailsContainer : UserControl
    {
        public LinkLabel linkLabelAlraDex;
        public FlowLayoutPanel flowLayoutPanel;
        public Button buttonTakeScreenshot;
        public Button buttonOpenFileExplorer;
        public Button buttonClose;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        public ThumbnailsContainer()
        {
            InitializeComponent();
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
            this.linkLabelAlraDex = new System.Windows.Forms.LinkLabel();
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonTakeScreenshot = new System.Windows.Forms.Button();
            this.buttonOpenFileExplorer = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // linkLabelAlraDex
            // 
            this.linkLabelAlraDex.AutoSize = true;
            this.linkLabelAlraDex.Location = new System.Drawing.Point(3, 6);
            this.linkLabelAlraDex.Name = "linkLabelAlraDex";
            this.linkLabelAlraDex.TabIndex = 0;
            this.linkLabelAlraDex.Text = "AlraDex Snapper";
            // 
            // buttonTakeScreenshot
            // 
            this.buttonTakeScreenshot.Image = global::AlraDex.MT4.Snapper.Properties.Resources.cameraicon;
            this.buttonTakeScreenshot.Location = new System.Drawing.Point(140, 1);
            this.buttonTakeScreenshot.Name = "buttonTakeScreenshot";
            this.buttonTakeScreenshot.Size = new System.Drawing.Size(90, 24);
            this.buttonTakeScreenshot.TabIndex = 1;
            this.buttonTakeScreenshot.Text = "Screenshot";
            this.buttonTakeScreenshot.UseVisualStyleBackColor = true;
            // 
            // buttonOpenFileExplorer
            // 
            this.buttonOpenFileExplorer.Location = new System.Drawing.Point(235, 1);
            this.buttonOpenFileExplorer.Name = "buttonOpenFileExplorer";
            this.buttonOpenFileExplorer.Size = new System.Drawing.Size(70, 24);
            this.buttonOpenFileExplorer.TabIndex = 2;
            this.buttonOpenFileExplorer.Text = "Folder";
            this.buttonOpenFileExplorer.UseVisualStyleBackColor = true;
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(310, 1);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(60, 24);
            this.buttonClose.TabIndex = 3;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel.AutoScroll = true;
            this.flowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.LeftToRight;
            this.flowLayoutPanel.Location = new System.Drawing.Point(0, 28);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(400, 112);
            this.flowLayoutPanel.TabIndex = 4;
            this.flowLayoutPanel.WrapContents = false;
            // 
            // ThumbnailsContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.Controls.Add(this.linkLabelAlraDex);
            this.Controls.Add(this.buttonTakeScreenshot);
            this.Controls.Add(this.buttonOpenFileExplorer);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.flowLayoutPanel);
            this.Name = "ThumbnailsContainer";
            this.Size = new System.Drawing.Size(400, 140);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
