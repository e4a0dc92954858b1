using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ValviTor
{
    /// <summary>
    /// A tree of the ready drives, their folders and the .zip files in them, filled as folders are
    /// expanded. Picking a zip raises ItemSelected; files dropped on it raise FilesDroppedEvent.
    /// </summary>
    public class DirectoryTree : TreeView
    {
        public delegate void ItemSelectedHandler(string fullPath);
        public delegate void FilesDroppedHandler(List<string> files);

        public event ItemSelectedHandler ItemSelected;
        public event FilesDroppedHandler FilesDroppedEvent;

        public DirectoryTree()
        {
            AllowDrop = true;
            RefreshDrives();
        }

        public void RefreshDrives()
        {
            Items.Clear();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady)
                    Items.Add(NewItem(drive.RootDirectory.FullName, drive.Name));
            }
        }

        /// <summary>
        /// A folder gets one empty child, so that it can be expanded before it is read.
        /// </summary>
        private TreeViewItem NewItem(string fullPath, string header)
        {
            TreeViewItem item = new TreeViewItem();
            item.Header = header;
            item.Tag = fullPath;
            if (Directory.Exists(fullPath))
            {
                item.Items.Add(null);
                item.Expanded += item_Expanded;
            }
            return item;
        }

        private void item_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;
            if (e.OriginalSource != item || item.Items.Count != 1 || item.Items[0] != null)
                return;

            item.Items.Clear();
            string path = (string)item.Tag;
            try
            {
                foreach (string folder in Directory.GetDirectories(path))
                    item.Items.Add(NewItem(folder, Path.GetFileName(folder)));
                foreach (string file in Directory.GetFiles(path, "*.zip"))
                    item.Items.Add(NewItem(file, Path.GetFileName(file)));
            }
            catch (Exception)
            {
                // a folder that can't be read is shown empty
            }
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            TreeViewItem item = e.NewValue as TreeViewItem;
            if (item != null && File.Exists((string)item.Tag) && ItemSelected != null)
                ItemSelected((string)item.Tag);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (files != null && FilesDroppedEvent != null)
                FilesDroppedEvent(new List<string>(files));
        }
    }
}
