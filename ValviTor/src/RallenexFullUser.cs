/*
 * A plain holder for registration fields: all are strings with public setters and no checks, so
 * any may be null.
 */
namespace ValviTor
{
    /// <summary>
    /// A new user with the details UCRegister's form holds.
    /// </summary>
    public class RallenexFullUser
    {
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// After registering, MainWindow copies this into its sign-in box.
        /// </summary>
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Company { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string PostCode { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
    }
}
