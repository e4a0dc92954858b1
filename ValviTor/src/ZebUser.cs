using System.Collections.ObjectModel;
using System.Linq;
using ValviTor.ZebServiceNew;

namespace ValviTor
{
    /// <summary>
    /// A user as the administration list shows it, made from the service's user.
    /// </summary>
    public class ZebUser
    {
        public ZebUser(ZebUserProperties user)
        {
            ID = user.ID;
            UserName = user.UserName;
            Update(user);
        }

        public int ID { get; private set; }
        public string DisplayName { get; private set; }
        public string UserName { get; private set; }
        public bool IsAdmin { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// The credits the user may spend; -1 is no limit.
        /// </summary>
        public int CreditLimit { get; private set; }

        public bool HasCreditLimit
        {
            get { return CreditLimit >= 0; }
        }

        /// <summary>
        /// Takes the state the service sent back.
        /// </summary>
        public void Update(ZebUserProperties user)
        {
            DisplayName = user.FirstName + " " + user.Surname;
            IsAdmin = user.IsAdmin;
            IsActive = user.IsActive;
            CreditLimit = user.CreditLimit;
        }
    }

    /// <summary>
    /// The users the administration list shows.
    /// </summary>
    public class ZebUsers : ObservableCollection<ZebUser>
    {
        /// <summary>
        /// Updates the user with the same ID in place, or adds the user when the list lacks it.
        /// </summary>
        public void UpdateUser(ZebUserProperties user)
        {
            ZebUser existing = this.FirstOrDefault(u => u.ID == user.ID);
            if (existing == null)
                Add(new ZebUser(user));
            else
                existing.Update(user);
        }

        public void RemoveUserByUserName(string userName)
        {
            foreach (ZebUser user in this.Where(u => u.UserName == userName).ToList())
                Remove(user);
        }
    }
}
