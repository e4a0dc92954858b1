using System.Collections.ObjectModel;


namespace ValviTor
{
    public class RallenexFileUploads : ObservableCollection<RallenexFileUpload>
    {
        public RallenexFileUploads()
        {
        }

        public void AddUpload(RallenexFileUpload newUpload)
        {
            //Confirm that the ZIP file is valid before we try and upload.
            //Will throw an exception if it's not
            new Ionic.Zip.ZipFile(newUpload.Name).Dispose();
            // Reached only if opening the archive did not throw, so a file that fails to open is
            // never added.
            this.Add(newUpload);
        }

    }
}
