using System;
using System.IO;
using System.IO.Compression;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using Stripe;

namespace ValviTor
{
    /// <summary>
    /// Completetion arguments for the Login event
    /// </summary>
    public class LoginCompletedArgs : EventArgs
    {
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
}
