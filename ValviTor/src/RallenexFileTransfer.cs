using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace ValviTor
{
    /// <summary>
    /// A file on its way to or from the service, with its progress for the Manage tab.
    /// </summary>
    public abstract class RallenexFileTransfer : INotifyPropertyChanged
    {
        private int m_progress;
        private string m_status;
        private bool m_finished;

        public event PropertyChangedEventHandler PropertyChanged;

        protected RallenexFileTransfer(string fileName, string status)
        {
            Name = fileName;
            m_status = status;
        }

        /// <summary>
        /// The local file's full path.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Percent done.
        /// </summary>
        public int Progress
        {
            get { return m_progress; }
        }

        public string Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// Reports that come after the end, which WebClient can raise off the UI thread, are
        /// dropped.
        /// </summary>
        protected void SetProgress(int progress, string status)
        {
            if (m_finished)
                return;

            m_progress = progress;
            m_status = status;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Progress"));
                PropertyChanged(this, new PropertyChangedEventArgs("Status"));
            }
        }

        /// <summary>
        /// Handed to a WebClient's completion: done, or the reason it failed.
        /// </summary>
        protected void Completed(Exception error)
        {
            if (error == null)
                SetProgress(100, "Complete");
            else
                SetProgress(m_progress, "Failed: " + Tools.getLastInnerExceptionMessage(error));
            m_finished = true;
        }
    }

    /// <summary>
    /// A zip file to send to an upload URL. It waits until Start is called.
    /// </summary>
    public class RallenexFileUpload : RallenexFileTransfer
    {
        private string m_uploadUrl;

        public RallenexFileUpload(string fileName, string uploadUrl) : base(fileName, "Waiting")
        {
            m_uploadUrl = uploadUrl;
        }

        /// <summary>
        /// Puts the file, under its own name, in the folder that the upload URL names; files
        /// dropped together share one URL.
        /// </summary>
        public void Start()
        {
            WebClient client = new WebClient();
            client.UploadProgressChanged += (s, e) => SetProgress(e.TotalBytesToSend > 0 ? (int)(e.BytesSent * 100 / e.TotalBytesToSend) : 0, "Uploading");
            client.UploadFileCompleted += (s, e) => Completed(e.Error);
            client.UploadFileAsync(new Uri(new Uri(m_uploadUrl), Uri.EscapeDataString(Path.GetFileName(Name))), "PUT", Name);
        }
    }

    /// <summary>
    /// A data set's results being saved from its URL; the download begins when it is made.
    /// </summary>
    public class RallenexFileDownload : RallenexFileTransfer
    {
        public RallenexFileDownload(string fileName, string url) : base(fileName, "Downloading")
        {
            WebClient client = new WebClient();
            client.DownloadProgressChanged += (s, e) => SetProgress(e.ProgressPercentage, "Downloading");
            client.DownloadFileCompleted += (s, e) => Completed(e.Error);
            client.DownloadFileAsync(new Uri(url), fileName);
        }
    }
}
