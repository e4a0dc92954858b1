using System.Collections.ObjectModel;

namespace ValviTor
{
    /// <summary>
    /// Raises change notifications so lists bound to RallenexFile items refresh.
    /// </summary>
    class RallenexFiles : ObservableCollection<RallenexFile>
    {
        /// <summary>
        /// One of two Observable collection classes, this is the file class
        /// </summary>
        public RallenexFiles()
        {

        }
    }
}
