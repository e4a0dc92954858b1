/*
 * Tests for ValviTor's non-WPF classes, and for RallenexService jobs driven the way the controls
 * drive them. Each test gets a fresh temp folder and a service pointed at a new ZebServer built
 * from a random name. Dispose resets the static payment switch and deletes the folder. Wait turns
 * each event-based job into a blocking call. The service tests run in a set order: register and
 * sign in, upload a zip, list it, then buy, download, flag, delete or manage users.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ValviTor;
using ValviTor.ZebServiceNew;
using Xunit;

namespace Tests
{
    /// <summary>
    /// ValviTor's classes that touch no WPF type, and its jobs through RallenexService as the
    /// controls use it. Completions come on worker threads here, as there is no UI thread.
    /// </summary>
    public class ValviTorTests : IDisposable
    {
        /// <summary>
        /// The GUID-named subfolder keeps repeated or concurrent runs from sharing files; Dispose
        /// removes it with everything inside.
        /// </summary>
        private string m_folder = Path.Combine(Path.GetTempPath(), "ValviTorTests", Guid.NewGuid().ToString("N"));
        private RallenexService m_service = new RallenexService();

        public ValviTorTests()
        {
            Directory.CreateDirectory(m_folder);
            // A new GUID string per test means no two tests build their service on the same server
            // object.
            m_service.Server = new ZebServer(Guid.NewGuid().ToString("N"), "ZebServiceNew");
        }

        public void Dispose()
        {
            // PaymentsAccepted is static and one test turns it on, so it is reset here to keep
            // later tests seeing refused payments.
            ZebServiceClient.PaymentsAccepted = false;
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Attaches a handler that stores the args and signals the event, then makes the call.
        /// Subscribing first matters, because a completion raised before the handler is attached
        /// would be missed and the wait would time out. The handler is never detached, so within
        /// one test it also runs on later completions of the same event.
        /// </summary>
        private static T Wait<T>(Action<EventHandler<T>> subscribe, Action call) where T : EventArgs
        {
            T args = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            subscribe((s, e) =>
            {
                args = e;
                done.Set();
            });
            call();
            // Ten seconds without a completion fails the test rather than hanging it.
            Assert.True(done.Wait(10000), "no completion");
            return args;
        }

        /// <summary>
        /// Polls up to 200 times, 50 ms apart, for about ten seconds in all. A timeout returns
        /// silently, so callers must assert on the state afterwards.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Builds a real zip with one text entry, used wherever a valid upload is needed.
        /// </summary>
        private string MakeZip(string name)
        {
            string path = Path.Combine(m_folder, name);
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry("scan.txt", "scan data");
                zip.Save(path);
            }
            return path;
        }

        private void RegisterAndSignIn(string userName)
        {
            RallenexFullUser user = new RallenexFullUser { FirstName = "Ann", Surname = "Lee", EmailAddress = "ann@example.org", UserName = userName, Password = "secret" };
            Assert.Null(Wait<RegisterUserCompletedEventArgs>(h => m_service.RegisterUserCompleted += h, () => m_service.RegisterUser(user)).Error);
            Assert.True(Wait<LoginCompletedArgs>(h => m_service.LoginCompleted += h, () => m_service.Login(userName, "secret")).Successful);
        }

        [Fact]
        public void AddUploadQueuesAValidZipAndRefusesACorruptOne()
        {
            RallenexFileUploads uploads = new RallenexFileUploads();
            string corrupt = Path.Combine(m_folder, "corrupt.zip");
            // Plain text under a .zip name: AddUpload must throw for it and leave the list holding
            // only the good file.
            File.WriteAllText(corrupt, "not a zip file");

            uploads.AddUpload(new RallenexFileUpload(MakeZip("good.zip"), "file:///unused/"));
            Assert.ThrowsAny<Exception>(() => uploads.AddUpload(new RallenexFileUpload(corrupt, "file:///unused/")));

            Assert.Single(uploads);
            Assert.EndsWith("good.zip", uploads[0].Name);
        }

        [Fact]
        public void GetAcquisitionArgsKeepsAnErrorInsteadOfAFile()
        {
            Exception error = new Exception("service fault");
            // The two-argument form keeps the given error. The one-argument form with null must
            // still supply an error of its own.
            GetAcquisitionArgs fault = new GetAcquisitionArgs(null, error);
            Assert.Null(fault.File);
            Assert.Same(error, fault.Error);

            GetAcquisitionArgs unconvertible = new GetAcquisitionArgs(null);
            Assert.Null(unconvertible.File);
            Assert.NotNull(unconvertible.Error);

            GetAcquisitionArgs ok = new GetAcquisitionArgs(new ZebFileProperties { ID = 4, Name = "a.zip" }, null);
            Assert.Equal(4, ok.File.ID);
            Assert.Null(ok.Error);
        }

        [Fact]
        public void ZebUsersUpdatesInPlaceAddsUnknownUsersAndRemovesByUserName()
        {
            ZebUsers users = new ZebUsers();
            users.Add(new ZebUser(new ZebUserProperties { ID = 1, UserName = "ann", FirstName = "Ann", Surname = "Lee", CreditLimit = 10 }));
            ZebUser ann = users[0];

            // ID 1 already exists, so its object is updated in place, and a CreditLimit of -1
            // reads as no limit. ID 2 is unknown and gets appended at index 1.
            users.UpdateUser(new ZebUserProperties { ID = 1, UserName = "ann", FirstName = "Ann", Surname = "Lee", IsAdmin = true, CreditLimit = -1 });
            users.UpdateUser(new ZebUserProperties { ID = 2, UserName = "bob", FirstName = "Bob", Surname = "Ray" });

            Assert.Same(ann, users[0]);
            Assert.True(ann.IsAdmin);
            Assert.False(ann.HasCreditLimit);
            Assert.Equal("Bob Ray", users[1].DisplayName);

            // Removal matches on UserName, so only bob remains.
            users.RemoveUserByUserName("ann");
            Assert.Equal(new[] { "bob" }, System.Linq.Enumerable.Select(users, u => u.UserName));
        }

        [Fact]
        public void SignInChecksThePasswordAndReportsTheError()
        {
            RegisterAndSignIn("ann");

            // The account is already signed in, yet a wrong password must still give Successful
            // false together with an Error.
            LoginCompletedArgs wrong = Wait<LoginCompletedArgs>(h => m_service.LoginCompleted += h, () => m_service.Login("ann", "guess"));
            Assert.False(wrong.Successful);
            Assert.NotNull(wrong.Error);
        }

        private RallenexFile[] ListFiles()
        {
            // Each returned properties item is wrapped in a RallenexFile so tests can read Name,
            // ID and Cost.
            GetAcquisitionsCompletedEventArgs list = Wait<GetAcquisitionsCompletedEventArgs>(h => m_service.GetAcquisitionsCompleted += h, () => m_service.GetAllAcquisitionsAsync((int)UCMyFiles.SortMethod.ByDate, false));
            return list.Result.Select(p => new RallenexFile(p)).ToArray();
        }

        /// <summary>
        /// Uploads the zip as the program does once a file is picked, and returns it as listed.
        /// </summary>
        private RallenexFile Upload(string zip)
        {
            RallenexFileUploads uploads = new RallenexFileUploads();
            uploads.AddUpload(new RallenexFileUpload(zip, m_service.getUploadURL()));
            uploads[0].Start();
            // Waits until the status leaves both Waiting and Uploading, then requires Complete, so
            // a failed upload fails here and not in the listing.
            WaitFor(() => uploads[0].Status != "Waiting" && uploads[0].Status != "Uploading");
            Assert.Equal("Complete", uploads[0].Status);
            // Single throws if the name matches no listed file or more than one.
            return ListFiles().Single(f => f.Name == Path.GetFileName(zip));
        }

        [Fact]
        public void UploadedZipIsListedAndDownloadsOnceBought()
        {
            RegisterAndSignIn("ann");
            string zip = MakeZip("site 1.zip");
            RallenexFile file = Upload(zip);

            // Not bought yet: the error surfaces when Result is read, as the handlers expect.
            GetFileURLByIDCompletedEventArgs refused = Wait<GetFileURLByIDCompletedEventArgs>(h => m_service.GetFileURLCompleted += h, () => m_service.GetFileURLASync(file.ID, null));
            // The refusal is held until Result is read, and then surfaces as a
            // TargetInvocationException.
            Assert.IsType<TargetInvocationException>(Record.Exception(() => refused.Result));
            // With no credits bought, the purchase must come back with an error.
            Assert.NotNull(Wait<PurchaseDataCompletedEventArgs>(h => m_service.PurchaseDataCompleted += h, () => m_service.PurchaseDataASync(file.ID)).Error);

            ZebServiceClient.PaymentsAccepted = true;
            // Buying CREDITS10 yields 10 credits. After the purchase the balance is 10 minus the
            // file's cost; a cost of 3 would leave 7.
            Assert.Equal(10, Wait<ProcessCardPaymentCompletedEventArgs>(h => m_service.ProcessPaymentCompleted += h, () => m_service.ProcessPaymentASync("token", "CREDITS10", "")).Result);
            Assert.Null(Wait<PurchaseDataCompletedEventArgs>(h => m_service.PurchaseDataCompleted += h, () => m_service.PurchaseDataASync(file.ID)).Error);
            Assert.Equal(10 - file.Cost, Wait<GetNumCreditsCompletedEventArgs>(h => m_service.GetNumCreditsCompleted += h, () => m_service.GetNumCreditsASync()).Result);

            // The path chosen for the download comes back with its own reply, as UCMyFiles reads it.
            string saved = Path.Combine(m_folder, "results.zip");
            // The save path is passed as user state and returned unchanged with the reply, so the
            // download target travels with the URL.
            GetFileURLByIDCompletedEventArgs found = Wait<GetFileURLByIDCompletedEventArgs>(h => m_service.GetFileURLCompleted += h, () => m_service.GetFileURLASync(file.ID, saved));
            Assert.Equal(saved, found.UserState);
            RallenexFileDownload download = new RallenexFileDownload((string)found.UserState, found.Result);
            // Once the status is no longer Downloading, a byte-for-byte match with the uploaded
            // zip shows the download finished intact.
            WaitFor(() => download.Status != "Downloading");
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(saved));
        }

        [Fact]
        public void FlagShareAndDeleteADataSet()
        {
            RegisterAndSignIn("ann");
            RallenexFile file = Upload(MakeZip("site.zip"));

            // FlagData reports the ID it changed; fetching the acquisition again shows Flagged
            // set.
            Assert.Equal(file.ID, Wait<SetDataFlaggedCompletedEventArgs>(h => m_service.SetFlaggedCompleted += h, () => m_service.FlagData(true, file.ID)).Result);
            Assert.True(Wait<GetAcquisitionArgs>(h => m_service.GetAcquisitionCompleted += h, () => m_service.GetAcquisitionAsync(file.ID, false)).File.Flagged);

            // In this setup the share-link request for 7 must end in an error.
            Assert.NotNull(Wait<GetShareLinkCompletedEventArgs>(h => m_service.GetShareLinkCompleted += h, () => m_service.GetShareLink(file.ID, 7)).Error);

            // After deletion the listing is empty, and fetching the ID gives an error instead of a
            // file.
            Assert.True(Wait<DeleteDataCompletedEventArgs>(h => m_service.DeleteDataCompleted += h, () => m_service.DeleteData(file.ID)).Result);
            Assert.Empty(ListFiles());
            GetAcquisitionArgs gone = Wait<GetAcquisitionArgs>(h => m_service.GetAcquisitionCompleted += h, () => m_service.GetAcquisitionAsync(file.ID, false));
            Assert.Null(gone.File);
            Assert.NotNull(gone.Error);
        }

        [Fact]
        public void AdministratorAddsUsersAndPromotingOneRemovesItsCreditLimit()
        {
            RegisterAndSignIn("ann");
            Assert.Null(Wait<CreateUserCompletedEventArgs>(h => m_service.CreateUserCompleted += h, () => m_service.CreateUserAsync("Bob", "Ray", "bob@example.org", "bob", false, "pw", "pw")).Error);

            ZebUsers users = new ZebUsers();
            // The list is built in the order the service returns it, and bob is expected second,
            // after ann.
            foreach (ZebUserProperties user in Wait<GetUsersCompletedEventArgs>(h => m_service.GetUsersCompleted += h, () => m_service.GetUsersASync()).Result)
                users.Add(new ZebUser(user));
            ZebUser bob = users[1];
            Assert.Equal("bob", bob.UserName);

            // Bob first gets a limit of 5. He is then promoted, and the reply is fed back through
            // UpdateUser, which updates bob's own object in place because the ID matches.
            Assert.Null(Wait<UpdateUsersCompletedEventArgs>(h => m_service.UpdateUsersCompleted += h, () => m_service.SetCreditLimit(bob.ID, 5)).Error);
            bob.IsAdmin = true;
            users.UpdateUser(Wait<UpdateUserCompletedEventArgs>(h => m_service.UpdateUserCompleted += h, () => m_service.UpdateUser(bob)).Result);
            Assert.True(bob.IsAdmin);
            // A CreditLimit of -1 shows that promotion removed the limit that was just set.
            Assert.Equal(-1, bob.CreditLimit);
        }
    }
}
