/*
 * Account administration screen built as a WPF user control: it lists and edits users, redeems
 * credit codes, and buys credits either by card or on account. Every server operation goes through
 * one shared service object. The constructor subscribes to that object's completion events, click
 * handlers start calls, and the completed handlers update the controls and re-enable buttons that
 * were disabled while a call ran. Products and account details arrive separately, and both feed
 * one filter that builds the pay-on-account choices. Selected combo-box indexes are mapped back to
 * product codes through lists kept in the same order as the combo items.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ValviTor.ZebServiceNew;
using System.Windows;
using Stripe;

namespace ValviTor
{
    /// <summary>
    /// Interaction logic for UCAdministration.xaml
    /// </summary>
    public partial class UCAdministration : System.Windows.Controls.UserControl
    {
        private RallenexService m_service;
        private ZebUsers m_users;
        /// <summary>
        /// Credits the account can still spend, taken from the last account-details reply; zero
        /// until that reply arrives, which keeps the pay-on-account group hidden.
        /// </summary>
        private int m_availableCredit;
        /// <summary>
        /// The full product list from the last successful products reply, with descriptions already
        /// rewritten for display; null until then.
        /// </summary>
        private ZebProduct[] m_zebAllProducts;
        /// <summary>
        /// Product codes in the same order as the items of cbPayAccountProducts, so a selected
        /// index in that combo box is also an index into this list.
        /// </summary>
        List<string> m_filteredCodes;

        /// <summary>
        /// The service is shared with the caller, so every completion handler below is attached to
        /// that same object for as long as it lives.
        /// </summary>
        public UCAdministration(ref RallenexService service)
        {
            InitializeComponent();

            m_service = service;
            m_filteredCodes = new List<string>();

            m_service.GetUsersCompleted += new EventHandler<GetUsersCompletedEventArgs>(m_service_GetUsersCompleted);
            m_service.CreateUserCompleted += new EventHandler<CreateUserCompletedEventArgs>(m_service_CreateUserCompleted);
            m_service.DeleteUserCompleted += new EventHandler<DeleteUserCompletedEventArgs>(m_service_DeleteUserCompleted);
            m_service.UpdateUsersCompleted += new EventHandler<UpdateUsersCompletedEventArgs>(m_service_UpdateUsersCompleted);
            m_service.RedeemCreditsCompleted += new EventHandler<RedeemCreditsCompletedEventArgs>(m_service_RedeemCreditsCompleted);
            m_service.ResetPasswordCompleted += new EventHandler<ResetUserPasswordCompletedEventArgs>(m_service_ResetPasswordCompleted);
            m_service.ProcessPaymentCompleted += new EventHandler<ProcessCardPaymentCompletedEventArgs>(m_service_ProcessPaymentCompleted);
            m_service.GetProductsCompleted += new EventHandler<GetAllProductsCompletedEventArgs>(m_service_GetProductsCompleted);
            m_service.UpdateUserCompleted += new EventHandler<UpdateUserCompletedEventArgs>(m_service_UpdateUserCompleted);
            m_service.GetAccountCompleted += new EventHandler<GetAccountDetailsCompletedEventArgs>(m_service_GetAccountCompleted);
            m_service.PayOnAccountCompleted += new EventHandler<PayOnAccountCompletedEventArgs>(m_service_PayOnAccountCompleted);
            m_service.GetTermsLinkCompleted += new EventHandler<GetTermsLinkCompletedEventArgs>(m_service_GetTermsLinkCompleted);

            m_users = new ZebUsers();
            // Binding the list view to m_users means later changes only need the list refreshed,
            // not rebound.
            listViewUsers.ItemsSource = m_users;

        }

        void m_service_GetTermsLinkCompleted(object sender, GetTermsLinkCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    MessageBox.Show("Error getting terms link, please try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The returned link is handed to the Windows Forms help viewer with no parent
                // control; any exception it raises is swallowed.
                System.Windows.Forms.Help.ShowHelp(null, e.Result);
            }
            catch {}

        }

        void m_service_PayOnAccountCompleted(object sender, PayOnAccountCompletedEventArgs e)
        {
            // Re-enabled first so the button works again whether the call failed or succeeded.
            btPayOnAccountOK.IsEnabled = true;

            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A positive result is the number of credits added. Zero or less shows nothing and
            // skips the refresh.
            if (e.Result > 0)
            {
                MessageBox.Show("Payment has been successfully processed. Your account has been credited with " + e.Result + " credits.", "Payment Processed", MessageBoxButton.OK, MessageBoxImage.Information);
                m_service.GetNumCreditsASync();
                // Reloading account details lowers m_availableCredit and re-runs the product
                // filter, so options that no longer fit drop out.
                m_service.GetAccountDetailsAsync();
            }
        }

        void m_service_GetAccountCompleted(object sender, GetAccountDetailsCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                m_availableCredit = e.Result.AvailableCredit;
                // The label shows available over total, for example 30 available and 70
                // outstanding gives "30 / 100".
                lblCreditAvailable.Content = e.Result.AvailableCredit + " / " + (e.Result.AvailableCredit + e.Result.OutstandingBalance);

                filterAvailablePurchaseOptions();

            }
        }

        void m_service_UpdateUserCompleted(object sender, UpdateUserCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The returned user replaces the local entry, and the list view is then refreshed to
            // redraw it.
            m_users.UpdateUser(e.Result);
            UpdateUserList();
        }

        /// <summary>
        /// Fills the pay-on-account combo box and m_filteredCodes in step with each other, keeping
        /// only products that cost no more than the available credit. Both the products reply and
        /// the account reply call this, and either can arrive first, so the group stays hidden
        /// until both are present. Example: with 50 credits available and products costing 20, 60
        /// and 50, the 20 and 50 products are listed, in that order.
        /// </summary>
        void filterAvailablePurchaseOptions()
        {
            // A credit of zero also hides the group, since nothing could be bought on account.
            if (m_zebAllProducts == null || m_zebAllProducts.Length == 0 || m_availableCredit == 0)
            {
                gbPayOnAccount.Visibility = Visibility.Collapsed;
                return;
            }
            // Both lists are cleared together so that an index still matches across them.
            m_filteredCodes.Clear();
            cbPayAccountProducts.Items.Clear();
            int newcount = 0;
            for(int c=0; c<m_zebAllProducts.Length; c++) 
            {
                if (m_zebAllProducts[c].NumCredits <= m_availableCredit)
                {
                    m_filteredCodes.Add(m_zebAllProducts[c].Code);                
                    cbPayAccountProducts.Items.Add(m_zebAllProducts[c].Description);
                    newcount++;
                }
            }

            // The group is hidden when no product fits within the available credit.
            if (newcount == 0)
            {
                gbPayOnAccount.Visibility = Visibility.Collapsed;
                return;
            }

            gbPayOnAccount.Visibility = Visibility.Visible;
        }

        void UpdateUserList()
        {
            listViewUsers.Items.Refresh();
        }

        /// <summary>
        /// An error or an empty product list hides both purchase groups. Otherwise both are shown,
        /// then narrowed by the checks below.
        /// </summary>
        void m_service_GetProductsCompleted(object sender, GetAllProductsCompletedEventArgs e)
        {
            if (e.Error != null || e.Result.Length == 0)
            {
                gbCreditCard.Visibility = Visibility.Collapsed;
                gbPayOnAccount.Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                gbCreditCard.Visibility = Visibility.Visible;
                gbPayOnAccount.Visibility = Visibility.Visible;
            }
            cbCCProducts.Items.Clear();
            for (int c = 0; c < e.Result.Length; c++)
            {
                // The replacement is written back into the result array, so m_zebAllProducts keeps
                // the changed descriptions too.
                e.Result[c].Description = e.Result[c].Description.Replace((char)0x80, '€');
                if (e.Result[c].PayByCC)
                {
                    // Only card-payable products go into this combo box; getProductCode walks the
                    // product array with the same test to turn an index back into a code.
                    cbCCProducts.Items.Add(e.Result[c].Description);
                }
            }

            // If no product can be paid by card, the card group is hidden even though products
            // exist.
            if (cbCCProducts.Items.Count == 0)
            {
                gbCreditCard.Visibility = Visibility.Collapsed;
            }

            m_zebAllProducts = e.Result;
            filterAvailablePurchaseOptions();
        }

        /// <summary>
        /// Unlike the account path, a card payment only refreshes the credit count and does not
        /// reload the account details.
        /// </summary>
        void m_service_ProcessPaymentCompleted(object sender, ProcessCardPaymentCompletedEventArgs e)
        {
            bCCOK.IsEnabled = true;

            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (e.Result > 0)
            {
                MessageBox.Show("Payment has been successfully processed. Your account has been credited with " + e.Result + " credits.", "Payment Processed", MessageBoxButton.OK, MessageBoxImage.Information);
                m_service.GetNumCreditsASync();
            }
        }

        void m_service_ResetPasswordCompleted(object sender, ResetUserPasswordCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // On success the server's returned text is shown to the user as is.
            MessageBox.Show(e.Result, "Success", MessageBoxButton.OK, MessageBoxImage.Information);

        }

        void m_service_RedeemCreditsCompleted(object sender, RedeemCreditsCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The credit count refresh is requested before the message box, so it is already under
            // way while the dialog waits.
            m_service.GetNumCreditsASync();
            MessageBox.Show("Successfully redeemed " + e.Result + " credits.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        void m_service_UpdateUsersCompleted(object sender, UpdateUsersCompletedEventArgs e)
        {

        }

        void m_service_DeleteUserCompleted(object sender, DeleteUserCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("Error: " + e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The reply carries the user name, which is used to drop the entry from the local
            // list.
            m_users.RemoveUserByUserName(e.Result);

        }

        void m_service_CreateUserCompleted(object sender, CreateUserCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show("User successfully created.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

            // The form is reset only after the server confirms. On an error the entries stay so
            // they can be corrected.
            tbEmailAddress.Text = tbFirstName.Text = tbSurname.Text = tbUsername.Text = "";
            tbPassword.Password = tbPasswordConfirm.Password = "";

            cbAdministrator.IsChecked = false;

        }

        void m_service_GetUsersCompleted(object sender, GetUsersCompletedEventArgs e)
        {
            try
            {
                // The list is cleared before the result is read. If reading e.Result throws, the
                // list stays empty and the error is shown.
                m_users.Clear();

                for (int c = 0; c < e.Result.Length; c++)
                {
                    m_users.Add(new ZebUser(e.Result[c]));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Tools.getLastInnerExceptionMessage(ex), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void listViewUsers_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Users are reloaded only when the list goes from hidden to visible, not on every
            // visibility event.
            if( (bool)e.NewValue && !(bool)e.OldValue )
                m_service.GetUsersASync();
        }

        private void btAdmin_Click(object sender, RoutedEventArgs e)
        {
            ZebUser z = (ZebUser)((Button)sender).DataContext;
            // The confirmation appears only when promoting a user whose credit limit is zero or
            // more. A negative limit, which the credit-limit box sends as -1 when unchecked, skips
            // it, and so does demotion.
            if (!z.IsAdmin && z.CreditLimit >= 0 && MessageBox.Show("Promoting " + z.DisplayName + " to an administrator will remove the credit limit. Are you sure?", "Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            // The flag is toggled on the bound object before the call, so the row shows the new
            // state at once.
            z.IsAdmin = !z.IsAdmin;
            m_service.UpdateUser(z);
        }

        private void btDisable_Click(object sender, RoutedEventArgs e)
        {
            ZebUser z = (ZebUser)((Button)sender).DataContext;
            z.IsActive = !z.IsActive;
            m_service.UpdateUser(z);
        }

        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            ZebUser z = (ZebUser)((Button)sender).DataContext;
            // Only Yes proceeds; No and Cancel both leave the user in place.
            if (MessageBox.Show("Are you sure that you want to delete " + z.DisplayName + "?", "Are You Sure?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                m_service.DeleteUserAsync(z.UserName);
        }

        private void bAddUser_Click(object sender, RoutedEventArgs e)
        {
            // If any of the four name and address fields is empty, the click does nothing and
            // shows no message.
            if (tbFirstName.Text != "" && tbSurname.Text != "" && tbEmailAddress.Text != "" && tbUsername.Text != "")
            {
                if (tbPassword.Password != tbPasswordConfirm.Password)
                {
                    MessageBox.Show("The entered passwords do not match, please re-enter.", "Passwords do not match", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                
                m_service.CreateUserAsync(tbFirstName.Text, tbSurname.Text, tbEmailAddress.Text, tbUsername.Text, cbAdministrator.IsChecked.Value, tbPassword.Password, tbPasswordConfirm.Password);
            }
        }

        private void bCodeClear_Click(object sender, RoutedEventArgs e)
        {
            tbCreditCode.Text = "";
        }

        private void bCodeOK_Click(object sender, RoutedEventArgs e)
        {
            if (tbCreditCode.Text != "")
            {
                m_service.RedeemCreditsAsync(tbCreditCode.Text);
            }
            else
            {
                MessageBox.Show("Please enter a code to redeem", "No code entered", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btPassReset_Click(object sender, RoutedEventArgs e)
        {
            ZebUser z = (ZebUser)((Button)sender).DataContext;
            if (MessageBox.Show("Are you sure that you want to reset the password for " + z.DisplayName + "?", "Are You Sure?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                m_service.ResetUserPasswordASync(z.UserName);
        }

        private void bCCOK_Click(object sender, RoutedEventArgs e)
        {
            // The index counts only the card-payable items, so it is not an index into
            // m_zebAllProducts.
            int selected_index = cbCCProducts.SelectedIndex;
            if (selected_index < 0)
            {
                MessageBox.Show("Please select the product you wish to purchase", "No selection", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (cbTermsCC.IsChecked.Value == false)
            {
                MessageBox.Show("You must accept the Terms & Conditions of sale to make the purchase.", "Terms & Conditions of Sale", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Disabled to block a second submission. It is turned back on by the payment reply or
            // by the catch block below.
            bCCOK.IsEnabled = false;

            try
            {
                // Card details are turned into a Stripe token, and only the token id is sent to
                // the service. Int32.Parse throws on a non-numeric expiry month or year, which
                // lands in the catch block.
                StripeCreditCardOptions cardOptions = new StripeCreditCardOptions();
                cardOptions.Number = tbCardNumber.Text;
                cardOptions.Cvc = tbCVC.Text;
                cardOptions.ExpirationMonth = Int32.Parse(tbExpiryMonth.Text);
                cardOptions.ExpirationYear = Int32.Parse(tbExpiryYear.Text);
                cardOptions.Name = tbCardName.Text;
                cardOptions.AddressZip = tbPostCode.Text;

                StripeTokenCreateOptions tokenOptions = new StripeTokenCreateOptions();
                tokenOptions.Card = cardOptions;

                StripeTokenService serviceToken = new StripeTokenService();
                // The token is created synchronously, so the control waits for Stripe before the
                // service call starts.
                StripeToken token = serviceToken.Create(tokenOptions);

                // The reference comes from the same text box that the pay-on-account purchase
                // uses.
                m_service.ProcessPaymentASync(token.Id, getProductCode(selected_index, true), tbReference.Text);

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                bCCOK.IsEnabled = true;
            }
        }

        private void bCCClear_Click(object sender, RoutedEventArgs e)
        {
            tbCardNumber.Clear();
            tbCVC.Clear();
            tbExpiryMonth.Clear();
            tbExpiryYear.Clear();
            tbCardName.Clear();
            tbPostCode.Clear();
            tbReference.Clear();
        }

        private void btCreditLimit_LostFocus(object sender, RoutedEventArgs e)
        {
            buttonBox bb = (buttonBox)sender;
            ZebUser z = (ZebUser)bb.DataContext;

            // An unchecked box sends -1 instead of the entered value.
            int limit = bb.IsChecked ? bb.Value : -1;

            m_service.SetCreditLimit(z.ID, limit);
        }

        /// <summary>
        /// Does the same as the lost-focus handler, so the limit is sent both when the value
        /// changes and when focus leaves.
        /// </summary>
        private void btCreditLimit_InputValueChanged(object sender, EventArgs e)
        {
            buttonBox bb = (buttonBox)sender;
            ZebUser z = (ZebUser)bb.DataContext;

            int limit = bb.IsChecked ? bb.Value : -1;
            
            m_service.SetCreditLimit(z.ID, limit);
        }

        /// <summary>
        /// Runs only when the box is checked, meaning a limit is being removed. MessageBoxShown and
        /// Cancel are passed back to the buttonBox through the event arguments, and Cancel is set
        /// only on No.
        /// </summary>
        private void btCreditLimit_ButtonPressed(object sender, buttonBox.ButtonPressedArgs e)
        {
            buttonBox bb = (buttonBox)sender;
            ZebUser z = (ZebUser)bb.DataContext;

            if (bb.IsChecked)
            {
                e.MessageBoxShown = true;
                if (MessageBox.Show("Are you sure you want to remove the credit limit for " + z.DisplayName + "?", "Are you sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Turns a combo-box index into a product code. For account purchases it reads
        /// m_filteredCodes directly. For card purchases it counts only card-payable products.
        /// Example: for products A (not card), B and C (both card), index 1 skips A, matches B at
        /// count 0, then returns C at count 1.
        /// </summary>
        private string getProductCode(int index, bool creditcard)
        {
            if (!creditcard)
            {
                return m_filteredCodes[index];
            }
            else
            {
                int newindex = 0;
                for (int c = 0; c < m_zebAllProducts.Length; c++)
                {
                    if (m_zebAllProducts[c].PayByCC)
                    {
                        if (newindex == index)
                        {
                            return m_zebAllProducts[c].Code;
                        }
                        newindex++;
                    }
                }
            }
            // Reached when the card index is beyond the number of card-payable products.
            throw new Exception("Unable to find Product Code");
        }

        private void btPayOnAccountOK_Click(object sender, RoutedEventArgs e)
        {
            int selected_index = cbPayAccountProducts.SelectedIndex;
            if (selected_index < 0)
            {
                MessageBox.Show("Please select the product you wish to purchase", "No selection", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (cbTermsAccount.IsChecked.Value == false)
            {
                MessageBox.Show("You must accept the Terms & Conditions of sale to make the purchase.", "Terms & Conditions of Sale", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Both the terms box and the authorisation box must be ticked before an account
            // purchase is sent.
            if (cbAuthorisedAccount.IsChecked.Value == false)
            {
                MessageBox.Show("You must be authorised to make the purchase by the account holder to make this purchase.", "Authorisation required", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Re-enabled in the pay-on-account completion handler.
            btPayOnAccountOK.IsEnabled = false;

            m_service.PayOnAccount(getProductCode(selected_index, false), tbReference.Text);
 
        }

        private void bTermsCC_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The reply opens the returned link in the terms handler.
            m_service.GetTermsLink();
        }

    }
}
