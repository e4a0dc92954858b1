// Stand-in for the remote ZEB service, whose client (namespace ValviTor.ZebServiceNew) is normally a
// generated service reference: its data types, its completion arguments and a client that does the
// server's work in memory, one server for each endpoint address. Uploads and downloads are file://
// URLs into a folder of its own under the temp folder. It is billing too, and answers unpaid.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace ValviTor.ZebServiceNew
{
    /// <summary>
    /// XxxAsync calls queue their work on the thread pool, run it while holding a lock on the
    /// static host table, and post the matching XxxCompleted event back through an AsyncOperation,
    /// with any thrown exception carried as the event's Error. A null endpoint address shares the
    /// empty key's server with other clients, but the signed-in user belongs to each client
    /// instance. Files put in a GetUploadURL folder become data sets on the next data-set call,
    /// costing one credit per started 1048576 bytes, at least one.
    /// </summary>
    public class ZebFileProperties
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public int Cost { get; set; }
        public bool Flagged { get; set; }
    }

    public class ZebProduct
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public int NumCredits { get; set; }
        public bool PayByCC { get; set; }
    }

    public class ZebUserProperties
    {
        public int ID { get; set; }
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// The credits the user may spend; -1 is no limit.
        /// </summary>
        public int CreditLimit { get; set; }
    }

    public class ZebAccountDetails
    {
        public int AvailableCredit { get; set; }
        public int OutstandingBalance { get; set; }
    }

    /// <summary>
    /// As a generated client's: reading Result when Error is set throws a TargetInvocationException
    /// around the error.
    /// </summary>
    public class ZebCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        private T m_result;

        public ZebCompletedEventArgs(object result, Exception error, object userState = null) : base(error, false, userState)
        {
            if (error == null) m_result = (T)result;
        }

        public T Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return m_result;
            }
        }
    }

    public class LoginCompletedEventArgs : ZebCompletedEventArgs<bool> { public LoginCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class RegisterUserCompletedEventArgs : ZebCompletedEventArgs<int> { public RegisterUserCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetUsersCompletedEventArgs : ZebCompletedEventArgs<ZebUserProperties[]> { public GetUsersCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class CreateUserCompletedEventArgs : ZebCompletedEventArgs<int> { public CreateUserCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class DeleteUserCompletedEventArgs : ZebCompletedEventArgs<string> { public DeleteUserCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class UpdateUsersCompletedEventArgs : ZebCompletedEventArgs<int> { public UpdateUsersCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class UpdateUserCompletedEventArgs : ZebCompletedEventArgs<ZebUserProperties> { public UpdateUserCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class ResetUserPasswordCompletedEventArgs : ZebCompletedEventArgs<string> { public ResetUserPasswordCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class RedeemCreditsCompletedEventArgs : ZebCompletedEventArgs<int> { public RedeemCreditsCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class ProcessCardPaymentCompletedEventArgs : ZebCompletedEventArgs<int> { public ProcessCardPaymentCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class PayOnAccountCompletedEventArgs : ZebCompletedEventArgs<int> { public PayOnAccountCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetAllProductsCompletedEventArgs : ZebCompletedEventArgs<ZebProduct[]> { public GetAllProductsCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetAccountDetailsCompletedEventArgs : ZebCompletedEventArgs<ZebAccountDetails> { public GetAccountDetailsCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetTermsLinkCompletedEventArgs : ZebCompletedEventArgs<string> { public GetTermsLinkCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetNumCreditsCompletedEventArgs : ZebCompletedEventArgs<int> { public GetNumCreditsCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetAcquisitionsCompletedEventArgs : ZebCompletedEventArgs<ZebFileProperties[]> { public GetAcquisitionsCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetAcquisitionIDsCompletedEventArgs : ZebCompletedEventArgs<ZebFileProperties[]> { public GetAcquisitionIDsCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetAcquisitionCompletedEventArgs : ZebCompletedEventArgs<ZebFileProperties> { public GetAcquisitionCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetFileURLByIDCompletedEventArgs : ZebCompletedEventArgs<string> { public GetFileURLByIDCompletedEventArgs(object r, Exception e, object s) : base(r, e, s) { } }
    public class PurchaseDataCompletedEventArgs : ZebCompletedEventArgs<ZebFileProperties> { public PurchaseDataCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class SetDataFlaggedCompletedEventArgs : ZebCompletedEventArgs<int> { public SetDataFlaggedCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class GetShareLinkCompletedEventArgs : ZebCompletedEventArgs<string> { public GetShareLinkCompletedEventArgs(object r, Exception e) : base(r, e) { } }
    public class DeleteDataCompletedEventArgs : ZebCompletedEventArgs<bool> { public DeleteDataCompletedEventArgs(object r, Exception e) : base(r, e) { } }

    /// <summary>
    /// The service's client. Each XxxAsync call runs on a worker thread and raises XxxCompleted on
    /// the caller's SynchronizationContext, as a generated client does.
    /// </summary>
    public class ZebServiceClient
    {
        private class Account
        {
            public int Credits;
            public int AvailableCredit;
            public int OutstandingBalance;
            public string[] Details;
        }

        private class Member : ZebUserProperties
        {
            public string Password;
            public Account Account;
            public int Spent;
        }

        private class DataSet : ZebFileProperties
        {
            public Member Owner;
            public string Path;
            public bool Purchased;
        }

        /// <summary>
        /// One server: its users, data sets, upload folders and products.
        /// </summary>
        private class Host
        {
            public string Folder = Path.Combine(Path.GetTempPath(), "ZebServiceNew", Guid.NewGuid().ToString("N"));
            public List<Member> Members = new List<Member>();
            public List<DataSet> DataSets = new List<DataSet>();
            public Dictionary<string, Member> Uploads = new Dictionary<string, Member>();
            public ZebProduct[] Products =
            {
                new ZebProduct { Code = "CREDITS10", Description = "10 credits", NumCredits = 10, PayByCC = true },
                new ZebProduct { Code = "CREDITS100", Description = "100 credits", NumCredits = 100, PayByCC = true },
                new ZebProduct { Code = "CREDITS1000", Description = "1000 credits", NumCredits = 1000, PayByCC = false }
            };
            public int LastID;

            public Host()
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, "terms.html"), "<html><body><h1>Terms &amp; Conditions of Sale</h1></body></html>");
            }
        }

        private static readonly Dictionary<string, Host> s_hosts = new Dictionary<string, Host>();

        /// <summary>
        /// Billing answers unpaid: card payments and payments on account are refused unless a
        /// test's own call sets this.
        /// </summary>
        public static bool PaymentsAccepted;

        private Member m_user;

        public string EndpointAddress { get; set; }

        public event EventHandler<LoginCompletedEventArgs> LoginCompleted;
        public event EventHandler<RegisterUserCompletedEventArgs> RegisterUserCompleted;
        public event EventHandler<GetUsersCompletedEventArgs> GetUsersCompleted;
        public event EventHandler<CreateUserCompletedEventArgs> CreateUserCompleted;
        public event EventHandler<DeleteUserCompletedEventArgs> DeleteUserCompleted;
        public event EventHandler<UpdateUsersCompletedEventArgs> UpdateUsersCompleted;
        public event EventHandler<UpdateUserCompletedEventArgs> UpdateUserCompleted;
        public event EventHandler<ResetUserPasswordCompletedEventArgs> ResetUserPasswordCompleted;
        public event EventHandler<RedeemCreditsCompletedEventArgs> RedeemCreditsCompleted;
        public event EventHandler<ProcessCardPaymentCompletedEventArgs> ProcessCardPaymentCompleted;
        public event EventHandler<PayOnAccountCompletedEventArgs> PayOnAccountCompleted;
        public event EventHandler<GetAllProductsCompletedEventArgs> GetAllProductsCompleted;
        public event EventHandler<GetAccountDetailsCompletedEventArgs> GetAccountDetailsCompleted;
        public event EventHandler<GetTermsLinkCompletedEventArgs> GetTermsLinkCompleted;
        public event EventHandler<GetNumCreditsCompletedEventArgs> GetNumCreditsCompleted;
        public event EventHandler<GetAcquisitionsCompletedEventArgs> GetAcquisitionsCompleted;
        public event EventHandler<GetAcquisitionIDsCompletedEventArgs> GetAcquisitionIDsCompleted;
        public event EventHandler<GetAcquisitionCompletedEventArgs> GetAcquisitionCompleted;
        public event EventHandler<GetFileURLByIDCompletedEventArgs> GetFileURLByIDCompleted;
        public event EventHandler<PurchaseDataCompletedEventArgs> PurchaseDataCompleted;
        public event EventHandler<SetDataFlaggedCompletedEventArgs> SetDataFlaggedCompleted;
        public event EventHandler<GetShareLinkCompletedEventArgs> GetShareLinkCompleted;
        public event EventHandler<DeleteDataCompletedEventArgs> DeleteDataCompleted;

        #region sign-in and users

        public void LoginAsync(string userName, string password)
        {
            m_user = null;
            Call(() =>
            {
                Member member = Server.Members.FirstOrDefault(m => m.UserName == userName && m.Password == password && m.IsActive);
                if (member == null) throw new Exception("The user name or password is incorrect, or the user is no longer active.");
                m_user = member;
                return true;
            }, (r, e) => new LoginCompletedEventArgs(r, e), () => LoginCompleted);
        }

        /// <summary>
        /// Registers a new account, whose first user is its administrator.
        /// </summary>
        public void RegisterUserAsync(string firstName, string surname, string email, string userName, string password, string company, string address1, string address2, string address3, string postCode, string country, string phoneNumber)
        {
            Call(() => AddMember(new Account { Details = new[] { company, address1, address2, address3, postCode, country, phoneNumber } }, firstName, surname, email, userName, true, password, password),
                (r, e) => new RegisterUserCompletedEventArgs(r, e), () => RegisterUserCompleted);
        }

        public void GetUsersAsync()
        {
            Call(() => AccountMembers().Select(CopyOf).ToArray(), (r, e) => new GetUsersCompletedEventArgs(r, e), () => GetUsersCompleted);
        }

        public void CreateUserAsync(string firstName, string surname, string email, string userName, bool isAdmin, string password, string passwordConfirm)
        {
            Call(() => AddMember(Admin.Account, firstName, surname, email, userName, isAdmin, password, passwordConfirm),
                (r, e) => new CreateUserCompletedEventArgs(r, e), () => CreateUserCompleted);
        }

        /// <summary>
        /// Promoting a user to administrator removes the user's credit limit.
        /// </summary>
        public void UpdateUserAsync(int id, bool isAdmin, bool isActive)
        {
            Call(() =>
            {
                Member member = AccountMember(m => m.ID == id);
                if (isAdmin && !member.IsAdmin) member.CreditLimit = -1;
                member.IsAdmin = isAdmin;
                member.IsActive = isActive;
                return CopyOf(member);
            }, (r, e) => new UpdateUserCompletedEventArgs(r, e), () => UpdateUserCompleted);
        }

        /// <summary>
        /// Sets a user's credit limit; -1 is no limit.
        /// </summary>
        public void UpdateUsersAsync(int id, int creditLimit)
        {
            Call(() => AccountMember(m => m.ID == id).CreditLimit = creditLimit, (r, e) => new UpdateUsersCompletedEventArgs(r, e), () => UpdateUsersCompleted);
        }

        public void DeleteUserAsync(string userName)
        {
            Call(() =>
            {
                Member member = AccountMember(m => m.UserName == userName);
                Server.Members.Remove(member);
                return member.UserName;
            }, (r, e) => new DeleteUserCompletedEventArgs(r, e), () => DeleteUserCompleted);
        }

        public void ResetUserPasswordAsync(string userName)
        {
            Call(() =>
            {
                Member member = AccountMember(m => m.UserName == userName);
                member.Password = Guid.NewGuid().ToString("N").Substring(0, 8);
                return "The password for " + userName + " has been reset to " + member.Password;
            }, (r, e) => new ResetUserPasswordCompletedEventArgs(r, e), () => ResetUserPasswordCompleted);
        }

        #endregion

        #region credits and account

        public void GetNumCreditsAsync()
        {
            Call(() => User.Account.Credits, (r, e) => new GetNumCreditsCompletedEventArgs(r, e), () => GetNumCreditsCompleted);
        }

        /// <summary>
        /// This server has issued no codes, so every code is refused.
        /// </summary>
        public void RedeemCreditsAsync(string code)
        {
            Call(() => { throw new Exception("The code " + code + " is not valid."); }, (r, e) => new RedeemCreditsCompletedEventArgs(r, e), () => RedeemCreditsCompleted);
        }

        public void ProcessCardPaymentAsync(string token, string productCode, string reference)
        {
            Call(() => Pay(productCode, false), (r, e) => new ProcessCardPaymentCompletedEventArgs(r, e), () => ProcessCardPaymentCompleted);
        }

        public void PayOnAccountAsync(string productCode, string reference)
        {
            Call(() => Pay(productCode, true), (r, e) => new PayOnAccountCompletedEventArgs(r, e), () => PayOnAccountCompleted);
        }

        public void GetAllProductsAsync()
        {
            Call(() => Server.Products.Select(p => new ZebProduct { Code = p.Code, Description = p.Description, NumCredits = p.NumCredits, PayByCC = p.PayByCC }).ToArray(),
                (r, e) => new GetAllProductsCompletedEventArgs(r, e), () => GetAllProductsCompleted);
        }

        public void GetAccountDetailsAsync()
        {
            Call(() => new ZebAccountDetails { AvailableCredit = User.Account.AvailableCredit, OutstandingBalance = User.Account.OutstandingBalance },
                (r, e) => new GetAccountDetailsCompletedEventArgs(r, e), () => GetAccountDetailsCompleted);
        }

        public void GetTermsLinkAsync()
        {
            Call(() => new Uri(Path.Combine(Server.Folder, "terms.html")).AbsoluteUri, (r, e) => new GetTermsLinkCompletedEventArgs(r, e), () => GetTermsLinkCompleted);
        }

        #endregion

        #region data sets

        /// <summary>
        /// Sorted by name, user or date (newest first) for sortMethod 0, 1 or 2. Only an
        /// administrator's showAllUsers shows the data sets of the account's other users.
        /// </summary>
        public void GetAcquisitionsAsync(int sortMethod, bool showAllUsers)
        {
            Call(() =>
            {
                IEnumerable<DataSet> sets = Visible(showAllUsers);
                if (sortMethod == 0) sets = sets.OrderBy(d => d.Name);
                if (sortMethod == 1) sets = sets.OrderBy(d => d.Owner.UserName);
                if (sortMethod == 2) sets = sets.OrderByDescending(d => d.Date);
                return sets.Select(CopyOf).ToArray();
            }, (r, e) => new GetAcquisitionsCompletedEventArgs(r, e), () => GetAcquisitionsCompleted);
        }

        /// <summary>
        /// The data sets among ids that the user may see; the refresh flag changes nothing here.
        /// </summary>
        public void GetAcquisitionIDsAsync(int[] ids, bool refresh)
        {
            Call(() => Visible(true).Where(d => ids.Contains(d.ID)).Select(CopyOf).ToArray(), (r, e) => new GetAcquisitionIDsCompletedEventArgs(r, e), () => GetAcquisitionIDsCompleted);
        }

        public void GetAcquisitionAsync(int id, bool refresh)
        {
            Call(() => CopyOf(Find(id)), (r, e) => new GetAcquisitionCompletedEventArgs(r, e), () => GetAcquisitionCompleted);
        }

        public void GetFileURLByIDAsync(int id, object userState)
        {
            Call(() => new Uri(Purchased(id).Path).AbsoluteUri, (r, e) => new GetFileURLByIDCompletedEventArgs(r, e, userState), () => GetFileURLByIDCompleted);
        }

        public void GetShareLinkAsync(int id, int numDays)
        {
            Call(() =>
            {
                if (numDays < 1) throw new Exception("A shared link must last at least one day.");
                return new Uri(Purchased(id).Path).AbsoluteUri + "?expires=" + DateTime.Today.AddDays(numDays).ToString("yyyy-MM-dd");
            }, (r, e) => new GetShareLinkCompletedEventArgs(r, e), () => GetShareLinkCompleted);
        }

        /// <summary>
        /// Takes the data set's cost from the account's credits, once; fails when the credits or
        /// the user's credit limit fall short.
        /// </summary>
        public void PurchaseDataAsync(int id)
        {
            Call(() =>
            {
                DataSet set = Find(id);
                Member user = User;
                if (!set.Purchased)
                {
                    if (user.Account.Credits < set.Cost) throw new Exception("You have " + user.Account.Credits + " credits, and " + set.Name + " costs " + set.Cost + ".");
                    if (user.CreditLimit >= 0 && user.Spent + set.Cost > user.CreditLimit) throw new Exception("This purchase would take you over your credit limit of " + user.CreditLimit + ".");
                    user.Account.Credits -= set.Cost;
                    user.Spent += set.Cost;
                    set.Purchased = true;
                }
                return CopyOf(set);
            }, (r, e) => new PurchaseDataCompletedEventArgs(r, e), () => PurchaseDataCompleted);
        }

        public void SetDataFlaggedAsync(bool flag, int id)
        {
            Call(() =>
            {
                Find(id).Flagged = flag;
                return id;
            }, (r, e) => new SetDataFlaggedCompletedEventArgs(r, e), () => SetDataFlaggedCompleted);
        }

        public void DeleteDataAsync(int id)
        {
            Call(() =>
            {
                DataSet set = Find(id);
                File.Delete(set.Path);
                return Server.DataSets.Remove(set);
            }, (r, e) => new DeleteDataCompletedEventArgs(r, e), () => DeleteDataCompleted);
        }

        /// <summary>
        /// A new folder URL, ending in '/', to put the user's zip files in; each file put there
        /// becomes one of the user's data sets.
        /// </summary>
        public string GetUploadURL()
        {
            lock (s_hosts)
            {
                string folder = Path.Combine(Server.Folder, "uploads", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                Server.Uploads[folder] = User;
                return new Uri(folder + Path.DirectorySeparatorChar).AbsoluteUri;
            }
        }

        #endregion

        private Host Server
        {
            get
            {
                Host host;
                if (!s_hosts.TryGetValue(EndpointAddress ?? "", out host))
                {
                    host = s_hosts[EndpointAddress ?? ""] = new Host();
                }
                return host;
            }
        }

        private Member User
        {
            get
            {
                if (m_user == null || !Server.Members.Contains(m_user)) throw new Exception("Please sign in.");
                return m_user;
            }
        }

        private Member Admin
        {
            get
            {
                if (!User.IsAdmin) throw new Exception("Only an administrator can manage users.");
                return m_user;
            }
        }

        private IEnumerable<Member> AccountMembers()
        {
            return Server.Members.Where(m => m.Account == Admin.Account);
        }

        private Member AccountMember(Func<Member, bool> match)
        {
            Member member = AccountMembers().FirstOrDefault(match);
            if (member == null) throw new Exception("No such user.");
            return member;
        }

        private int AddMember(Account account, string firstName, string surname, string email, string userName, bool isAdmin, string password, string passwordConfirm)
        {
            if (String.IsNullOrEmpty(userName) || Server.Members.Any(m => m.UserName == userName)) throw new Exception("The user name '" + userName + "' is empty or taken.");
            if (password != passwordConfirm) throw new Exception("The passwords do not match.");
            Member member = new Member { ID = ++Server.LastID, FirstName = firstName, Surname = surname, Email = email, UserName = userName, IsAdmin = isAdmin, IsActive = true, CreditLimit = -1, Password = password, Account = account };
            Server.Members.Add(member);
            return member.ID;
        }

        private int Pay(string productCode, bool onAccount)
        {
            Account account = User.Account;
            ZebProduct product = Server.Products.FirstOrDefault(p => p.Code == productCode);
            if (product == null) throw new Exception("No such product.");
            if (!PaymentsAccepted || (onAccount && product.NumCredits > account.AvailableCredit)) throw new Exception("The payment was declined.");
            if (onAccount)
            {
                account.AvailableCredit -= product.NumCredits;
                account.OutstandingBalance += product.NumCredits;
            }
            account.Credits += product.NumCredits;
            return product.NumCredits;
        }

        /// <summary>
        /// The user's data sets, and with all an administrator's the account's; files put in an
        /// upload folder since the last look are added first.
        /// </summary>
        private IEnumerable<DataSet> Visible(bool all)
        {
            foreach (KeyValuePair<string, Member> upload in Server.Uploads)
            {
                foreach (string file in Directory.GetFiles(upload.Key).Where(f => !Server.DataSets.Any(d => d.Path == f)))
                {
                    int megabytes = (int)((new FileInfo(file).Length + 1048575) / 1048576);
                    Server.DataSets.Add(new DataSet { ID = ++Server.LastID, Name = Path.GetFileName(file), Date = File.GetLastWriteTime(file), Cost = Math.Max(1, megabytes), Owner = upload.Value, Path = file });
                }
            }
            Member user = User;
            return Server.DataSets.Where(d => d.Owner == user || (all && user.IsAdmin && d.Owner.Account == user.Account)).ToList();
        }

        private DataSet Find(int id)
        {
            DataSet set = Visible(true).FirstOrDefault(d => d.ID == id);
            if (set == null) throw new Exception("No data set has the ID " + id + ".");
            return set;
        }

        private DataSet Purchased(int id)
        {
            DataSet set = Find(id);
            if (!set.Purchased) throw new Exception(set.Name + " has to be purchased first.");
            return set;
        }

        private static ZebUserProperties CopyOf(Member m)
        {
            return new ZebUserProperties { ID = m.ID, FirstName = m.FirstName, Surname = m.Surname, Email = m.Email, UserName = m.UserName, IsAdmin = m.IsAdmin, IsActive = m.IsActive, CreditLimit = m.CreditLimit };
        }

        private static ZebFileProperties CopyOf(DataSet d)
        {
            return new ZebFileProperties { ID = d.ID, Name = d.Name, Date = d.Date, Cost = d.Cost, Flagged = d.Flagged };
        }

        /// <summary>
        /// Runs work on a worker thread and raises the completion on the caller's context.
        /// </summary>
        private void Call<T>(Func<object> work, Func<object, Exception, T> args, Func<EventHandler<T>> handler) where T : EventArgs
        {
            AsyncOperation operation = AsyncOperationManager.CreateOperation(null);
            ThreadPool.QueueUserWorkItem(s =>
            {
                object result = null;
                Exception error = null;
                try
                {
                    lock (s_hosts) result = work();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                operation.PostOperationCompleted(o =>
                {
                    EventHandler<T> completed = handler();
                    if (completed != null) completed(this, args(result, error));
                }, null);
            });
        }
    }
}
