namespace ValviTor
{
   using System.Windows;
   using System.Windows.Controls;

   /// <summary>
   /// ucregister.xaml: User control for registering a new user
   /// </summary>
   public partial class UCRegister : UserControl
   {
      public delegate void UserRegistered(RallenexFullUser user);

      public event UserRegistered UserRegisteredEvent;

      private RallenexService m_service;

      private bool m_countriesSet;

      /// <summary>
      /// Takes the shared service client passed by the caller.
      /// </summary>
      public UCRegister(ref RallenexService service)
      {
         InitializeComponent();

         m_service = service;

         m_countriesSet = false;

         // Any failure while filling the country list is ignored, so the form still opens.
         try
         {
            InitCountriesList();
         }
         catch
         {
         }
      }

      public void InitCountriesList()
      {
      }

      /// <summary>
      /// Reports whether the country list has been filled; it reads m_countriesSet, which is false
      /// after construction.
      /// </summary>
      public bool CountryListSet
      {
         get { return m_countriesSet; }
      }

      private void bRegister_Click(object sender, RoutedEventArgs e)
      {
      }
   }
}
