// Billing stand-in for Stripe's old card token API (StripeTokenService and its options), which the
// served Stripe.net no longer has. It answers unpaid: every card is refused.
using System;

namespace Stripe
{
    public class StripeCreditCardOptions
    {
        public string Number;
        public string Cvc;
        public int ExpirationMonth;
        public int ExpirationYear;
        public string Name;
        public string AddressZip;
    }

    public class StripeTokenCreateOptions
    {
        public StripeCreditCardOptions Card;
    }

    public class StripeToken
    {
        public string Id;
    }

    public class StripeTokenService
    {
        /// <summary>
        /// Refuses the card: no payment can be taken here.
        /// </summary>
        public StripeToken Create(StripeTokenCreateOptions options)
        {
            throw new InvalidOperationException("Your card was declined: card payments can't be taken here.");
        }
    }
}
