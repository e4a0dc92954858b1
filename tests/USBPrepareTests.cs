/*
 * These xUnit tests drive USBPrepare.Form1 through its private control fields, which they read by
 * reflection. Each form is shown so that its Load handler runs, and each form is disposed at the
 * end of its test. Parallel runs are turned off, since the tests share the open-forms list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives Form1 as Program creates it: shown, so that its Load handler runs, then used through
    /// its controls.
    /// </summary>
    public class USBPrepareTests
    {
        /// <summary>
        /// Reads a private instance field by name; a renamed field makes GetField return null, so
        /// the test fails with a NullReferenceException.
        /// </summary>
        private static T Control<T>(Form form, string name)
        {
            return (T)typeof(USBPrepare.Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static USBPrepare.Form1 ShowForm()
        {
            USBPrepare.Form1 form = new USBPrepare.Form1();
            form.Show();
            return form;
        }

        [Fact]
        public void RefreshClearsTheListAndFillsItWithRemovableDrivesOnly()
        {
            using (USBPrepare.Form1 form = ShowForm())
            {
                ComboBox drives = Control<ComboBox>(form, "cbDrives");
                // A stale item is added first, so the test proves that Refresh clears the list
                // before filling it.
                drives.Items.Add("stale");

                Control<Button>(form, "bRefreshDrives").PerformClick();

                // The expected list is the root path of each removable drive, in the order
                // DriveInfo gives; with no removable drive the list must end up empty.
                List<string> removable = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable).Select(d => d.RootDirectory.FullName).ToList();
                Assert.Equal(removable, drives.Items.Cast<string>().ToList());
            }
        }

        [Fact]
        public void OptionBoxesEnableTheirInputsAtLoadAndOnChange()
        {
            using (USBPrepare.Form1 form = ShowForm())
            {
                CheckBox specific = Control<CheckBox>(form, "cbDownloadSpecific");
                CheckBox setTime = Control<CheckBox>(form, "cbSetTime");
                TextBox files = Control<TextBox>(form, "tbSpecificFiles");
                DateTimePicker date = Control<DateTimePicker>(form, "dateSetTime");

                // Both inputs start disabled once Load has run.
                Assert.False(files.Enabled);
                Assert.False(date.Enabled);

                specific.Checked = true;
                setTime.Checked = true;
                Assert.True(files.Enabled);
                Assert.True(date.Enabled);

                specific.Checked = false;
                setTime.Checked = false;
                Assert.False(files.Enabled);
                Assert.False(date.Enabled);
            }
        }

        [Fact]
        public void PrepareStopsWhenTheChosenDriveIsNotARemovableDrive()
        {
            using (USBPrepare.Form1 form = ShowForm())
            {
                ComboBox drives = Control<ComboBox>(form, "cbDrives");
                // The temp folder's drive root is the chosen drive, and the test expects it not to
                // be a removable drive.
                drives.Items.Add(Path.GetPathRoot(Path.GetTempPath()));
                drives.SelectedIndex = 0;
                Control<CheckBox>(form, "cbDownloadLog").Checked = true;
                List<string> captions = new List<string>();

                // This Windows Forms timer ticks through this thread's message loop, so it can run
                // while a modal window opened by the click waits. It records the caption of every
                // other open form and then closes that form.
                using (Timer closer = new Timer())
                {
                    closer.Interval = 100;
                    closer.Tick += (s, e) =>
                    {
                        foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        {
                            captions.Add(open.Text);
                            open.Close();
                        }
                    };
                    closer.Start();

                    Control<Button>(form, "bPrepare").PerformClick();
                }

                // Exactly one other window opened, and its caption was this one.
                Assert.Equal(new[] { "Drive no longer exists" }, captions);
            }
        }
    }
}
