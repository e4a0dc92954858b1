/*
 * Wraps the generated ZebServiceClient in one RallenexService object, whose methods each start one
 * client call and return at once, except getUploadURL, which waits for its answer. Most completion
 * events are forwarded straight to the client's own events through add and remove accessors, so
 * handlers get the client's event args. Login and GetAcquisition are different: the constructor
 * hooks them on the client and raises them again with LoginCompletedArgs and GetAcquisitionArgs,
 * which turn the raw result into a success flag or a RallenexFile. The Server setter is the only
 * place that sets the client's endpoint address.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using Stripe;
using ValviTor.ZebServiceNew;

namespace ValviTor
{
    /// <summary>
    /// Completetion arguments for the Login event
    /// </summary>
    public class LoginCompletedArgs : EventArgs
    {
        /// <summary>
        /// True only when the call finished without an error and the service answered true; any
        /// failed call leaves it false, with Error holding the failure.
        /// </summary>
        public bool Successful;
        public Exception Error;
        public LoginCompletedArgs(bool success, Exception ex)
        {
            Successful = success;
            Error = ex;
        }
    }

    /// <summary>
    /// Completionarguments for the get ZebedeAcquisition event
    /// </summary>
    public class GetAcquisitionArgs : EventArgs
    {
        public RallenexFile File;
        public Exception Error;
        /// <summary>
        /// A conversion failure is caught and kept in Error with File null, rather than thrown into
        /// the event handler.
        /// </summary>
        public GetAcquisitionArgs(ValviTor.ZebServiceNew.ZebFileProperties props)
        {
            // Null props make the RallenexFile constructor throw when it reads props.ID, so the
            // catch runs and leaves File null with that exception in Error.
            try
            {
                File = new RallenexFile(props);
            }
            catch (Exception ex)
            {
                File = null;
                Error = ex;
            }
        }
        /// <summary>
        /// Null props give a null File with the given error. If the conversion throws, its
        /// exception replaces that error.
        /// </summary>
        public GetAcquisitionArgs(ValviTor.ZebServiceNew.ZebFileProperties props, Exception error)
        {
            try
            {
                // This check matters because a failed call passes null props; without it, the
                // resulting NullReferenceException would replace the service's own error.
                if (props != null)
                    File = new RallenexFile(props);
                else
                    File = null;
                Error = error;
            }
            catch (Exception ex)
            {
                File = null;
                Error = ex;
            }
        }
    }

    /// <summary>
    /// The service object each control is handed. It passes each call to the service's client
    /// and raises the client's completions, on the caller's thread.
    /// </summary>
    public class RallenexService
    {
        /// <summary>
        /// Made once in the constructor and kept for the object's life. Every event accessor below
        /// reaches through it, so all subscribers share this one client.
        /// </summary>
        private ZebServiceClient m_client;
        /// <summary>
        /// Held only so that Server can return it; the client keeps just the composed address
        /// string.
        /// </summary>
        private ZebServer m_server;

        /// <summary>
        /// Raised only by the handlers the constructor hooks onto the client, with this object as
        /// sender.
        /// </summary>
        public event EventHandler<LoginCompletedArgs> LoginCompleted;
        public event EventHandler<GetAcquisitionArgs> GetAcquisitionCompleted;

        /// <summary>
        /// A handler added here goes straight onto the client's event, so its sender is the client,
        /// not this object. It fires for every GetUsers call made through this object, whichever
        /// control started it.
        /// </summary>
        public event EventHandler<GetUsersCompletedEventArgs> GetUsersCompleted
        {
            add { m_client.GetUsersCompleted += value; }
            remove { m_client.GetUsersCompleted -= value; }
        }

        public event EventHandler<CreateUserCompletedEventArgs> CreateUserCompleted
        {
            add { m_client.CreateUserCompleted += value; }
            remove { m_client.CreateUserCompleted -= value; }
        }

        public event EventHandler<DeleteUserCompletedEventArgs> DeleteUserCompleted
        {
            add { m_client.DeleteUserCompleted += value; }
            remove { m_client.DeleteUserCompleted -= value; }
        }

        public event EventHandler<UpdateUsersCompletedEventArgs> UpdateUsersCompleted
        {
            add { m_client.UpdateUsersCompleted += value; }
            remove { m_client.UpdateUsersCompleted -= value; }
        }

        public event EventHandler<UpdateUserCompletedEventArgs> UpdateUserCompleted
        {
            add { m_client.UpdateUserCompleted += value; }
            remove { m_client.UpdateUserCompleted -= value; }
        }

        public event EventHandler<RedeemCreditsCompletedEventArgs> RedeemCreditsCompleted
        {
            add { m_client.RedeemCreditsCompleted += value; }
            remove { m_client.RedeemCreditsCompleted -= value; }
        }

        /// <summary>
        /// The name differs from the client's: handlers added here land on
        /// ResetUserPasswordCompleted, which ResetUserPasswordASync starts.
        /// </summary>
        public event EventHandler<ResetUserPasswordCompletedEventArgs> ResetPasswordCompleted
        {
            add { m_client.ResetUserPasswordCompleted += value; }
            remove { m_client.ResetUserPasswordCompleted -= value; }
        }

        public event EventHandler<ProcessCardPaymentCompletedEventArgs> ProcessPaymentCompleted
        {
            add { m_client.ProcessCardPaymentCompleted += value; }
            remove { m_client.ProcessCardPaymentCompleted -= value; }
        }

        public event EventHandler<PayOnAccountCompletedEventArgs> PayOnAccountCompleted
        {
            add { m_client.PayOnAccountCompleted += value; }
            remove { m_client.PayOnAccountCompleted -= value; }
        }

        public event EventHandler<GetAllProductsCompletedEventArgs> GetProductsCompleted
        {
            add { m_client.GetAllProductsCompleted += value; }
            remove { m_client.GetAllProductsCompleted -= value; }
        }

        public event EventHandler<GetAccountDetailsCompletedEventArgs> GetAccountCompleted
        {
            add { m_client.GetAccountDetailsCompleted += value; }
            remove { m_client.GetAccountDetailsCompleted -= value; }
        }

        public event EventHandler<GetTermsLinkCompletedEventArgs> GetTermsLinkCompleted
        {
            add { m_client.GetTermsLinkCompleted += value; }
            remove { m_client.GetTermsLinkCompleted -= value; }
        }

        public event EventHandler<GetNumCreditsCompletedEventArgs> GetNumCreditsCompleted
        {
            add { m_client.GetNumCreditsCompleted += value; }
            remove { m_client.GetNumCreditsCompleted -= value; }
        }

        public event EventHandler<RegisterUserCompletedEventArgs> RegisterUserCompleted
        {
            add { m_client.RegisterUserCompleted += value; }
            remove { m_client.RegisterUserCompleted -= value; }
        }

        public event EventHandler<GetAcquisitionsCompletedEventArgs> GetAcquisitionsCompleted
        {
            add { m_client.GetAcquisitionsCompleted += value; }
            remove { m_client.GetAcquisitionsCompleted -= value; }
        }

        public event EventHandler<GetAcquisitionIDsCompletedEventArgs> GetAcquisitionIDsCompleted
        {
            add { m_client.GetAcquisitionIDsCompleted += value; }
            remove { m_client.GetAcquisitionIDsCompleted -= value; }
        }

        public event EventHandler<GetFileURLByIDCompletedEventArgs> GetFileURLCompleted
        {
            add { m_client.GetFileURLByIDCompleted += value; }
            remove { m_client.GetFileURLByIDCompleted -= value; }
        }

        public event EventHandler<PurchaseDataCompletedEventArgs> PurchaseDataCompleted
        {
            add { m_client.PurchaseDataCompleted += value; }
            remove { m_client.PurchaseDataCompleted -= value; }
        }

        public event EventHandler<SetDataFlaggedCompletedEventArgs> SetFlaggedCompleted
        {
            add { m_client.SetDataFlaggedCompleted += value; }
            remove { m_client.SetDataFlaggedCompleted -= value; }
        }

        public event EventHandler<GetShareLinkCompletedEventArgs> GetShareLinkCompleted
        {
            add { m_client.GetShareLinkCompleted += value; }
            remove { m_client.GetShareLinkCompleted -= value; }
        }

        public event EventHandler<DeleteDataCompletedEventArgs> DeleteDataCompleted
        {
            add { m_client.DeleteDataCompleted += value; }
            remove { m_client.DeleteDataCompleted -= value; }
        }

        /// <summary>
        /// Only Login and GetAcquisition are hooked here; every other completion reaches
        /// subscribers through the forwarding accessors above.
        /// </summary>
        public RallenexService()
        {
            m_client = new ZebServiceClient();
            // The && reads e.Result only when Error is null. Example: Error null with Result false
            // gives Successful false and Error null, while any error gives Successful false with
            // that error.
            m_client.LoginCompleted += (s, e) =>
            {
                if (LoginCompleted != null)
                    LoginCompleted(this, new LoginCompletedArgs(e.Error == null && e.Result, e.Error));
            };
            m_client.GetAcquisitionCompleted += (s, e) =>
            {
                // On error, null is passed as props, so e.Result is not read and the args hold
                // File null with the client's error.
                if (GetAcquisitionCompleted != null)
                    GetAcquisitionCompleted(this, new GetAcquisitionArgs(e.Error == null ? e.Result : null, e.Error));
            };
        }

        /// <summary>
        /// The server that Login and RegisterUser go to.
        /// </summary>
        public ZebServer Server
        {
            get { return m_server; }
            set
            {
                m_server = value;
                m_client.EndpointAddress = value.Url + "/" + value.Endpoint;
            }
        }

        /// <summary>
        /// Signs in to the chosen Server; LoginCompleted tells the outcome.
        /// </summary>
        public void Login(string userName, string password)
        {
            // Returns before the service answers; the outcome arrives only through LoginCompleted.
            m_client.LoginAsync(userName, password);
        }

        /// <summary>
        /// Registers a new account on the chosen Server, with the user as its administrator.
        /// </summary>
        public void RegisterUser(RallenexFullUser user)
        {
            // The fields are passed by position, so their order must match the client's
            // RegisterUserAsync parameters. The answer comes back raw on RegisterUserCompleted.
            m_client.RegisterUserAsync(user.FirstName, user.Surname, user.EmailAddress, user.UserName, user.Password, user.Company, user.Address1, user.Address2, user.Address3, user.PostCode, user.Country, user.PhoneNumber);
        }

        public void GetUsersASync()
        {
            m_client.GetUsersAsync();
        }

        public void CreateUserAsync(string firstName, string surname, string email, string userName, bool isAdmin, string password, string passwordConfirm)
        {
            m_client.CreateUserAsync(firstName, surname, email, userName, isAdmin, password, passwordConfirm);
        }

        /// <summary>
        /// Sends the user's administrator and active state; UpdateUserCompleted brings the server's copy.
        /// </summary>
        public void UpdateUser(ZebUser user)
        {
            // Only ID, IsAdmin and IsActive are sent. The display name is not sent, and the credit
            // limit has its own call in SetCreditLimit.
            m_client.UpdateUserAsync(user.ID, user.IsAdmin, user.IsActive);
        }

        /// <summary>
        /// A limit of -1 is no limit.
        /// </summary>
        public void SetCreditLimit(int id, int limit)
        {
            // This goes through the client's UpdateUsersAsync, so its answer arrives on
            // UpdateUsersCompleted, not UpdateUserCompleted.
            m_client.UpdateUsersAsync(id, limit);
        }

        public void DeleteUserAsync(string userName)
        {
            m_client.DeleteUserAsync(userName);
        }

        public void ResetUserPasswordASync(string userName)
        {
            m_client.ResetUserPasswordAsync(userName);
        }

        public void RedeemCreditsAsync(string code)
        {
            m_client.RedeemCreditsAsync(code);
        }

        public void ProcessPaymentASync(string token, string productCode, string reference)
        {
            m_client.ProcessCardPaymentAsync(token, productCode, reference);
        }

        public void PayOnAccount(string productCode, string reference)
        {
            m_client.PayOnAccountAsync(productCode, reference);
        }

        public void GetProductsAsync()
        {
            m_client.GetAllProductsAsync();
        }

        public void GetAccountDetailsAsync()
        {
            m_client.GetAccountDetailsAsync();
        }

        public void GetTermsLink()
        {
            m_client.GetTermsLinkAsync();
        }

        public void GetNumCreditsASync()
        {
            m_client.GetNumCreditsAsync();
        }

        /// <summary>
        /// sortMethod is a UCMyFiles.SortMethod value.
        /// </summary>
        public void GetAllAcquisitionsAsync(int sortMethod, bool showAllUsers)
        {
            m_client.GetAcquisitionsAsync(sortMethod, showAllUsers);
        }

        public void GetAcquisitionIDsASync(int[] ids, bool refresh)
        {
            m_client.GetAcquisitionIDsAsync(ids, refresh);
        }

        public void GetAcquisitionAsync(int id, bool refresh)
        {
            // GetAcquisitionIDsASync's answer comes raw on GetAcquisitionIDsCompleted. This one is
            // answered through GetAcquisitionCompleted, already converted into a
            // GetAcquisitionArgs.
            m_client.GetAcquisitionAsync(id, refresh);
        }

        public void GetFileURLASync(int id, object userState)
        {
            // userState comes back on the completed event's args, so a handler shared by several
            // requests can match each answer to its request.
            m_client.GetFileURLByIDAsync(id, userState);
        }

        public void PurchaseDataASync(int id)
        {
            m_client.PurchaseDataAsync(id);
        }

        public void FlagData(bool flag, int id)
        {
            // The flag comes before the id, the same order the client's SetDataFlaggedAsync takes
            // them in.
            m_client.SetDataFlaggedAsync(flag, id);
        }

        public void GetShareLink(int id, int numDays)
        {
            m_client.GetShareLinkAsync(id, numDays);
        }

        public void DeleteData(int id)
        {
            m_client.DeleteDataAsync(id);
        }

        /// <summary>
        /// A new URL to send the signed-in user's zip files to.
        /// </summary>
        public string getUploadURL()
        {
            // The one call here that blocks: it waits for the service and returns the URL. Any
            // exception it throws reaches the caller, because nothing here catches it and no event
            // reports it.
            return m_client.GetUploadURL();
        }
    }
}
