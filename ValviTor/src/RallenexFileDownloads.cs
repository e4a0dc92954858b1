using System.Collections.ObjectModel;

namespace ValviTor
{
    /// <summary>
    /// Observable so bound views update on each add. Unlike uploads, downloads are added with no
    /// check.
    /// </summary>
    public class RallenexFileDownloads : ObservableCollection<RallenexFileDownload>
    {
        public RallenexFileDownloads()
        {

        }

        /// <summary>
        /// simply to declare the requirement
        /// </summary>
        /// <param name="newDownload"></param>
        public void AddDownload(RallenexFileDownload newDownload)
        {
            this.Add(newDownload);
        }
    }
}
