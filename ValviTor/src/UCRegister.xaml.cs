/*
 * Collects registration details, sends them to the service and, once the service confirms,
 * announces the new user through UserRegisteredEvent. The country list is filled from the system's
 * specific cultures in the constructor, and CountryListSet reports whether that worked. The
 * submitted RallenexFullUser is kept in m_newUser between the click and the completion handler,
 * which reads its user name for the message and passes it to subscribers.
 */
namespace ValviTor
{
   using System.Globalization;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;

   using ValviTor.ZebServiceNew;

   /// <summary>
   /// ucregister.xaml: User control for registering a new user
   /// </summary>
   public partial class UCRegister : UserControl
   {
      public delegate void UserRegistered(RallenexFullUser user);

      public event UserRegistered UserRegisteredEvent;

      private RallenexService m_service;

      /// <summary>
      /// Stays false if InitCountriesList throws in the constructor, because the flag is set only
      /// after the list is assigned.
      /// </summary>
      private bool m_countriesSet;

      private RallenexFullUser m_newUser;

      public UCRegister(ref RallenexService service)
      {
         InitializeComponent();

         m_service = service;
         m_service.RegisterUserCompleted += m_service_RegisterUserCompleted;

         m_countriesSet = false;

         try
         {
            InitCountriesList();
         }
         catch
         {
         }
      }

      /// <summary>
      /// Fills the list with the English name of every country that has a culture.
      /// </summary>
      public void InitCountriesList()
      {
         // Several cultures share a country, so their region names repeat; Distinct leaves one
         // entry per name, and the list is then sorted alphabetically.
         cbCountries.ItemsSource = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(c => new RegionInfo(c.Name).EnglishName).Distinct().OrderBy(n => n).ToList();
         m_countriesSet = true;
      }

      public bool CountryListSet
      {
         get { return m_countriesSet; }
      }

      /// <summary>
      /// Checked as a user added by an administrator is: with a field of the name, e-mail address
      /// or user name empty nothing happens, and the passwords must match.
      /// </summary>
      private void bRegister_Click(object sender, RoutedEventArgs e)
      {
         if (tbFirstName.Text != "" && tbSurname.Text != "" && tbEmailAddress.Text != "" && tbUsername.Text != "")
         {
            if (tbPassword.Password != tbPasswordRepeat.Password)
            {
               MessageBox.Show("The entered passwords do not match, please re-enter.", "Passwords do not match", MessageBoxButton.OK, MessageBoxImage.Error);
               return;
            }

            // Optional fields are taken as entered, even when empty; with no country selected,
            // Country is null.
            m_newUser = new RallenexFullUser
            {
               FirstName = tbFirstName.Text,
               Surname = tbSurname.Text,
               EmailAddress = tbEmailAddress.Text,
               UserName = tbUsername.Text,
               Password = tbPassword.Password,
               Company = tbCompany.Text,
               Address1 = tbAddr1.Text,
               Address2 = tbAddr2.Text,
               Address3 = tbAddr3.Text,
               PostCode = tbPostCode.Text,
               Country = (string)cbCountries.SelectedItem,
               PhoneNumber = tbPhoneNumber.Text
            };
            m_service.RegisterUser(m_newUser);
         }
      }

      private void m_service_RegisterUserCompleted(object sender, RegisterUserCompletedEventArgs e)
      {
         // On error the user is not announced and the form keeps its contents for another try.
         if (e.Error != null)
         {
            MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
         }

         // Reads m_newUser, the user from the most recent click.
         MessageBox.Show("You have been registered, and can now sign in as " + m_newUser.UserName + ".", "Registered", MessageBoxButton.OK, MessageBoxImage.Information);
         if (UserRegisteredEvent != null)
            UserRegisteredEvent(m_newUser);
      }
   }
}
