namespace SuperFlatUI
{
    partial class Transport
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        public SmallButton buttonBack;
        public SmallButton buttonStartStop;
        public SmallButton buttonForward;
        public System.Windows.Forms.DateTimePicker dateTimeFrom;
        private System.ComponentModel.IContainer components = null;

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
            this.buttonForward = new SmallButton();
            this.buttonStartStop = new SmallButton();
            this.buttonBack = new SmallButton();
            this.dateTimeFrom = new System.Windows.Forms.DateTimePicker();
            this.SuspendLayout();
            // 
            // buttonForward
            // 
            this.buttonForward.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(192)))), ((int)(((byte)(165)))));
            this.buttonForward.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(192)))), ((int)(((byte)(165)))));
            this.buttonForward.FlatAppearance.BorderSize = 0;
            this.buttonForward.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonForward.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonForward.ForeColor = System.Drawing.Color.White;
            this.buttonForward.Location = new System.Drawing.Point(94, 26);
            this.buttonForward.Margin = new System.Windows.Forms.Padding(0);
            this.buttonForward.MinimumSize = new System.Drawing.Size(45, 30);
            this.buttonForward.Name = "buttonForward";
            this.buttonForward.Size = new System.Drawing.Size(45, 30);
            this.buttonForward.TabIndex = 2;
            this.buttonForward.Text = ">";
            this.buttonForward.UseVisualStyleBackColor = false;
            // 
            // buttonStartStop
            // 
            this.buttonStartStop.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(192)))), ((int)(((byte)(165)))));
            this.buttonStartStop.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(192)))), ((int)(((byte)(165)))));
            this.buttonStartStop.FlatAppearance.BorderSize = 0;
            this.buttonStartStop.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonStartStop.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonStartStop.ForeColor = System.Drawing.Color.White;
            this.buttonStartStop.Location = new System.Drawing.Point(47, 26);
            this.buttonStartStop.Margin = new System.Windows.Forms.Padding(0);
            this.buttonStartStop.MinimumSize = new System.Drawing.Size(45, 30);
            this.buttonStartStop.Name = "buttonStartStop";
            this.buttonStartStop.Size = new System.Drawing.Size(45, 30);
            this.buttonStartStop.TabIndex = 1;
            this.buttonStartStop.Text = "Play";
            this.buttonStartStop.UseVisualStyleBackColor = false;
            this.buttonStartStop.Click += new System.EventHandler(this.buttonStartStop_Click);
            // 
            // buttonBack
            // 
            this.buttonBack.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(192)))), ((int)(((byte)(165)))));
            this.buttonBack.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(117)))), ((int)(((byte)(192)))), ((int)(((byte)(165)))));
            this.buttonBack.FlatAppearance.BorderSize = 0;
            this.buttonBack.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonBack.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonBack.ForeColor = System.Drawing.Color.White;
            this.buttonBack.Location = new System.Drawing.Point(0, 26);
            this.buttonBack.Margin = new System.Windows.Forms.Padding(0);
            this.buttonBack.MinimumSize = new System.Drawing.Size(45, 30);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(45, 30);
            this.buttonBack.TabIndex = 0;
            this.buttonBack.Text = "<";
            this.buttonBack.UseVisualStyleBackColor = false;
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            // 
            // dateTimeFrom
            // 
            this.dateTimeFrom.CustomFormat = "dd\'/\'MM\'/\'yyyy HH\':\'mm\'";
            this.dateTimeFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimeFrom.Location = new System.Drawing.Point(0, 0);
            this.dateTimeFrom.Name = "dateTimeFrom";
            this.dateTimeFrom.Size = new System.Drawing.Size(139, 20);
            this.dateTimeFrom.TabIndex = 3;
            this.dateTimeFrom.ValueChanged += new System.EventHandler(this.dateTimeFrom_ValueChanged);
            // 
            // Transport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.dateTimeFrom);
            this.Controls.Add(this.buttonForward);
            this.Controls.Add(this.buttonStartStop);
            this.Controls.Add(this.buttonBack);
            this.Name = "Transport";
            this.Size = new System.Drawing.Size(142, 56);
            this.Load += new System.EventHandler(this.Transport_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
