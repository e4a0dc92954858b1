/*
 * Shows the signed-in user's data sets in a list box and drives the asynchronous service calls
 * made on them: full reloads, single-entry refreshes, purchase, flag, share link, delete and
 * download. Each request starts from a button or the timer, and the matching Completed handler,
 * attached in the constructor, writes results into the master collection m_files. Each handler
 * that changes m_files then calls ApplyFilter, which rebuilds m_filteredFiles, the collection
 * bound to the list box, from the search text and date range. A 30-second timer refreshes only the
 * rows on screen, and every tenth tick reloads the whole list.
 */
namespace ValviTor
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Media;
   using System.Timers;

   using ValviTor.Properties;
   using ValviTor.ZebServiceNew;

   using Button = System.Windows.Controls.Button;
   using MessageBox = System.Windows.MessageBox;
   using UserControl = System.Windows.Controls.UserControl;

   /// <summary>
   /// UCMyFiles.xaml
   /// </summary>
   public partial class UCMyFiles : UserControl
   {
      /// <summary>
      /// Master list as last received from the service; handlers swap single entries in place by
      /// ID, so row order is kept between full reloads.
      /// </summary>
      private RallenexFiles m_files;
      /// <summary>
      /// Subset of m_files that passes the search and date filters; bound once as the list box's
      /// ItemsSource, so ApplyFilter clears and refills this same instance rather than replacing
      /// it.
      /// </summary>
      private RallenexFiles m_filteredFiles;

      private RallenexService m_service;
      /// <summary>
      /// Shared download collection; each GetFileURL completion appends one entry to it.
      /// </summary>
      private RallenexFileDownloads m_downloads;
      /// <summary>
      /// Counts timer ticks that reached the UI thread; it decides when a tick does a full reload
      /// instead of a partial one.
      /// </summary>
      private int m_refreshCount;

      /// <summary>
      /// Values are cast to and from the sort combo box index and sent to the service as an int, so
      /// their order must match the combo box items.
      /// </summary>
      public enum SortMethod
      {
         ByName,
         ByUser,
         ByDate
      }

      private System.Timers.Timer m_refreshTimer;

      // event for notifying that a download has begun, so that the DownloadManager window can show
      public event EventHandler<EventArgs> DownloadStarted;

      /// <summary>
      /// Both parameters are passed by ref but only stored, so the service and download list stay
      /// shared with the caller. Every instance attaches its own set of Completed handlers to the
      /// shared service.
      /// </summary>
      public UCMyFiles(ref RallenexService service, ref RallenexFileDownloads fileDownloads)
      {
         try
         {
            InitializeComponent();
         }
         catch (Exception e)
         {
         }

         m_refreshCount = 0;

         m_files = new RallenexFiles();
         m_filteredFiles = new RallenexFiles();
         lbFiles.ItemsSource = m_filteredFiles;

         // Assigned before m_service is set, so if cbSortMethod_SelectionChanged is raised here,
         // its null check skips the reload.
         cbSortMethod.SelectedIndex = Settings.Default.MyFilesSort;

         numShareDays.Value = Settings.Default.ShareLinkNumDays;

         m_service = service;
         m_downloads = fileDownloads;

         // create and start the ui refresh timer
         m_refreshTimer = new System.Timers.Timer();
         // 30,000 ms, so visible rows refresh every 30 seconds and, with the counter in the tick
         // handler, the whole list every 300 seconds.
         m_refreshTimer.Interval = 30000;
         // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the handler
         // hands its work to the Dispatcher.
         m_refreshTimer.Elapsed += m_refreshTimer_Elapsed;
         m_refreshTimer.Start();

         try
         {
            m_service.GetAcquisitionsCompleted += m_service_GetAcquisitionsCompleted;
            m_service.GetAcquisitionCompleted += m_service_GetAcquisitionCompleted;
            m_service.GetFileURLCompleted += m_service_GetFileURLCompleted;
            m_service.PurchaseDataCompleted += m_service_PurchaseDataCompleted;
            m_service.SetFlaggedCompleted += m_service_SetFlaggedCompleted;
            m_service.GetShareLinkCompleted += m_service_GetShareLinkCompleted;
            m_service.DeleteDataCompleted += m_service_DeleteDataCompleted;
            m_service.GetAcquisitionIDsCompleted += m_service_GetAcquisitionIDsCompleted;
         }
         catch (Exception e)
         {
         }
      }

      /// <summary>
      /// Completes the timer's partial refresh: each returned entry replaces the one with the same
      /// ID in m_files, and IDs not already listed are ignored, so rows are never added or removed
      /// here.
      /// </summary>
      private void m_service_GetAcquisitionIDsCompleted(object sender, GetAcquisitionIDsCompletedEventArgs e)
      {
         try
         {
            if (e.Error == null)
            {
               foreach (ZebFileProperties fp in e.Result)
               {
                  RallenexFile file = new RallenexFile(fp);

                  for (int i = 0; i < m_files.Count; i++)
                  {
                     if (m_files[i].ID == file.ID)
                     {
                        // RemoveAt followed by Insert at the same index keeps the entry's position
                        // in the list.
                        m_files.RemoveAt(i);
                        m_files.Insert(i, file);
                        break;
                     }
                  }
               }

               ApplyFilter();
            }
            else
            {
               MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
         }          
         catch (Exception ex)
         {
         }
      }


      // periodically refreshes the visible files by calling GetAcquisitionIDsASync
      private void m_refreshTimer_Elapsed(object sender, ElapsedEventArgs e)
      {
         try
         {
            // A hidden control returns before the counter is touched, so only ticks while visible
            // count towards the tenth-tick reload.
            if (this.IsVisible == false)
               return;

            this.Dispatcher.BeginInvoke(new Action(() =>
               {
                  // Example: ticks 1 to 9 refresh the visible rows, tick 10 reloads all, tick 11
                  // is partial again.
                  m_refreshCount++;

                  // every 10th refresh, update the whole list
                  if (m_refreshCount % 10 == 0)
                  {
                     m_service.GetAllAcquisitionsAsync(cbSortMethod.SelectedIndex, cbShowAll.IsChecked.Value);
                  }
                  else
                  {
                     // lbFiles.Items follows m_filteredFiles, so these indexes map straight to
                     // items for the ID lookup below.
                     List<int> visible = GetVisibleIndexesFromListbox(lbFiles);

                     List<int> ids = new List<int>();

                     for (int i = 0; i < visible.Count; i++)
                     {
                        ids.Add(((RallenexFile)lbFiles.Items[visible[i]]).ID);
                     }

                     // If no row is visible, an empty ID array is still sent.
                     m_service.GetAcquisitionIDsASync(ids.ToArray(), true);
                  }

               }));
         }
         catch(Exception ex)
         {
            // do nothing, this update will happen again soon anyway
         }
      }

      // these are used to generate the indexes of the visible items in the listbox
      private static bool IsItemVisible(UIElement element)
      {
         // An item with no generated container (null) or that is not visible counts as off-screen.
         if (element == null || !element.IsVisible)
            return false;

         var container = VisualTreeHelper.GetParent(element) as FrameworkElement;
         if (container == null)
            throw new ArgumentNullException("container");

         // The element's bounds are mapped into its direct visual parent's coordinates and tested
         // for overlap with the parent's actual size, so a partly shown row counts as visible.
         var bounds = element.TransformToAncestor(container).TransformBounds(new System.Windows.Rect(0.0, 0.0, element.RenderSize.Width, element.RenderSize.Height));
         var rect = new System.Windows.Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
         return rect.IntersectsWith(bounds);
      }
      private List<int> GetVisibleIndexesFromListbox(ListBox listBox)
      {
         var visibleIndexes = new List<int>();

         // Scans from the top; example: with rows 5 to 12 on screen the result is 5..12 and the
         // scan stops at row 13.
         for (int i=0; i<listBox.Items.Count; i++)
         {
            // Items whose container has not been generated get null here and so count as not
            // visible.
            ListBoxItem lbi = (ListBoxItem)listBox.ItemContainerGenerator.ContainerFromItem(listBox.Items[i]);

            if (IsItemVisible(lbi))
            {
               visibleIndexes.Add(i);
            }
            else if (visibleIndexes.Any()) // because of the order that items are added to the list above, this loop can be broken on the first non-visible item after the first visible is found
               break;
         }

         return visibleIndexes;
      }

      private void m_service_DeleteDataCompleted(object sender, DeleteDataCompletedEventArgs e)
      {
         try
         {
            // On success the full list is reloaded to drop the deleted item. On failure the thrown
            // exception is caught right below and its message shown.
            if (e.Result == true)
            {
               // The reload uses the current sort and show-all choices, so the list keeps its
               // arrangement, only without the deleted set.
               RefreshFiles((SortMethod)cbSortMethod.SelectedIndex, cbShowAll.IsChecked.Value);
               MessageBox.Show("The selected data set has been successfully deleted.", "Data Deleted", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
               throw new Exception("Delete Data failed, please try again.");
            }
         }
         catch(Exception ex)
         {
            MessageBox.Show(Tools.getLastInnerExceptionMessage(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
         }

      }

      private void m_service_GetShareLinkCompleted(object sender, GetShareLinkCompletedEventArgs e)
      {
         try
         {
            // Any exception, whether from reading the result or from the clipboard, goes to the
            // catch, which reports it instead of the success message.
            System.Windows.Clipboard.SetText(e.Result);
            MessageBox.Show("The link to the requested data has been copied to the clipboard", "Link Copied", MessageBoxButton.OK, MessageBoxImage.Information);
         }
         catch (Exception ex)
         {
            MessageBox.Show("Unable to retrieve a link to the requested data.\n\r" + Tools.getLastInnerExceptionMessage(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
         }
      }

      private void m_service_SetFlaggedCompleted(object sender, SetDataFlaggedCompletedEventArgs e)
      {
         try
         {
            // A positive result is taken as the ID of the changed data set; zero or less does
            // nothing and shows no message.
            if(e.Result > 0)
            {
               // need to know if this was a flag or an unflag so that we know to show the mesage
               bool isFlag = true;
               // The local copy still holds the flag state from before the change, so its inverse
               // is the new state; if the ID is not in m_files, isFlag stays true and the message
               // is shown.
               for(int i=0; i<m_files.Count; i++)
               {
                  if (m_files[i].ID == e.Result)
                     isFlag = !m_files[i].Flagged; // the value is the opposite of what we want
               }

               // Re-reads that single entry so its flag reflects the server;
               // m_service_GetAcquisitionCompleted swaps it into the list.
               m_service.GetAcquisitionAsync(e.Result, false);

               // Only flagging shows a message; unflagging completes silently.
               if(isFlag)
                  MessageBox.Show("Your data has been flagged. A member of our support staff will get back to you.", "Data Flagged", MessageBoxButton.OK, MessageBoxImage.Information);
            }
         }
         catch(Exception ex)
         {
            MessageBox.Show(ex.InnerException.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
         }
      }

      private void m_service_PurchaseDataCompleted(object sender, PurchaseDataCompletedEventArgs e)
      {
         try
         {
            if (e.Error == null)
            {
               // Credits are re-requested because the purchase spent some; the returned entry then
               // replaces the old one by ID, keeping its position.
               m_service.GetNumCreditsASync();
               MessageBox.Show("Successfully purchased " + e.Result.Name, "Successful", MessageBoxButton.OK, MessageBoxImage.Information);

               // replace the file in the list with the updated one if it is there
               RallenexFile file = new RallenexFile(e.Result);

               for (int i = 0; i < m_files.Count; i++)
               {
                  if (m_files[i].ID == file.ID)
                  {
                     m_files.RemoveAt(i);
                     m_files.Insert(i, file);
                     break;
                  }
               }

               ApplyFilter();
            }
            else
            {
               MessageBox.Show(e.Error.Message, "Error Purchasing Data", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
         }
         catch (Exception ex)
         {
            MessageBox.Show(ex.InnerException.Message, "Error Purchasing Data", MessageBoxButton.OK, MessageBoxImage.Hand);

            // if something wasn't right update the credits and ack list so the user knows the reality
            m_service.GetNumCreditsASync();
            m_service.GetAllAcquisitionsAsync(cbSortMethod.SelectedIndex, cbShowAll.IsChecked.Value);
         }
      }

      private void m_service_GetFileURLCompleted(object sender, GetFileURLByIDCompletedEventArgs e)
      {
         try
         {
            // The user state is the path chosen for this request, so each pending download keeps
            // its own.
            m_downloads.Add(new RallenexFileDownload((string)e.UserState, e.Result));
             // Subscribers receive null as the EventArgs.
             if(DownloadStarted != null)
               DownloadStarted(this, null);
         }
         catch (Exception ex)
         {
            MessageBox.Show(Tools.getLastInnerExceptionMessage(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
         }
      }

      /// <summary>
      /// Completes both the row Refresh button and the re-read after flagging; e.File is already a
      /// RallenexFile, so unlike the other handlers no conversion is done.
      /// </summary>
      private void m_service_GetAcquisitionCompleted(object sender, GetAcquisitionArgs e)
      {
         try
         {
            // no cord center, must check the error state!
            if (e.Error == null)
            {
               for (int i = 0; i < m_files.Count; i++)
               {
                  if (m_files[i].ID == e.File.ID)
                  {
                     m_files.RemoveAt(i);
                     m_files.Insert(i, e.File);
                     break;
                  }
               }

               ApplyFilter();
            }
            else
            {
               MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

            }
         }
         catch (Exception ex)
         {
         }
      }


      /// <summary>
      /// Full reload, run synchronously on the application Dispatcher: m_files is cleared and
      /// rebuilt in the order the service returned, with no sorting done here. An error result
      /// returns early, leaving the current list as it was and showing nothing.
      /// </summary>
      private void m_service_GetAcquisitionsCompleted(object sender, GetAcquisitionsCompletedEventArgs e)
      {

         System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                              new Action(() =>
                              {
                                 try
                                 {
                                    if (e.Error != null)
                                       return;

                                    m_files.Clear();

                                    for (int i = 0; i < e.Result.Length; i++)
                                    {
                                       m_files.Add(new RallenexFile(e.Result[i]));
                                    }

                                    ApplyFilter();
                                 }
                                 catch (Exception ex)
                                 {                          
                                    MessageBox.Show("Unable to retrieve the list of ZEB data sets, please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                                 }
                              }));
          
      }
   

      /// <summary>
      /// Clears the master list and the filtered copy that the list box shows.
      /// </summary>
      public void Logout()
      {
         m_files.Clear();
         m_filteredFiles.Clear();
      }

      /// <summary>
      /// Sorting and the all-users choice are applied by the service; ApplyFilter only filters what
      /// comes back.
      /// </summary>
      public void RefreshFiles(SortMethod sortMethod, bool showAllUsers)
      {
         m_service.GetAllAcquisitionsAsync((int)sortMethod, showAllUsers);
      }

      private void cbSortMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         if (m_service != null)
         {
            RefreshFiles((SortMethod)cbSortMethod.SelectedIndex, cbShowAll.IsChecked.Value);
            // Only the sort choice is written to settings; the show-all choice is not kept.
            Settings.Default.MyFilesSort = cbSortMethod.SelectedIndex;
         }
      }

      private void cbShowAll_CheckChanged(object sender, RoutedEventArgs e)
      {
         if (m_service != null)
         {
            RefreshFiles((SortMethod)cbSortMethod.SelectedIndex, cbShowAll.IsChecked.Value);
         }
      }

      private void btDownload_Click(object sender, RoutedEventArgs e)
      {
         // The clicked button's DataContext is the RallenexFile of its row in the list box.
         RallenexFile file = (RallenexFile)((Button)sender).DataContext;

         var dialog = new System.Windows.Forms.SaveFileDialog();
         dialog.Filter = "Zip File (*.zip)|*.zip";
         dialog.Title = "Save Results";

         // The suggested name is the part before the first dot plus "_results.zip"; for example,
         // "scan.v2.laz" gives "scan_results.zip".
         dialog.FileName = file.Name.Split('.')[0] + "_results.zip";

         if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
         {  
            // The chosen path travels as the async user state and comes back in
            // m_service_GetFileURLCompleted.
            m_service.GetFileURLASync(file.ID, dialog.FileName);
         }
      }

      private void btRefresh_Click(object sender, RoutedEventArgs e)
      {
         RallenexFile file = (RallenexFile)((Button)sender).DataContext;
         // The updated entry arrives in m_service_GetAcquisitionCompleted.
         m_service.GetAcquisitionAsync(file.ID, false);
      }

      private void btPay_Click(object sender, RoutedEventArgs e)
      {
         RallenexFile file = (RallenexFile)((Button)sender).DataContext;

         // Only Yes purchases; No and Cancel both do nothing.
         if (MessageBox.Show("Are you sure that you would like to use " + file.Cost + " credits to purchase the results for " + file.Name + "?", "Are You Sure?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
         {
            m_service.PurchaseDataASync(file.ID);
         }
      }

      private void bFlagData_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            RallenexFile file = (RallenexFile)((Button)sender).DataContext;
            // Sends the inverse of the current flag, so the same button both flags and unflags;
            // the reply comes through m_service_SetFlaggedCompleted.
            m_service.FlagData(!file.Flagged, file.ID);

         }
         catch (Exception ex)
         {
            MessageBox.Show(Tools.getLastInnerExceptionMessage(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
         }
      }

      private void btShare_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            RallenexFile file = (RallenexFile)((Button)sender).DataContext;
            // numShareDays.Value is nullable; an empty spinner makes .Value throw, and the empty
            // catch then ends the click with no request sent.
            m_service.GetShareLink(file.ID, numShareDays.Value.Value);
         }
         catch (Exception ex)
         {
         }
      }

      private void numShareDays_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
      {
         // A null OldValue marks the first assignment from settings in the constructor, which
         // should not be written back; a null NewValue is an emptied spinner, which has no value.
         if (e.OldValue == null || e.NewValue == null)
            return;

         Settings.Default.ShareLinkNumDays = numShareDays.Value.Value;
      }

      private void btDelete_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            RallenexFile file = (RallenexFile)((Button)sender).DataContext;

            if (MessageBox.Show("Are you sure that you want to delete " + file.Name + "?", "Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
               // The outcome is reported by m_service_DeleteDataCompleted.
               m_service.DeleteData(file.ID);
            }
         }
         catch (Exception ex)
         {
         }
      }

      /// <summary>
      /// Rebuilds m_filteredFiles from scratch so it matches m_files and the current filter
      /// controls. Name matching is a case-insensitive substring test, and an empty search box
      /// matches every name.
      /// </summary>
      private void ApplyFilter()
      {  
         m_filteredFiles.Clear();

         for (int i = 0; i < m_files.Count; i++)
         {
            if (m_files[i].Name.ToLower().Contains(txtSearch.Text.ToLower()))
            {
               if (dateFrom.SelectedDate != null)
               {
                  // Entries on the "from" day itself are kept: from 10 May, an entry at 10 May
                  // 14:00 is not earlier, so it passes.
                  if (m_files[i].Date < dateFrom.SelectedDate)
                     continue;
               }

               if (dateTo.SelectedDate != null)
               {
                  // Subtracting a day keeps entries from the whole "to" day: with "to" 10 May, 10
                  // May 14:00 becomes 9 May 14:00 and is kept, while 11 May 09:00 becomes 10 May
                  // 09:00, which is later, so it is dropped.
                  if (m_files[i].Date.AddDays(-1) > dateTo.SelectedDate)
                     continue;
               }

               m_filteredFiles.Add(m_files[i]);
            }
         }
      }

      private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
      {
         ApplyFilter();
      }

      private void dateFrom_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
      {
         // Blacks out "to" dates before "from" so the range cannot be reversed. With no "from"
         // date, every "to" date is blacked out, unless a "to" date is still selected.
         dateTo.BlackoutDates.Clear();
         
         if (dateFrom.SelectedDate == null && dateTo.SelectedDate == null)
            dateTo.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.MaxValue));
         else if (dateFrom.SelectedDate != null)
            dateTo.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, dateFrom.SelectedDate.Value.AddDays(-1)));

         ApplyFilter();
      }

      private void dateTo_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
      {
         // Mirrors the rule above: "from" dates after "to" are blacked out, and all of them when
         // "to" and "from" are both empty.
         dateFrom.BlackoutDates.Clear();
         
         if(dateTo.SelectedDate == null && dateFrom.SelectedDate == null)
            dateFrom.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, DateTime.MaxValue));
         else if (dateTo.SelectedDate != null)
            dateFrom.BlackoutDates.Add(new CalendarDateRange(dateTo.SelectedDate.Value.AddDays(1), DateTime.MaxValue));
         
         ApplyFilter();
      }

   }

}
