namespace DALTEDOR.source.SUT
{
    partial class SutSidePanelUserControlAsk
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pbCameras = new System.Windows.Forms.Button();
            this.pbEvents = new System.Windows.Forms.Button();
            this.pbClear = new System.Windows.Forms.Button();
            this.pbPosition = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pbCameras
            // 
            this.pbCameras.AutoSize = true;
            this.pbCameras.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pbCameras.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbCameras.Location = new System.Drawing.Point(0, 0);
            this.pbCameras.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.pbCameras.Name = "pbCameras";
            this.pbCameras.Size = new System.Drawing.Size(235, 23);
            this.pbCameras.TabIndex = 0;
            this.pbCameras.Text = "Kameras";
            this.pbCameras.UseVisualStyleBackColor = true;
            this.pbCameras.Click += new System.EventHandler(this.pbCameras_Click);
            // 
            // pbEvents
            // 
            this.pbEvents.AutoSize = true;
            this.pbEvents.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pbEvents.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbEvents.Location = new System.Drawing.Point(0, 23);
            this.pbEvents.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.pbEvents.Name = "pbEvents";
            this.pbEvents.Size = new System.Drawing.Size(235, 23);
            this.pbEvents.TabIndex = 1;
            this.pbEvents.Text = "Ereignisse";
            this.pbEvents.UseVisualStyleBackColor = true;
            this.pbEvents.Click += new System.EventHandler(this.pbEvents_Click);
            // 
            // pbClear
            // 
            this.pbClear.AutoSize = true;
            this.pbClear.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pbClear.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pbClear.Location = new System.Drawing.Point(0, 84);
            this.pbClear.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.pbClear.Name = "pbClear";
            this.pbClear.Size = new System.Drawing.Size(235, 23);
            this.pbClear.TabIndex = 3;
            this.pbClear.Text = "Löschen";
            this.pbClear.UseVisualStyleBackColor = true;
            this.pbClear.Click += new System.EventHandler(this.pbClear_Click);
            // 
            // pbPosition
            // 
            this.pbPosition.AutoSize = true;
            this.pbPosition.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pbPosition.Dock = System.Windows.Forms.DockStyle.Top;
            this.pbPosition.Location = new System.Drawing.Point(0, 46);
            this.pbPosition.Margin = new System.Windows.Forms.Padding(2);
            this.pbPosition.Name = "pbPosition";
            this.pbPosition.Size = new System.Drawing.Size(235, 23);
            this.pbPosition.TabIndex = 2;
            this.pbPosition.Text = "Positionen";
            this.pbPosition.UseVisualStyleBackColor = true;
            this.pbPosition.Click += new System.EventHandler(this.pbPosition_Click);
            // 
            // SutSidePanelUserControlAsk
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(235, 107);
            this.Controls.Add(this.pbPosition);
            this.Controls.Add(this.pbClear);
            this.Controls.Add(this.pbEvents);
            this.Controls.Add(this.pbCameras);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "SutSidePanelUserControlAsk";
            this.Text = "Typauswahl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button pbCameras;
        private System.Windows.Forms.Button pbEvents;
        private System.Windows.Forms.Button pbClear;
        private System.Windows.Forms.Button pbPosition;
    }
}
