using System;
using System.Windows;
using System.Windows.Controls;

namespace ValviTor
{
    /// <summary>
    /// Interaction logic for UCUpload.xaml
    /// </summary>
    public partial class UCUpload : UserControl
    {
        private RallenexFileUploads m_currentUploads;
        private RallenexService m_zebService;

        private Dolinay.DriveDetector m_driveDetector;

        //Event that lets us know that an upload has been seledted and hence may need to switch to the manage tab.
        public event System.EventHandler<EventArgs> UploadStarted;

        /// <summary>
        /// Both drive handlers use dirTree, which exists only after InitializeComponent has run.
        /// </summary>
        public UCUpload(ref RallenexService service )
        {
            m_zebService = service;
            m_driveDetector = new Dolinay.DriveDetector();
            m_driveDetector.DeviceArrived += new Dolinay.DriveDetectorEventHandler(driveEvent);
            m_driveDetector.DeviceRemoved += new Dolinay.DriveDetectorEventHandler(driveEvent);
            InitializeComponent();
        }

        /// <summary>
        /// Handles changes to the connected drives in the system.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void driveEvent(object sender, Dolinay.DriveDetectorEventArgs e)
        {
            // Arrival and removal both rebuild the drive list, so the tree never keeps a drive
            // that has gone.
            this.dirTree.RefreshDrives();
        }

        /// <summary>
        /// Called when an item is selected in the directory tree, the item will either be a file or a directory 
        /// if it's a file it'll have the .zip extension
        /// </summary>
        /// <param name="fileName">Full path to file selected</param>
        private void dirTree_ItemSelected(string fileName)
        {
            // With no upload collection assigned, a selection is silently ignored.
            if (this.m_currentUploads != null)
            {
                try
                {
                    // A fresh upload URL is fetched for each selected file. AddUpload opens the
                    // archive, so a failure there lands in the catch below.
                    this.m_currentUploads.AddUpload(new RallenexFileUpload(fileName, m_zebService.getUploadURL()));                    
                    if (UploadStarted != null)
                        //update upload, need to swtich to the manage tab
                        this.UploadStarted(this, null);
                }
                catch (Exception)
                {
                    MessageBox.Show("An Error occurred whilst checking the validity of the ZIP file, it's possible that the file is corrupt", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        public RallenexFileUploads CurrentUploads
        {
            get { return m_currentUploads; }
            set { m_currentUploads = value; }
        }

        private void dirTree_FilesDroppedEvent(System.Collections.Generic.List<string> files)
        {
            if (files.Count > 0)
            {
                if (this.m_currentUploads != null)
                {         
                    // One upload URL is fetched once and shared by every dropped file.
                    string uploadURL = m_zebService.getUploadURL();
                    
                    int uploadCount = 0;

                    // A bad file shows its own message and the loop moves on, so the good files in
                    // the same drop are still queued.
                    for (var i = 0; i < files.Count; i++)
                    {
                        try
                        {
                            
                            m_currentUploads.AddUpload(new RallenexFileUpload(files[i], uploadURL));
                            uploadCount++;
                        }
                        catch(Exception)
                        {
                            MessageBox.Show("An Error occurred whilst checking the validity of the ZIP file, it's possible that the file is corrupt", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    // Raised once per drop, and only if at least one file was queued. Three files
                    // with one bad gives a count of 2 and one event.
                    if ((UploadStarted != null) && (uploadCount>0))
                        //update upload, need to swtich to the manage tab
                        this.UploadStarted(this, null);
                }
            }
        }



    }
}
