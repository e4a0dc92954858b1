namespace USBPrepare
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.cbDownloadAll = new System.Windows.Forms.CheckBox();
            this.cbDeleteAll = new System.Windows.Forms.CheckBox();
            this.cbSetTime = new System.Windows.Forms.CheckBox();
            this.cbDownloadSpecific = new System.Windows.Forms.CheckBox();
            this.cbDownloadLog = new System.Windows.Forms.CheckBox();
            this.gbOptions = new System.Windows.Forms.GroupBox();
            this.cbTimeZone = new System.Windows.Forms.ComboBox();
            this.cbSetTimezone = new System.Windows.Forms.CheckBox();
            this.tbSpecificFiles = new System.Windows.Forms.TextBox();
            this.dateSetTime = new System.Windows.Forms.DateTimePicker();
            this.gbDrive = new System.Windows.Forms.GroupBox();
            this.bRefreshDrives = new System.Windows.Forms.Button();
            this.cbDrives = new System.Windows.Forms.ComboBox();
            this.bPrepare = new System.Windows.Forms.Button();
            this.gbOptions.SuspendLayout();
            this.gbDrive.SuspendLayout();
            this.SuspendLayout();
            // 
            // cbDownloadAll
            // 
            this.cbDownloadAll.AutoSize = true;
            this.cbDownloadAll.Location = new System.Drawing.Point(16, 65);
            this.cbDownloadAll.Name = "cbDownloadAll";
            this.cbDownloadAll.Size = new System.Drawing.Size(112, 17);
            this.cbDownloadAll.TabIndex = 0;
            this.cbDownloadAll.Text = "Download All Files";
            this.cbDownloadAll.UseVisualStyleBackColor = true;
            // 
            // cbDeleteAll
            // 
            this.cbDeleteAll.AutoSize = true;
            this.cbDeleteAll.Location = new System.Drawing.Point(16, 42);
            this.cbDeleteAll.Name = "cbDeleteAll";
            this.cbDeleteAll.Size = new System.Drawing.Size(95, 17);
            this.cbDeleteAll.TabIndex = 1;
            this.cbDeleteAll.Text = "Delete All Files";
            this.cbDeleteAll.UseVisualStyleBackColor = true;
            // 
            // cbSetTime
            // 
            this.cbSetTime.AutoSize = true;
            this.cbSetTime.Location = new System.Drawing.Point(16, 137);
            this.cbSetTime.Name = "cbSetTime";
            this.cbSetTime.Size = new System.Drawing.Size(115, 17);
            this.cbSetTime.TabIndex = 2;
            this.cbSetTime.Text = "Set Time and Date";
            this.cbSetTime.UseVisualStyleBackColor = true;
            this.cbSetTime.CheckedChanged += new System.EventHandler(this.cbSetTime_CheckedChanged);
            // 
            // cbDownloadSpecific
            // 
            this.cbDownloadSpecific.AutoSize = true;
            this.cbDownloadSpecific.Location = new System.Drawing.Point(16, 88);
            this.cbDownloadSpecific.Name = "cbDownloadSpecific";
            this.cbDownloadSpecific.Size = new System.Drawing.Size(145, 17);
            this.cbDownloadSpecific.TabIndex = 3;
            this.cbDownloadSpecific.Text = "Download Specific File(s)";
            this.cbDownloadSpecific.UseVisualStyleBackColor = true;
            this.cbDownloadSpecific.CheckedChanged += new System.EventHandler(this.cbDownloadSpecific_CheckedChanged);
            // 
            // cbDownloadLog
            // 
            this.cbDownloadLog.AutoSize = true;
            this.cbDownloadLog.Location = new System.Drawing.Point(16, 19);
            this.cbDownloadLog.Name = "cbDownloadLog";
            this.cbDownloadLog.Size = new System.Drawing.Size(114, 17);
            this.cbDownloadLog.TabIndex = 4;
            this.cbDownloadLog.Text = "Download Log File";
            this.cbDownloadLog.UseVisualStyleBackColor = true;
            // 
            // gbOptions
            // 
            this.gbOptions.Controls.Add(this.cbTimeZone);
            this.gbOptions.Controls.Add(this.cbSetTimezone);
            this.gbOptions.Controls.Add(this.tbSpecificFiles);
            this.gbOptions.Controls.Add(this.dateSetTime);
            this.gbOptions.Controls.Add(this.cbDownloadLog);
            this.gbOptions.Controls.Add(this.cbDownloadAll);
            this.gbOptions.Controls.Add(this.cbDownloadSpecific);
            this.gbOptions.Controls.Add(this.cbDeleteAll);
            this.gbOptions.Controls.Add(this.cbSetTime);
            this.gbOptions.Location = new System.Drawing.Point(12, 63);
            this.gbOptions.Name = "gbOptions";
            this.gbOptions.Size = new System.Drawing.Size(260, 240);
            this.gbOptions.TabIndex = 5;
            this.gbOptions.TabStop = false;
            this.gbOptions.Text = "Options";
            // 
            // cbTimeZone
            // 
            this.cbTimeZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTimeZone.FormattingEnabled = true;
            this.cbTimeZone.Location = new System.Drawing.Point(32, 208);
            this.cbTimeZone.Name = "cbTimeZone";
            this.cbTimeZone.Size = new System.Drawing.Size(200, 21);
            this.cbTimeZone.TabIndex = 8;
            this.cbTimeZone.Visible = false;
            // 
            // cbSetTimezone
            // 
            this.cbSetTimezone.AutoSize = true;
            this.cbSetTimezone.Location = new System.Drawing.Point(16, 185);
            this.cbSetTimezone.Name = "cbSetTimezone";
            this.cbSetTimezone.Size = new System.Drawing.Size(91, 17);
            this.cbSetTimezone.TabIndex = 7;
            this.cbSetTimezone.Text = "Set Timezone";
            this.cbSetTimezone.UseVisualStyleBackColor = true;
            this.cbSetTimezone.Visible = false;
            this.cbSetTimezone.CheckedChanged += new System.EventHandler(this.cbSetTimezone_CheckedChanged);
            // 
            // tbSpecificFiles
            // 
            this.tbSpecificFiles.Location = new System.Drawing.Point(32, 111);
            this.tbSpecificFiles.Name = "tbSpecificFiles";
            this.tbSpecificFiles.Size = new System.Drawing.Size(200, 20);
            this.tbSpecificFiles.TabIndex = 6;
            // 
            // dateSetTime
            // 
            this.dateSetTime.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateSetTime.Location = new System.Drawing.Point(32, 159);
            this.dateSetTime.Name = "dateSetTime";
            this.dateSetTime.Size = new System.Drawing.Size(200, 20);
            this.dateSetTime.TabIndex = 5;
            // 
            // gbDrive
            // 
            this.gbDrive.Controls.Add(this.bRefreshDrives);
            this.gbDrive.Controls.Add(this.cbDrives);
            this.gbDrive.Location = new System.Drawing.Point(12, 12);
            this.gbDrive.Name = "gbDrive";
            this.gbDrive.Size = new System.Drawing.Size(260, 45);
            this.gbDrive.TabIndex = 6;
            this.gbDrive.TabStop = false;
            this.gbDrive.Text = "Drive";
            // 
            // bRefreshDrives
            // 
            this.bRefreshDrives.Image = global::USBPrepare.Properties.Resources.refresh2;
            this.bRefreshDrives.Location = new System.Drawing.Point(156, 12);
            this.bRefreshDrives.Name = "bRefreshDrives";
            this.bRefreshDrives.Size = new System.Drawing.Size(34, 26);
            this.bRefreshDrives.TabIndex = 1;
            this.bRefreshDrives.UseVisualStyleBackColor = true;
            this.bRefreshDrives.Click += new System.EventHandler(this.bRefreshDrives_Click);
            // 
            // cbDrives
            // 
            this.cbDrives.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDrives.FormattingEnabled = true;
            this.cbDrives.Location = new System.Drawing.Point(71, 15);
            this.cbDrives.Name = "cbDrives";
            this.cbDrives.Size = new System.Drawing.Size(79, 21);
            this.cbDrives.TabIndex = 0;
            // 
            // bPrepare
            // 
            this.bPrepare.Location = new System.Drawing.Point(197, 309);
            this.bPrepare.Name = "bPrepare";
            this.bPrepare.Size = new System.Drawing.Size(75, 23);
            this.bPrepare.TabIndex = 7;
            this.bPrepare.Text = "Prepare";
            this.bPrepare.UseVisualStyleBackColor = true;
            this.bPrepare.Click += new System.EventHandler(this.bPrepare_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 344);
            this.Controls.Add(this.bPrepare);
            this.Controls.Add(this.gbDrive);
            this.Controls.Add(this.gbOptions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "ZEB1 - Prepare USB";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.gbOptions.ResumeLayout(false);
            this.gbOptions.PerformLayout();
            this.gbDrive.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckBox cbDownloadAll;
        private System.Windows.Forms.CheckBox cbDeleteAll;
        private System.Windows.Forms.CheckBox cbSetTime;
        private System.Windows.Forms.CheckBox cbDownloadSpecific;
        private System.Windows.Forms.CheckBox cbDownloadLog;
        private System.Windows.Forms.GroupBox gbOptions;
        private System.Windows.Forms.TextBox tbSpecificFiles;
        private System.Windows.Forms.DateTimePicker dateSetTime;
        private System.Windows.Forms.GroupBox gbDrive;
        private System.Windows.Forms.Button bPrepare;
        private System.Windows.Forms.Button bRefreshDrives;
        private System.Windows.Forms.ComboBox cbDrives;
        private System.Windows.Forms.ComboBox cbTimeZone;
        private System.Windows.Forms.CheckBox cbSetTimezone;


    }
}
