// Stand-in for MinoDor's pricing helper and its Dialog enum: the offer page and offer price of a
// sales dialog. It has no remote pricing service: the offer price is the list price.
using AbCommons.Models;
using MinoDor.Model.Pricing.Remote.Enums;

namespace MinoDor.Model.Pricing.Remote.Enums
{
    /// <summary>The sales dialog that asks for the offer.</summary>
    public enum Dialog
    {
        Upgrade,
        Donation,
        DonationFunctioUpgrade,
        TrialWithin,
        Browse_Finder
    }
}

namespace MinoDor.Helper
{
    public static class DiscountAndUrlHelper
    {
        /// <summary>
        /// The application's website with the dialog name as query, for example
        /// "https://example.com/app?dialog=Upgrade"; null without a website. The stand-in knows no
        /// discount campaigns, so discount (-1: none) does not change the URL.
        /// </summary>
        public static string GetOfferUrl(AppInformation appInformation, Dialog dialog, int discount = -1)
        {
            var website = appInformation?.WebsiteUrl;
            if (string.IsNullOrEmpty(website))
                return null;
            return website + (website.Contains('?') ? "&" : "?") + "dialog=" + dialog;
        }

        /// <summary>The price offered in the dialog: the list price, as there are no discounts here.</summary>
        public static double GetOfferPrice(Dialog dialog, double price) => price;
    }
}
