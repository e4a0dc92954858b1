/*
 * Builds the one service and the download and upload lists, gives them to the tab controls, and
 * binds the lists to the Manage tab's list boxes. Sign-in runs in two steps: the button disables
 * itself and calls Login, and LoginCompleted either reports the error or unlocks the tabs and asks
 * the service for credits, products and account details. The server box starts with the public
 * entry and gains each server the listener hears. Signing out locks the tabs again, and closing
 * stops the listener and saves the user settings.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using ValviTor.Properties;
using ValviTor.ZebServiceNew;

namespace ValviTor
{
    /// <summary>
    /// The start: one service, one list of downloads and one of uploads, handed to the controls in
    /// the tabs, with the sign-in above them.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The UDP port that local servers announce themselves on.
        /// </summary>
        private const int ZebServerPort = 15000;

        private RallenexService m_service;
        private RallenexFileDownloads m_downloads;
        private RallenexFileUploads m_uploads;
        private UCMyFiles m_myFiles;
        private ZebServerListener m_serverListener;

        public MainWindow()
        {
            InitializeComponent();

            m_service = new RallenexService();
            m_downloads = new RallenexFileDownloads();
            m_uploads = new RallenexFileUploads();

            m_myFiles = new UCMyFiles(ref m_service, ref m_downloads);
            // Starting either a download or an upload switches to the Manage tab, whose list boxes
            // show the two lists.
            m_myFiles.DownloadStarted += (s, e) => tabManage.IsSelected = true;
            UCUpload upload = new UCUpload(ref m_service);
            upload.CurrentUploads = m_uploads;
            upload.UploadStarted += (s, e) => tabManage.IsSelected = true;
            UCRegister register = new UCRegister(ref m_service);
            register.UserRegisteredEvent += register_UserRegisteredEvent;

            tabMyFiles.Content = m_myFiles;
            tabUpload.Content = upload;
            tabAdministration.Content = new UCAdministration(ref m_service);
            tabRegister.Content = register;
            lbUploads.ItemsSource = m_uploads;
            lbDownloads.ItemsSource = m_downloads;

            // Any upload added to m_uploads, by any code, is started at once through this handler.
            m_uploads.CollectionChanged += m_uploads_CollectionChanged;
            m_service.LoginCompleted += m_service_LoginCompleted;
            m_service.GetNumCreditsCompleted += m_service_GetNumCreditsCompleted;

            cbServers.Items.Add(new ZebServer("Public server", "ZebServiceNew"));
            // The public entry is chosen first, so a server is selected before sign-in is
            // possible.
            cbServers.SelectedIndex = 0;

            // Servers are announced on the listener's own thread, so they are added on this one.
            m_serverListener = new ZebServerListener(ZebServerPort);
            m_serverListener.ZebServerDiscovered += (s, e) => Dispatcher.BeginInvoke(new Action(() => cbServers.Items.Add(e.Server)));
            m_serverListener.StartListening();
        }

        /// <summary>
        /// Each upload is started as it is added.
        /// </summary>
        private void m_uploads_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Remove and Reset changes carry no NewItems, so there is nothing to start.
            if (e.NewItems == null)
                return;

            foreach (RallenexFileUpload upload in e.NewItems)
                upload.Start();
        }

        private void cbServers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives a null SelectedItem, and the cast passes that null on to
            // the service.
            m_service.Server = (ZebServer)cbServers.SelectedItem;
        }

        private void bLogin_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until LoginCompleted turns it back on, so a second Login
            // can't start while one is pending.
            bLogin.IsEnabled = false;
            m_service.Login(tbUserName.Text, tbPassword.Password);
        }

        /// <summary>
        /// On success loads the user's data sets with the saved sort, the credits, the products
        /// and the account details.
        /// </summary>
        private void m_service_LoginCompleted(object sender, LoginCompletedArgs e)
        {
            bLogin.IsEnabled = true;
            if (!e.Successful)
            {
                // No exception means the service refused the sign-in without one, so a generic
                // message is shown; otherwise the innermost exception's message is shown.
                MessageBox.Show(e.Error == null ? "Unable to sign in, please try again." : Tools.getLastInnerExceptionMessage(e.Error), "Sign In", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            ShowSignedIn(true);
            tabMyFiles.IsSelected = true;
            // The saved sort is kept as an int (default 0) and is cast back to
            // UCMyFiles.SortMethod here.
            m_myFiles.RefreshFiles((UCMyFiles.SortMethod)Settings.Default.MyFilesSort, false);
            m_service.GetNumCreditsASync();
            m_service.GetProductsAsync();
            m_service.GetAccountDetailsAsync();
        }

        private void m_service_GetNumCreditsCompleted(object sender, GetNumCreditsCompletedEventArgs e)
        {
            // A failed credits call leaves the label as it was.
            if (e.Error == null)
                lblCredits.Content = "Credits: " + e.Result;
        }

        private void bLogout_Click(object sender, RoutedEventArgs e)
        {
            m_myFiles.Logout();
            ShowSignedIn(false);
            tabRegister.IsSelected = true;
            lblCredits.Content = "";
            // The password is cleared but the user name is kept, so signing in again needs only
            // the password.
            tbPassword.Password = "";
        }

        private void ShowSignedIn(bool signedIn)
        {
            // The server and credentials are locked while signed in, so the server can't change
            // during a session; signed out, only the Register tab stays usable.
            cbServers.IsEnabled = tbUserName.IsEnabled = tbPassword.IsEnabled = !signedIn;
            bLogin.Visibility = signedIn ? Visibility.Collapsed : Visibility.Visible;
            bLogout.Visibility = signedIn ? Visibility.Visible : Visibility.Collapsed;
            tabMyFiles.IsEnabled = tabUpload.IsEnabled = tabManage.IsEnabled = tabAdministration.IsEnabled = signedIn;
        }

        private void register_UserRegisteredEvent(RallenexFullUser user)
        {
            // The new user name is filled in and focus moves to the password, so the user can sign
            // in next.
            tbUserName.Text = user.UserName;
            tbPassword.Focus();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_serverListener.StopListening();
            // Saving here keeps the user-scoped settings, such as MyFilesSort, for the next run.
            Settings.Default.Save();
        }
    }
}
