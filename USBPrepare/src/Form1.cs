/*
 * Lets the user pick a removable drive and tick actions, then writes those actions as "key: value"
 * lines into a settings.yaml file at that drive's root. On load, each input is enabled only while
 * its checkbox is ticked, and the drive list is filled. The CheckedChanged handlers keep that link
 * as boxes are toggled. bPrepare_Click rechecks the chosen drive, validates the options, asks for
 * confirmation before a delete, and then writes the file.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace USBPrepare
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            tbSpecificFiles.Enabled = cbDownloadSpecific.Checked;
            dateSetTime.Enabled = cbSetTime.Checked;
            dateSetTime.CustomFormat = "dd MMMM yyyy HH:mm";

            cbTimeZone.Enabled = cbSetTimezone.Checked;
            
            RefreshDrives();
            // A drive is auto-selected only when exactly one removable drive is found; with none
            // or several, SelectedIndex stays -1 until the user picks one.
            if (cbDrives.Items.Count == 1) cbDrives.SelectedIndex = 0;
        }

        private void cbDownloadSpecific_CheckedChanged(object sender, EventArgs e)
        {
            tbSpecificFiles.Enabled = cbDownloadSpecific.Checked;
        }

        private void cbSetTime_CheckedChanged(object sender, EventArgs e)
        {
            dateSetTime.Enabled = cbSetTime.Checked;
        }

        private void RefreshDrives()
        {
            // Clearing the items also drops any selection, so after a refresh the user must choose
            // a drive again.
            cbDrives.Items.Clear();
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                if (d.DriveType == DriveType.Removable)
                {
                    // The root path ends in a separator, which is why bPrepare_Click can append
                    // "settings.yaml" directly.
                    cbDrives.Items.Add(d.RootDirectory.FullName);
                }
            }
        }

        private void bPrepare_Click(object sender, EventArgs e)
        {
            try
            {
                // The timezone checkbox is not counted and nothing is written for it, so ticking
                // only that box still counts as no options.
                Boolean doSomething = cbDeleteAll.Checked || cbDownloadAll.Checked || cbDownloadLog.Checked || cbDownloadSpecific.Checked || cbSetTime.Checked;
                Boolean driveExists = false;

                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach (DriveInfo d in allDrives)
                {
                    // The chosen drive is matched by its root-path text against a fresh drive
                    // scan, because the list may be stale.
                    if (d.DriveType == DriveType.Removable && d.RootDirectory.FullName == cbDrives.Text)
                    {
                        driveExists = true;
                        break;
                    }
                }

                // This check runs only when a drive is selected. With no selection it falls
                // through to the no-options and no-drive checks, in that order.
                if (!driveExists && cbDrives.SelectedIndex >= 0)
                {
                    MessageBox.Show("The drive selected no longer exists, please select the destination drive", "Drive no longer exists", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    RefreshDrives();
                    return;
                }

                if (!doSomething)
                {
                    MessageBox.Show("No options have been selected, please select the actions you wish to perform.", "No Options Selected", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (cbDrives.SelectedIndex < 0)
                {
                    MessageBox.Show("Please select a drive to prepare", "No Drive Selected", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (cbDownloadSpecific.Checked && tbSpecificFiles.Text.Trim() == "")
                {
                    MessageBox.Show("No file name has been entered. Please either specify a file name, or uncheck 'Download Specific File(s)", "File not specified", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                if (cbDeleteAll.Checked)
                {
                    // Both No and Cancel abort before anything is written.
                    if (MessageBox.Show("Are you sure that you want to delete all files on the ZEB data logger?", "Are you sure?", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != DialogResult.Yes) return;
                }

                // Any existing settings.yaml on the drive is replaced.
                StreamWriter sw = new StreamWriter(cbDrives.Text + @"settings.yaml");
                if (cbDeleteAll.Checked) sw.WriteLine("delete-all-files: true");
                if (cbDownloadAll.Checked) sw.WriteLine("download-all-files: true");
                if (cbDownloadLog.Checked) sw.WriteLine("download-logfile: true");
                if (cbDownloadSpecific.Checked) sw.WriteLine("downloadFile: " + tbSpecificFiles.Text.Trim());
                
                if (cbSetTime.Checked)
                {
                    // The format is set again here because the line below leaves the picker in the
                    // second format after each run.
                    dateSetTime.CustomFormat = "dd MMMM yyyy HH:mm";
                    sw.WriteLine("set-time: " + dateSetTime.Text);
                    // The same moment is written a second time, as year-month-day with a 24-hour
                    // time.
                    dateSetTime.CustomFormat = "yyyy-MM-dd HH:mm";
                    sw.WriteLine("set-sysd-time: " + dateSetTime.Text);
                }
                
                sw.Close();

                MessageBox.Show("Device has been prepared", "Success", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            }
            catch (Exception ex)
            {
                // Failures are reported here, such as the drive being removed between the check
                // and the write.
                MessageBox.Show("An error has occurred.\n\r\n\r" + ex.Message, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void cbSetTimezone_CheckedChanged(object sender, EventArgs e)
        {
            cbTimeZone.Enabled = cbSetTimezone.Checked;
        }

        private void bRefreshDrives_Click(object sender, EventArgs e)
        {
            RefreshDrives();
        }


    }
}
