// Device stand-in for Dolinay.DriveDetector, which hooks the Windows device-change message. Here it
// compares the list of ready drives every second and raises DeviceArrived and DeviceRemoved on the
// thread that created it.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Dolinay
{
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);

    public class DriveDetectorEventArgs : EventArgs
    {
        /// <summary>
        /// The root of the drive that came or went, for example "E:\".
        /// </summary>
        public string Drive;
    }

    public class DriveDetector
    {
        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;

        private SynchronizationContext m_context;
        private string[] m_drives;
        private Timer m_timer;

        public DriveDetector()
        {
            m_context = SynchronizationContext.Current ?? new SynchronizationContext();
            m_drives = ReadyDrives();
            m_timer = new Timer(Poll, null, 1000, 1000);
        }

        private static string[] ReadyDrives()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => d.Name).ToArray();
        }

        private void Poll(object state)
        {
            string[] drives = ReadyDrives();
            foreach (string drive in drives.Except(m_drives)) Raise(DeviceArrived, drive);
            foreach (string drive in m_drives.Except(drives)) Raise(DeviceRemoved, drive);
            m_drives = drives;
        }

        private void Raise(DriveDetectorEventHandler handler, string drive)
        {
            m_context.Post(s =>
            {
                if (handler != null) handler(this, new DriveDetectorEventArgs { Drive = drive });
            }, null);
        }
    }
}
